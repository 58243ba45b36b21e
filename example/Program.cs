/*
 * Drives a headless game loop from text commands. Main loads the menu, and a background thread
 * feeds lines from standard input into a blocking queue. Each pass of the main loop takes at most
 * one command, runs it through Execute, advances one Engine.Frame and sleeps to keep 60 frames a
 * second. A wait command sets a count of frames during which no line is taken. Run gives the same
 * command handling but steps its frames at once, without real-time pacing. Commands act on active
 * objects and enabled components found through Engine.Hierarchy.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The engine's part: loads the menu, runs frames at 60 a second and turns typed lines into the player's keys,
/// mouse and clicks. Commands: key, input, aim, click, set, wait, screen, quit (see README).
/// </summary>
public static class Program
{
    public const int FramesPerSecond = 60;

    public static void Main(string[] args)
    {
        // args.Contains is the LINQ Contains on the array, so pvp mode is chosen only by an
        // argument exactly equal to "pvp".
        Start(args.Contains("pvp"));
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            // CompleteAdding at end of input lets the loop see IsCompleted once the queue is
            // drained and leave, instead of running frames forever.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        long frame = 0;
        int waitFrames = 0;
        while (!Engine.quitRequested)
        {
            // While a wait counts down, no line is taken but the frame below still runs, so each
            // pass of the loop costs exactly one frame.
            if (waitFrames > 0) waitFrames--;
            else if (lines.TryTake(out string line))
            {
                try
                {
                    // Console.Write of a null string writes nothing, so commands that return null
                    // stay silent.
                    Console.Write(Execute(line, out waitFrames));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    // Only parse and index errors are reported here and the loop goes on; any
                    // other exception from a command ends Main.
                    Console.WriteLine("cannot read '" + line + "': " + e.Message);
                }
            }
            else if (lines.IsCompleted) break;
            Engine.Frame();
            frame++;
            // Pacing follows a fixed schedule from the start: frame n is due at n*1000/60 ms. For
            // example, frame 60 is due at 1000 ms, so at 990 ms elapsed the loop sleeps 10 ms.
            // When the loop is behind, it does not sleep and so catches up.
            long ahead = frame * 1000 / FramesPerSecond - clock.ElapsedMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
        }
        Engine.Reset();
    }

    /// <summary>A fresh start: the scenes registered and the menu loaded.</summary>
    public static void Start(bool pvp)
    {
        Engine.Reset();
        // Every frame reports exactly 1/60 s whatever real time passes, so paced Main and unpaced
        // Run simulate the same timing.
        Time.deltaTime = 1f / FramesPerSecond;
        Scenes.Register(pvp);
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        // One frame is stepped right after loading, so the menu has been through a frame before
        // the first command.
        Engine.Frame();
    }

    /// <summary>Runs one command and the frames it takes (at least one), without waiting in real time.</summary>
    public static string Run(string command)
    {
        string output = Execute(command, out int waitFrames);
        // The loop runs waitFrames+1 frames: 'wait 1' sets waitFrames to 59 and so gives 60
        // frames. It stops early once quit is requested.
        for (int i = 0; i <= waitFrames && !Engine.quitRequested; i++) Engine.Frame();
        return output;
    }

    static string Execute(string line, out int waitFrames)
    {
        waitFrames = 0;
        // Splitting into at most two parts keeps everything after the first word as one argument,
        // so names given to click, aim and set may contain spaces.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "key":
                // With ignoreCase true, any letter case of a KeyCode name works. An unknown name
                // throws ArgumentException, which Main reports.
                Input.Press(Enum.Parse<KeyCode>(rest, true));
                return null;
            case "input":
                string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                float[] numbers = parts.Skip(1).Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                // The first word names the action and the rest are numbers. Two or more numbers
                // give a Vector2 of the first two, one gives a float, and none gives 1f. For
                // example, 'input Move 0 1' sends (0,1) to Move, and a bare 'input' throws
                // IndexOutOfRangeException on parts[0].
                object value = numbers.Length >= 2 ? new Vector2(numbers[0], numbers[1]) : numbers.Length == 1 ? numbers[0] : 1f;
                foreach (PlayerInput input in Active<PlayerInput>()) input.Send(parts[0], new InputValue(value));
                return null;
            case "aim":
                return Aim(rest);
            case "click":
                // A button matches by its object name or by the text of a TextMeshProUGUI on it or
                // below it, and the first active, enabled match in hierarchy order wins.
                Button button = Active<Button>().FirstOrDefault(b => b.name == rest || b.GetComponentInChildren<TextMeshProUGUI>()?.text == rest);
                if (button == null) return "no button " + rest + "\n";
                button.onClick.Invoke();
                return null;
            case "set":
                string[] target = rest.Split(' ', 2);
                string text = target.Length > 1 ? target[1] : "";
                // Every active object with that name is set, not only the first. An object holding
                // several of these controls has each set from the same text, and a text that does
                // not parse throws FormatException.
                foreach (GameObject go in Engine.Hierarchy().Where(g => g.activeInHierarchy && g.name == target[0]))
                {
                    if (go.GetComponent<TMP_InputField>() is TMP_InputField field) field.text = text;
                    if (go.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(text, CultureInfo.InvariantCulture);
                    if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) dropdown.value = int.Parse(text);
                }
                return null;
            case "wait":
                // Seconds become frames minus one, because the command's own pass already steps a
                // frame. For example, 'wait 0.5' gives 30-1 = 29 extra frames, 30 in all, and
                // anything under 1/60 s clamps to 0.
                waitFrames = Math.Max(0, (int)(float.Parse(rest, CultureInfo.InvariantCulture) * FramesPerSecond) - 1);
                return null;
            case "screen":
                return Screen();
            case "quit":
                Application.Quit();
                return null;
            default:
                return "unknown command: " + line + "\n";
        }
    }

    /// <summary>
    /// Takes at most one T per object, since GetComponent returns the first, and skips disabled
    /// components.
    /// </summary>
    static System.Collections.Generic.IEnumerable<T> Active<T>() where T : Behaviour =>
        Engine.Hierarchy().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null && c.enabled);

    /// <summary>Turns the local player's view onto the named object, as moving the mouse would.</summary>
    static string Aim(string name)
    {
        // Unity's bool conversion of a UnityEngine.Object makes a missing or destroyed GameManager
        // give null here, which is then reported as nothing to aim at.
        PlayerController pc = GameManager.instance ? GameManager.instance.localPC : null;
        // Objects under the local player's own root are excluded, so the player's own Head or Body
        // can never be picked as the target.
        GameObject target = Engine.Hierarchy().FirstOrDefault(g => g.activeInHierarchy && g.name == name && (pc == null || g.transform.root != pc.transform));
        if (target == null || pc == null) return "nothing to aim at: " + name + "\n";
        BoxCollider box = target.GetComponent<BoxCollider>();
        // When the target has a BoxCollider, its centre offset is added, so a zombie is aimed at
        // 0.75 above its origin rather than at its feet.
        Vector3 point = target.transform.position + (box != null ? box.center : Vector3.zero);
        Vector3 to = point - pc.cameraHolder.position;
        // Yaw 0 faces +z and grows toward +x: a target straight along +x gives atan2(1,0) = 90
        // degrees.
        float yaw = MathF.Atan2(to.x, to.z) * Mathf.Rad2Deg;
        // The pitch is negated, so a target above the camera gives a negative pitch. For example,
        // 1 up and 1 ahead gives -45.
        float pitch = -MathF.Atan2(to.y, MathF.Sqrt(to.x * to.x + to.z * to.z)) * Mathf.Rad2Deg;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        // These fields are private and set by reflection. If a field is renamed, GetField returns
        // null and SetValue throws a NullReferenceException, which Main does not catch.
        typeof(PlayerMovementController).GetField("playerYaw", flags).SetValue(pc.pmc, yaw);
        typeof(PlayerMovementController).GetField("cameraPitch", flags).SetValue(pc.pmc, pitch);
        return null;
    }

    /// <summary>What the screen shows: every active text, button, field, bar and image, in hierarchy order.</summary>
    public static string Screen()
    {
        var screen = new StringBuilder();
        foreach (GameObject go in Engine.Hierarchy().Where(g => g.activeInHierarchy))
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                // Each component gives its own line, so one object can print several lines, such
                // as a RectTransform size and an Image colour. Texts, buttons and images show only
                // when enabled, while fields, dropdowns, sliders and rect sizes show regardless.
                string shown = c switch
                {
                    TextMeshProUGUI t when t.enabled => t.text.TrimEnd(),
                    Button b when b.enabled => "[button]",
                    TMP_InputField f => "[" + f.text + "]",
                    TMP_Dropdown d => "option " + d.value,
                    Slider s => "slider " + s.value.ToString(CultureInfo.InvariantCulture),
                    RectTransform r => $"size {r.sizeDelta.x:0.#} x {r.sizeDelta.y:0.#}",
                    Image i when i.enabled => "colour " + i.color,
                    _ => null
                };
                if (shown != null) screen.Append(go.name).Append(": ").Append(shown).Append('\n');
            }
        }
        return screen.ToString();
    }
}
