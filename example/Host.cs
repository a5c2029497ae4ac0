/*
 * Drives the app from typed commands on a simulated clock at 24 frames a second. The constructor
 * resets the engine, sets the data folder, centres the pointer, builds the Scene and runs one
 * frame. Each Run line then acts as input or prints the screen, then steps its frames. Taps go
 * through the Scene's buttons table and reach only buttons active in the hierarchy. Run returns
 * false once Application.Quit has been called, which ends Program's read loop.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of Unity: runs the frames on simulated time and turns typed lines into taps,
/// pointer moves, the Back key and a print of the screen.
/// </summary>
public class Host
{
    public const float FrameSeconds = 1f / 24f;

    public readonly Scene scene;
    private readonly TextWriter _output;

    public Host(string dataPath, TextWriter output)
    {
        // Reset has to come before the Scene is built, because it destroys every object that
        // already exists and restarts the clock.
        Engine.Reset();
        Application.persistentDataPath = dataPath;
        Input.mousePosition = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0);
        _output = output;
        scene = new Scene();
        // The first frame runs before any input, as in the player.
        Engine.Step(FrameSeconds);
    }

    /// <summary>
    /// Runs one command and its frames; false once the app has quit.
    /// </summary>
    public bool Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        // Every command but wait advances exactly one frame, so its effect, such as a released
        // Back key, is seen by the next Update.
        int frames = 1;
        // A missing word raises IndexOutOfRangeException and a bad number raises FormatException;
        // both print one message, and the line still steps its one frame.
        try
        {
            switch (words[0])
            {
            case "tap":
                Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : 0);
                break;
            case "wait":
                // For example, wait 1 gives 1 / (1/24) = 24 frames, while wait 0.01 rounds 0.24
                // down to 0 and is raised to 1.
                frames = Math.Max(1, (int)Math.Round(Number(words[1]) / FrameSeconds));
                break;
            case "pointer":
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                break;
            case "back":
                // Engine.Step clears the released key after the frame below, so Escape reads as
                // released for that one frame only.
                Input.ReleaseKey(KeyCode.Escape);
                break;
            case "show":
                foreach (GameObject root in Engine.Roots())
                {
                    Show(root.transform, null);
                }
                break;
            default:
                _output.WriteLine("unknown command: " + words[0]);
                break;
            }
        }
        catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException)
        {
            _output.WriteLine("cannot read: " + line);
        }
        // The loop stops as soon as Quit is requested, so no frame runs after the app quits.
        for (int i = 0; i < frames && !Application.isQuitRequested; ++i)
        {
            Engine.Step(FrameSeconds);
        }
        return !Application.isQuitRequested;
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private void Tap(string name, int n)
    {
        (GameObject button, Action<int> onClick) entry;
        if (!scene.buttons.TryGetValue(name, out entry))
        {
            _output.WriteLine("unknown button: " + name);
        }
        else if (!entry.button.activeInHierarchy)
        {
            _output.WriteLine("not on the screen: " + name);
        }
        else
        {
            try
            {
                // Only the device handler uses n; an n past its rows throws
                // ArgumentOutOfRangeException from the list, which is reported here.
                entry.onClick(n);
            }
            catch (ArgumentOutOfRangeException)
            {
                _output.WriteLine("no " + name + " " + n);
            }
        }
    }

    // Each active object's path, with its Text's text, Image's sprite or Slider's value.
    private void Show(Transform transform, string path)
    {
        GameObject go = transform.gameObject;
        // This checks activeSelf, so an inactive object hides its whole subtree from the print.
        if (!go.activeSelf)
        {
            return;
        }
        path = path == null ? go.name : path + "/" + go.name;
        Text text = go.GetComponent<Text>();
        Image image = go.GetComponent<Image>();
        Slider slider = go.GetComponent<Slider>();
        if (text != null)
        {
            // Line breaks become " | " so that each object stays on one output line.
            _output.WriteLine(path + ": " + text.text.Replace("\r\n", " | ").Replace("\n", " | "));
        }
        else if (image != null)
        {
            _output.WriteLine(path + ": " + (image.sprite != null ? image.sprite.name : "-"));
        }
        else if (slider != null)
        {
            _output.WriteLine(path + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
        }
        else
        {
            _output.WriteLine(path);
        }
        for (int i = 0; i < transform.childCount; ++i)
        {
            Show(transform.GetChild(i), path);
        }
    }
}
