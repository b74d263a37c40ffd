/*
 * Covers the game's opening path. Every scene must load and run twenty frames without raising
 * Host's exception count. Login stays put without a password and otherwise signs in, including
 * through a Google auth token message, marks the account onboarded and opens Creator. Creator's
 * world toggles exclude each other and load the chosen scene, and the FPS label and loading
 * spinner animate. VoiceTests drives the Tavern's voice buttons, icons and microphone choice.
 */
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void EverySceneStartsAndRunsWithoutAnException()
    {
        int before = Host.exceptions;
        // Each scene must still be active after its 20 frames, so none switched away. Exceptions
        // are compared once, after all six scenes.
        foreach (var scene in new[] { "Login", "Creator", "Forest", "Dungeon", "Tavern", "EmptyWorld" })
        {
            Game.Load(scene);
            Game.Frames(20);
            Assert.Equal(scene, Game.Scene);
        }
        Assert.Equal(before, Host.exceptions);
    }

    [Fact]
    public void SigningInMarksTheFirstSignInOnboardedAndOpensTheCreator()
    {
        Game.Load("Login");
        Game.Type("type usernameInput carol", "click Login");
        Game.Frames(10);
        // Without a password, clicking Login leaves the scene on Login.
        Assert.Equal("Login", Game.Scene);

        Game.Type("type passwordInput pw", "click Login");
        Assert.True(Game.Until(() => Game.Scene == "Creator"));
        bool onboarded = false;
        // Signing in must leave an "onboarded" key in the user's data.
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => onboarded = r.Data.ContainsKey("onboarded"), null);
        Assert.True(Game.Until(() => onboarded));
        // LoginManager keeps the signed-in account's id.
        Assert.Equal(Game.Account().PlayFabId, LoginManager.userId);

        Game.Load("Login");
        // The send command calls ReceiveGoogleAuthToken with "token-1", and that alone must reach
        // Creator.
        Game.Type("send LoginManager ReceiveGoogleAuthToken token-1");
        Assert.True(Game.Until(() => Game.Scene == "Creator"));

        Game.Load("Login");
        Game.Type("click OpenSignup");
        // OpenSignup leaves the scene on Login.
        Assert.Equal("Login", Game.Scene);
    }

    [Fact]
    public void CreatorTogglesExcludeEachOtherAndLoadTheChosenWorld()
    {
        Game.Load("Creator");
        // With no world toggle chosen, LoadWorld leaves the scene on Creator.
        Game.Type("click LoadWorld");
        Assert.Equal("Creator", Game.Scene);

        Game.Type("click dungeonToggle");
        // Choosing dungeon makes the forest toggle non-interactable.
        Assert.False(Game.Get<Toggle>("forestToggle").interactable);
        Game.Type("click RandomizePrompt");
        // RandomizePrompt fills the field with one of these seven words.
        Assert.Contains(Game.Get<TMP_InputField>("promptField").text, new[] { "Icy", "Rainbow", "Fruity", "Dark", "Wizard's", "Haunted", "Unicorn" });
        Game.Type("click LoadWorld");
        Assert.Equal("Dungeon", Game.Scene);

        Game.Load("Creator");
        Game.Type("click LoadTavern");
        Assert.Equal("Tavern", Game.Scene);
    }

    [Fact]
    public void FpsCounterDrawsItsRateAndTheSpinnerTurns()
    {
        Game.Load("Login");
        var spinner = Host.Find("LoadingSpinner").transform;
        Game.Frames(3);
        // Three frames turn the spinner more than 20 degrees.
        Assert.True(spinner.eulerAngles.z > 20);

        Game.Load("Forest");
        Game.Frames(10);
        // Exactly one GUI label is drawn, and it starts with "FPS: " and a digit.
        Assert.Matches(@"^FPS: \d", Host.guiLabels.Single());
    }
}

/// <summary>
/// Checks the Tavern's mute buttons, their icons and the microphone dropdown on the recorder.
/// </summary>
public class VoiceTests
{
    static string Sprite(string name) => Game.Get<Image>(name).sprite.name;

    [Fact]
    public void VoiceButtonsMuteAndSwapIconsAndTheMicrophoneCanBePicked()
    {
        Game.Load("Tavern");
        var recorder = Host.Find("Voice").GetComponent<FrostweepGames.VoicePro.Recorder>();
        // The Tavern opens with the mic off and the speakers on.
        Assert.Equal(("micOff", "speakersOn"), (Sprite("micImg"), Sprite("speakersImg")));
        // With no microphone the mic cannot start; once one is plugged in, muting does not start it.
        var microphones = FrostweepGames.Plugins.Native.CustomMicrophone.devices;
        FrostweepGames.Plugins.Native.CustomMicrophone.devices = new string[0];
        Game.Type("click UpdateRecorder");
        FrostweepGames.Plugins.Native.CustomMicrophone.devices = microphones;
        Game.Type("click UpdateRecorder");
        Assert.False(recorder.recording);
        Assert.Equal("micOff", Sprite("micImg"));
        Game.Type("click UpdateRecorder");
        // The third click starts recording and swaps the icon to micOn.
        Assert.True(recorder.recording);
        Assert.Equal("micOn", Sprite("micImg"));
        Game.Type("click UpdateListener");
        // The speaker button mutes the listener and swaps its icon to speakersOff.
        Assert.True(Host.Find("Voice").GetComponent<FrostweepGames.VoicePro.Listener>().IsSpeakersMuted);
        Assert.Equal("speakersOff", Sprite("speakersImg"));

        Game.Type("click refreshMicrophonesButton");
        // Refreshing lists two microphones in the dropdown.
        Assert.Equal(2, Game.Get<TMP_Dropdown>("microphonesDropdown").options.Count);
        // Sliding the dropdown to index 1 selects the second device, and the toggle turns on debug
        // echo.
        Game.Type("slide microphonesDropdown 1", "click debugEchoToggle");
        Assert.Equal("Microphone 2", recorder.microphone);
        Assert.True(recorder.debugEcho);
    }
}
