// The start: builds the scene named on the command line, runs the frame loop at about 30 frames a
// second and applies the typed input, one command a line, at the next frame.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The scene is the first argument without a leading dash, so flags may come on either side; 2
    /// is returned when it is missing or not registered, 0 on quit.
    /// </summary>
    public static int Main(string[] args)
    {
        Scenes.Register();
        var scene = args.FirstOrDefault(a => !a.StartsWith("-"));
        if (scene == null || !Host.scenes.ContainsKey(scene))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- SCENE [-nographics]; scenes: " + string.Join(", ", Host.scenes.Keys));
            return 2;
        }
        var lines = new BlockingCollection<string>();
        // Console reads block, so a background thread queues lines for the frame loop; at end of
        // input it queues quit, so Main returns once the earlier lines have run.
        new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) lines.Add(l); lines.Add("quit"); }) { IsBackground = true }.Start();

        Host.Load(scene);
        int wait = 0;
        var clock = Stopwatch.StartNew();
        while (true)
        {
            // After "wait 3", the frame that read it runs, then three frames run without taking
            // commands, and the next queued line is applied before the fifth frame; the break
            // keeps later lines queued.
            if (wait > 0) wait--;
            else
                while (lines.TryTake(out var line))
                {
                    if (line.Trim() == "quit") return 0;
                    if (line.StartsWith("wait ")) { wait = int.Parse(line[5..]); break; }
                    Commands.Run(line);
                }
            Host.Frame();
            // Frame n is due n*1000/30 ms after start: at frameCount 30 that is 1000 ms, so at 980
            // ms elapsed it sleeps 20; when behind, it skips sleeping so the frames catch up.
            var sleep = (int)(Time.frameCount * 1000 / 30 - clock.ElapsedMilliseconds);
            if (sleep > 0) Thread.Sleep(sleep);
        }
    }
}

/// <summary>The typed input commands (README): names are GameObject names.</summary>
public static class Commands
{
    public static void Run(string line)
    {
        // The split makes at most three parts, so the rest keeps its spaces: "type Chat hi there"
        // gives name Chat and rest "hi there"; missing parts become empty strings.
        var parts = line.Trim().Split(' ', 3);
        string verb = parts[0], name = parts.Length > 1 ? parts[1] : "", rest = parts.Length > 2 ? parts[2] : "";
        var go = Host.Find(name);
        switch (verb)
        {
            case "type":
                if (go?.GetComponent<TMP_InputField>() is TMP_InputField tf) { tf.Select(); tf.text = rest; }
                else if (go?.GetComponent<InputField>() is InputField f) f.text = rest;
                else Missing(name);
                break;
            case "click":
                if (go?.GetComponent<Button>() is Button b) b.onClick.Invoke();
                else if (go?.GetComponent<Toggle>() is Toggle t) t.isOn = !t.isOn;
                else Missing(name);
                break;
            case "slide":
                // The number is parsed before any control is checked, using the invariant culture
                // so "0.5" reads alike on any locale; a bad number throws, and a dropdown
                // truncates, 2.7 giving 2.
                float v = float.Parse(rest, CultureInfo.InvariantCulture);
                if (go?.GetComponent<Slider>() is Slider s) s.value = v;
                else if (go?.GetComponent<TMP_Dropdown>() is TMP_Dropdown d) d.value = (int)v;
                else Missing(name);
                break;
            // Key names match KeyCode ignoring case, so "space" gives Space; an unknown name
            // throws.
            case "key": Host.down.Add(Enum.Parse<KeyCode>(name, true)); break;
            case "hold": Host.held.Add(Enum.Parse<KeyCode>(name, true)); break;
            case "release": Host.held.Remove(Enum.Parse<KeyCode>(name, true)); break;
            case "mouse": Host.mouse = new Vector3(float.Parse(name, CultureInfo.InvariantCulture), float.Parse(rest, CultureInfo.InvariantCulture), 0); break;
            case "ui": Host.pointerOverUI = name == "on"; break;
            case "press": Host.press = true; break;
            case "show": Console.WriteLine(go == null ? "no object named " + name : Show(go)); break;
            case "gui": Console.WriteLine(string.Join("\n", Host.guiLabels)); break;
            case "load": SceneManager.LoadScene(name); break;
            case "send":
                // The rest splits once, so "send Door Open now" calls Open with the string "now",
                // or with an empty string when no argument is given.
                var call = rest.Split(' ', 2);
                if (go == null) Missing(name);
                else go.SendMessage(call[0], call.Length > 1 ? call[1] : "");
                break;
            default: Console.WriteLine("unknown command: " + line); break;
        }
    }

    static void Missing(string name) => Console.WriteLine("no control named " + name);

    /// <summary>The text an object shows, or its position and whether it is active.</summary>
    public static string Show(GameObject go)
    {
        // The first text found, in this order, ends the description with just the name and that
        // text.
        var text = go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<InputField>()?.text;
        if (text != null) return go.name + ": " + text;
        var sprite = go.GetComponent<Image>()?.sprite ?? go.GetComponent<SpriteRenderer>()?.sprite;
        var color = go.GetComponent<Image>()?.color ?? go.GetComponent<SpriteRenderer>()?.color;
        return go.name + " at " + go.transform.position + " active " + go.activeInHierarchy
            + (go.GetComponent<Slider>() is Slider s ? " value " + s.value : "")
            + (go.GetComponent<Toggle>() is Toggle t ? " on " + t.isOn + " interactable " + t.interactable : "")
            + (go.GetComponent<FrostweepGames.VoicePro.Listener>() is { } l ? " voice messages kept " + l.received.Count : "")
            + (sprite != null ? " sprite " + sprite.name : "") + (color != null ? " color " + color : "");
    }
}
