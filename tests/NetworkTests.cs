/*
 * Runs a server and client in one process through Game.Join and checks what players see over the
 * network. It covers the account name on the player, chat lines prefixed with the sender, voice
 * relay stopping when the recorder or speakers are off, shutting down client and server, avatars,
 * sorting order and the pet, the server's own sign-in from environment variables, and keyboard
 * movement with damage. One test acts as a second client: it writes a CreateCharacterMessage, as
 * its type name followed by JSON on one line, over a raw TCP connection to port 7777.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using FrostweepGames.VoicePro;
using Mirror;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    static string ChatText => Game.Get<TMP_Text>("chatText").text;

    [Fact]
    public void AJoiningPlayerCarriesItsAccountName()
    {
        var player = Game.Join("dave");
        Assert.Equal("dave", player.displayName);
        Assert.Equal("dave", ((TMP_Text)Game.Field(player, "usernameText")).text);
        // Joining as one user leaves exactly two Player objects.
        Assert.Equal(2, Object.FindObjectsOfType<Player>().Length);
    }

    [Fact]
    public void ChatRoundTripsWithTheSendersName()
    {
        Game.Join("erin");
        Game.Type("click chatButton");
        Assert.True(Host.Find("chatPanel").activeSelf);
        Game.Type("type chatInput hello there", "key Return");
        Assert.True(Game.Until(() => ChatText.EndsWith("[erin]: hello there")));
        // Sending clears the input field.
        Assert.Equal("", Game.Get<TMP_InputField>("chatInput").text);

        // The OnClickSubmit button sends just as Return does.
        Game.Type("type chatInput second", "click OnClickSubmit");
        Assert.True(Game.Until(() => ChatText.EndsWith("[erin]: second")));
        Game.Type("click OnDisableChat");
        Assert.False(Host.Find("chatPanel").activeSelf);
    }

    [Fact]
    public void ABlankMessageIsNotSent()
    {
        Game.Join("fay");
        // A whitespace-only message, sent by both Return and submit, must add nothing. The whole
        // chat then holds exactly one line, and each line starts with a newline.
        Game.Type("type chatInput    ", "key Return", "click OnClickSubmit");
        Game.Type("type chatInput after", "key Return");
        Assert.True(Game.Until(() => ChatText.Contains("after")));
        Assert.Equal("\n[fay]: after", ChatText);
    }

    [Fact]
    public void RecordedVoiceIsRelayedToListenersWhoseSpeakersAreOn()
    {
        Game.Join("gus");
        var listener = Host.Find("Voice").GetComponent<Listener>();
        // Settled runs 300 ms of frames with a condition that never holds, then returns the count.
        // Two equal readings in a row show that nothing more is arriving.
        int Settled() { Game.Until(() => false, 300); return listener.received.Count; }
        Game.Type("click UpdateRecorder");
        Assert.True(Game.Until(() => listener.received.Count > 2));
        // The first packet comes from the first microphone in the device list.
        Assert.Equal("Microphone 1", listener.received[0].sender);

        // Muting the speakers stops packets arriving; unmuting lets them resume. Stopping the
        // recorder then halts them again.
        Game.Type("click UpdateListener");
        int kept = Settled();
        Assert.Equal(kept, Settled());
        Game.Type("click UpdateListener");
        Assert.True(Game.Until(() => listener.received.Count > kept));
        Game.Type("click UpdateRecorder");
        kept = Settled();
        Assert.Equal(kept, Settled());
    }

    [Fact]
    public void DestroyClientStopsClientAndServer()
    {
        Game.Join("hal");
        Game.Type("click DestroyClient");
        // One click stops both client and server before the next command runs.
        Assert.False(NetworkClient.active);
        Assert.False(NetworkServer.active);
    }

    /// <summary>
    /// Stores SelectedAvatar in the user's data and waits for the save callback. It returns the
    /// account id, so the caller can later join as that account.
    /// </summary>
    static string SignInWithAvatar(string user, string avatar)
    {
        Game.SignIn(user);
        bool saved = false;
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new() { ["SelectedAvatar"] = avatar } }, _ => saved = true, null);
        Assert.True(Game.Until(() => saved));
        return Game.Account().PlayFabId;
    }

    /// <summary>
    /// Lower positions draw in front: the order is 50 minus floor(y / 0.16), plus 1, and never
    /// below 3. For example, y = 1.6 gives 50 - 10 + 1 = 41, and y = 8 gives 1, which is raised to
    /// 3.
    /// </summary>
    static int SortingOrder(Player p) => System.Math.Max(3, 50 - Mathf.FloorToInt(p.transform.position.y / 0.16f) + 1);

    [Fact]
    public void PlayersShowTheirOwnAvatarsAndSortingAndThePetFollows()
    {
        var kimId = SignInWithAvatar("kim", "knight");
        // Ivy is the account Join signs in with; only kim's id is kept, for the raw client below.
        SignInWithAvatar("ivy", "wizard");
        var player = Game.Join("ivy", "EmptyWorld");
        Assert.True(Game.Until(() => player.GetComponent<SpriteRenderer>().sprite.name == "wizard"));

        var pet = Object.FindObjectsOfType<Animal>().Single();
        player.transform.position += new Vector3(2, 0, 0);
        Game.Frames(60);
        // After the player jumps 2 units right, the pet must be within 0.31 units of it 60 frames
        // later.
        Assert.InRange(Vector3.Distance(pet.transform.position, player.transform.position), 0, 0.31f);

        // kim joins from another client: this client sees kim's own avatar, and draws kim by height.
        int exceptions = Host.exceptions;
        using var kim = new TcpClient("127.0.0.1", 7777);
        new StreamWriter(kim.GetStream()) { AutoFlush = true }.WriteLine(typeof(CreateCharacterMessage).FullName + " "
            + Newtonsoft.Json.JsonConvert.SerializeObject(new CreateCharacterMessage { playfabId = kimId, username = "kim", inventory = new int[5] }));
        Player other = null;
        // The wait succeeds only once a non-local client player exists and shows the knight sprite
        // stored for kim.
        Assert.True(Game.Until(() => (other = Object.FindObjectsOfType<Player>().FirstOrDefault(p => p.isClient && !p.isLocalPlayer)) != null
            && other.GetComponent<SpriteRenderer>().sprite.name == "knight"));
        Game.Frames(3);
        Assert.Equal(exceptions, Host.exceptions);
        Assert.Equal(SortingOrder(other), other.GetComponent<SpriteRenderer>().sortingOrder);
        // The local player still shows wizard, so kim's avatar did not overwrite it.
        Assert.Equal("wizard", player.GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void TheGameServerSignsInWithTheAccountInItsEnvironment()
    {
        // The variables are set only around the load and cleared straight after. The account must
        // still be the one named in them.
        System.Environment.SetEnvironmentVariable("GAME_SERVER_USERNAME", "world-server");
        System.Environment.SetEnvironmentVariable("GAME_SERVER_PASSWORD", "pw");
        Game.Load("EmptyWorld", noGraphics: true);
        System.Environment.SetEnvironmentVariable("GAME_SERVER_USERNAME", null);
        System.Environment.SetEnvironmentVariable("GAME_SERVER_PASSWORD", null);
        Assert.Equal("world-server", Game.Account().Username);
    }

    [Fact]
    public void HeldKeysMoveTheLocalPlayerAndDamageShowsOnItsHealthBar()
    {
        var player = Game.Join("jon", "EmptyWorld");
        var start = player.transform.position;
        Game.Type("hold D");
        Game.Frames(9);
        var walked = player.transform.position.x - start.x;
        // Holding D covers the command's frame plus nine more, so ten frames of deltaTime at one
        // unit per second.
        Assert.Equal(10 * Time.deltaTime, walked, 3);
        var animator = player.GetComponent<Animator>();
        Assert.Equal(true, animator.parameters["Moving"]);
        Assert.Equal(1f, animator.parameters["Vertical"]);
        Game.Type("hold LeftShift");
        Game.Frames(10);
        // Shift adds eleven frames at 2.5 times speed on top of the first ten.
        Assert.Equal((10 + 11 * 2.5f) * Time.deltaTime, player.transform.position.x - start.x, 3);
        Game.Type("release D", "release LeftShift");
        // After stopping, the sorting order matches the position formula above.
        Assert.Equal(SortingOrder(player), player.GetComponent<SpriteRenderer>().sortingOrder);

        // With text typed into chatInput, holding D leaves x unchanged.
        Game.Type("type chatInput typing");
        var x = player.transform.position.x;
        Game.Type("hold D");
        Assert.Equal(x, player.transform.position.x);
        Game.Type("release D");

        // The controller is re-enabled by hand. Ten K presses take the health bar from full to
        // 0/100 and the slider to 0, after which D no longer moves the player.
        player.GetComponent<PlayerController>().isEnabled = true;
        for (int i = 0; i < 10; i++) Game.Type("key K");
        Assert.Equal("0/100", player.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Equal(0f, player.GetComponentInChildren<UnityEngine.UI.Slider>().value);
        Game.Type("hold D");
        Assert.Equal(x, player.transform.position.x);
        Game.Type("release D");
    }
}
