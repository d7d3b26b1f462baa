// The host's part: loads scene 0 and runs frames until Application.Quit. Standard input gives one
// host input line a frame: key <KeyCode>..., touch <x> <y>, click <object name> (a Button's
// onClick), type <object name> <text> (an InputField), dump (what the screen would show).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Standard input is read on a background thread into a queue, so a blocked ReadLine never
    /// holds up frames. Each loop takes at most one queued line, then advances the host by the real
    /// time since the previous frame and sleeps 15 ms, so frames run at most about 66 a second.
    /// </summary>
    public static int Main()
    {
        Host.Logged += Console.WriteLine;
        Scenes.Register();
        Host.LoadScene(0);
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // A background thread cannot keep the process alive, so returning from Main ends it even
        // while ReadLine still waits.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
        }) { IsBackground = true }.Start();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (!Host.quitRequested)
        {
            string line;
            try
            {
                // Lines that arrive faster than frames wait their turn, one per frame, so two
                // input lines never land in the same frame.
                if (lines.TryTake(out line)) HandleInput(line.Trim());
            }
            catch (Exception e)
            {
                // A line that fails to parse, such as touch with one number or an unknown key
                // name, is reported here and the frame still runs.
                Console.WriteLine("bad input: " + e.Message);
            }
            double now = clock.Elapsed.TotalSeconds;
            // For example, if the last frame ended at 1.000 s and now is 1.018 s, this frame gets
            // 0.018 s.
            Host.Frame((float)(now - last));
            last = now;
            Thread.Sleep(15);
        }
        Host.Reset();
        return 0;
    }

    public static void HandleInput(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "key":
                // Names match KeyCode members case-insensitively, so key space Escape presses
                // Space and Escape together. ToArray parses every name first, so one unknown name
                // throws before any key is pressed.
                Host.PressKeys(words.Skip(1).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray());
                break;
            case "touch":
                Host.Touch(new Vector2(float.Parse(words[1]), float.Parse(words[2])));
                break;
            case "click":
                Button button = Find<Button>(words[1]);
                if (button != null) button.onClick.Invoke();
                break;
            case "type":
                InputField field = Find<InputField>(words[1]);
                // The text is whatever follows the first occurrence of the name in the line,
                // trimmed, so type SelfNameInput my new name sets my new name. An inactive or
                // disabled field is left alone.
                if (field != null && field.isActiveAndEnabled) field.text = line.Substring(line.IndexOf(words[1]) + words[1].Length).Trim();
                break;
            case "dump":
                Host.Dump(Console.Out);
                break;
            default:
                Console.WriteLine("unknown input: " + line);
                break;
        }
    }

    static T Find<T>(string name) where T : Component
    {
        // Only the first component whose object has exactly that name is used; with none, a note
        // is printed and null is returned, which both callers skip.
        T found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
        if (found == null) Console.WriteLine("no active " + typeof(T).Name + " named " + name);
        return found;
    }
}
