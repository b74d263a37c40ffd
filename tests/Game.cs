/*
 * Drives the game's scenes the way a player would. Load opens a scene through Host and runs two
 * frames, Type applies each text command followed by one frame, and Until steps frames until a
 * condition holds or time runs out. SignIn, Account and Join chain these: SignIn logs in through
 * the Login scene and waits for Creator, Account fetches the signed-in account, and Join signs in,
 * opens a scene without graphics and connects a client over loopback. Test parallelization is off
 * for the assembly because every helper works on the one Host and active scene.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example's scenes as the start does: typed commands, then frames.</summary>
static class Game
{
    /// <summary>
    /// Scene registration runs once, in the static constructor, before any helper is first used.
    /// </summary>
    static Game() => Scenes.Register();

    public static void Load(string scene, bool noGraphics = false)
    {
        Host.noGraphics = noGraphics;
        Host.Load(scene);
        Frames(2);
    }

    public static void Frames(int n = 1) { for (int i = 0; i < n; i++) Host.Frame(); }

    /// <summary>Applies each typed command at the next frame.</summary>
    public static void Type(params string[] commands) { foreach (var c in commands) { Commands.Run(c); Host.Frame(); } }

    /// <summary>
    /// Sleeps 5 ms between frames and defaults to 8000 ms. It checks done once more after the loop,
    /// so a condition met on the last frame still counts. On timeout it returns false rather than
    /// throwing, which is why callers wrap it in Assert.True.
    /// </summary>
    public static bool Until(Func<bool> done, int ms = 8000)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < ms) { Host.Frame(); Thread.Sleep(5); }
        return done();
    }

    public static T Get<T>(string name) => Host.Find(name).GetComponent<T>();
    public static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Reads a public or private instance field. An unknown name makes GetField return null, and
    /// GetValue then throws a NullReferenceException.
    /// </summary>
    public static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

    public static void SignIn(string user)
    {
        Load("Login");
        Type($"type usernameInput {user}", "type passwordInput secret", "click Login");
        Assert.True(Until(() => Scene == "Creator"));
    }

    /// <summary>The account the sign-in stand-in has signed in last.</summary>
    public static PlayFab.ClientModels.UserAccountInfo Account()
    {
        PlayFab.ClientModels.UserAccountInfo info = null;
        // The error callback is null, so a failed request leaves info null and the wait below
        // times out.
        PlayFab.PlayFabClientAPI.GetAccountInfo(new PlayFab.ClientModels.GetAccountInfoRequest(), r => info = r.AccountInfo, null);
        Assert.True(Until(() => info != null));
        return info;
    }

    /// <summary>A Tavern server and a client joined to it in this process, over loopback.</summary>
    public static Player Join(string user, string scene = "Tavern")
    {
        SignIn(user);
        // noGraphics holds only while the scene loads. It is cleared before the client connects to
        // port 7777 on loopback.
        Load(scene, noGraphics: true);
        Host.noGraphics = false;
        GameManager.getInstance.StartClient(new Uri("ws://127.0.0.1:7777/"));
        Player local = null;
        // The condition assigns local as a side effect, so the wait both detects and captures the
        // first local player.
        Assert.True(Until(() => (local = UnityEngine.Object.FindObjectsOfType<Player>().FirstOrDefault(p => p.isLocalPlayer)) != null));
        Frames(2);
        return local;
    }
}
