// The start: plays the engine's part. It builds each scene's objects in code (Scenes.cs), loads the
// first scene, then reads one action a line and runs the frames between them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Player
{
    /// <summary>Steps of a drag or pinch, in screen pixels per frame.</summary>
    private const float StepPixels = 8f;

    /// <summary>The finger left down by hold, for a following drag from the same point.</summary>
    private static Vector2? held;

    /// <summary>
    /// Main takes the first scene's name from the first argument, with StageSelect when none is
    /// given. It makes the photo path absolute from the second argument, with null when none is
    /// given. Data lives under a data folder in the working directory, and actions come from
    /// standard input.
    /// </summary>
    public static void Main(string[] args)
    {
        Run(args.Length > 0 ? args[0] : "StageSelect", args.Length > 1 ? Path.GetFullPath(args[1]) : null,
            Path.Combine(Directory.GetCurrentDirectory(), "data"), Console.In);
    }

    /// <summary>
    /// Starts the game on firstScene with its data under dataDir, hands photo to the picker, and
    /// reads the action lines until quit or the end of input.
    /// </summary>
    public static void Run(string firstScene, string photo, string dataDir, TextReader input)
    {
        // Engine state and the held finger are cleared first, so a second Run starts from nothing
        // left by the one before.
        Engine.Reset();
        held = null;
        Application.persistentDataPath = dataDir;
        Application.temporaryCachePath = Path.Combine(dataDir, "cache");
        // A 1136-pixel height matches RootScale in Scenes.cs, so one UI unit is one pixel, and
        // Pinch and the Game press band take the screen middle, (320, 568), from these values.
        Screen.width = 640;
        Screen.height = 1136;
        Kakera.Unimgpicker.PhotoPath = photo;
        RegisterScenes();
        // Main is loaded and stepped one frame ahead of the first scene, so the first scene loads
        // after Main's objects are built.
        SceneManager.LoadSceneAsync("Main");
        Engine.Step();
        SceneManager.LoadSceneAsync(firstScene);
        // Three frames let the first scene start before any action is read.
        Frames(3);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped; input ends either at quit or when
            // ReadLine returns null.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            if (line == "quit")
            {
                break;
            }
            // A failing action, such as an unknown object name, a missing word or an unparsable
            // number, prints one error line and reading goes on with the next line.
            try
            {
                // Runs of spaces yield no empty words, and the trimmed line is non-empty here, so
                // w[0] always exists.
                Do(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + line + ": " + e.Message);
            }
        }
    }

    private static void Do(string[] w)
    {
        // Every action but drag first lifts a finger left down by hold, so only "hold" followed by
        // "drag" keeps one touch going.
        if (w[0] != "drag" && held != null)
        {
            Release();
        }
        switch (w[0])
        {
            case "tap":
                // With one word after tap ("tap Back") it taps the middle of that object's sprite;
                // with two ("tap 320 568") it taps those screen pixels.
                Vector2 p = w.Length == 2 ? Middle(Find(w[1])) : new Vector2(F(w[1]), F(w[2]));
                Touches(TouchPhase.Began, p);
                Touches(TouchPhase.Ended, p);
                break;
            case "hold":
                // The touch begins, stays Stationary for the given seconds turned into frames, and
                // is not ended. Returning skips the three settle frames so a drag can follow at
                // once.
                Vector2 h = new Vector2(F(w[1]), F(w[2]));
                Touches(TouchPhase.Began, h);
                for (int i = 0; i < FramesIn(w[3]); i++)
                {
                    Touches(TouchPhase.Stationary, h);
                }
                held = h;
                return;
            case "drag":
                Drag(new Vector2(F(w[1]), F(w[2])), new Vector2(F(w[3]), F(w[4])));
                break;
            case "pinch":
                Pinch(F(w[1]), F(w[2]));
                break;
            case "click":
                Find(w[1]).SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
                break;
            case "call":
                Call(Find(w[1]), w[2], w.Skip(3).ToArray());
                break;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]));
                break;
            case "wait":
                // wait runs exactly its own frames and returns, so it adds no three settle frames.
                Frames(FramesIn(w[1]));
                return;
            case "pause":
                Engine.Pause(true);
                break;
            case "resume":
                Engine.Pause(false);
                break;
            case "scene":
                SceneManager.LoadSceneAsync(w[1]);
                break;
            case "show":
                Show();
                return;
            case "png":
                // A texture that is not a Texture2D makes the cast throw, and Run reports it as an
                // error line.
                var texture = (Texture2D)Find(w[1]).GetComponent<Renderer>().sharedMaterial.mainTexture;
                File.WriteAllBytes(w[2], texture.EncodeToPNG());
                Console.WriteLine("Wrote " + w[2] + " (" + texture.width + "x" + texture.height + ")");
                return;
            default:
                Console.WriteLine("Unknown action: " + w[0]);
                return;
        }
        // Actions that break out of the switch get three more frames so their effects appear
        // before the next line; returning cases skip this.
        Frames(3);
    }

    private static float F(string s)
    {
        // The invariant culture makes "0.5" parse the same whatever the machine's locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    private static int FramesIn(string s)
    {
        // Seconds become whole frames: for example, 0.5 with a DeltaTime of 0.02 gives 25 frames,
        // and 0.01 rounds to 0 frames.
        return (int)Math.Round(F(s) / Engine.DeltaTime);
    }

    private static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Step();
        }
    }

    /// <summary>NAME or NAME#N: the (N-th) active object of that name.</summary>
    private static GameObject Find(string name)
    {
        // "Cell#3" takes the third active object named Cell in Engine.Objects order; a name
        // without # takes the first one.
        string[] parts = name.Split('#');
        int n = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        GameObject found = Engine.Objects().Where(o => o.activeInHierarchy && o.name == parts[0]).Skip(n - 1).FirstOrDefault();
        // A missing object throws, so a bad name in any action becomes an error line instead of a
        // null dereference later.
        if (found == null)
        {
            throw new ArgumentException("no active object " + name);
        }
        return found;
    }

    /// <summary>The screen point of the middle of an object's sprite, placed by its bottom-left corner.</summary>
    private static Vector2 Middle(GameObject target)
    {
        UISprite sprite = target.GetComponent<UISprite>();
        // The sprite's origin is its bottom-left corner, so half its width and height are added in
        // local units before converting to world space.
        Vector3 world = target.transform.TransformPoint(new Vector3(sprite.width / 2f, sprite.height / 2f, 0));
        Transform root = Root(target.transform);
        // The camera used is the first one under the same top-level root as the target. UI objects
        // are projected by UICamera and stage objects by GameCamera. First throws if there is
        // none.
        Camera camera = Engine.Objects().Select(o => o.GetComponent<Camera>()).First(c => c != null && Root(c.transform) == root);
        return camera.WorldToScreenPoint(world);
    }

    private static Transform Root(Transform t)
    {
        // Recursion climbs to the topmost transform, which Middle compares by reference.
        return t.parent == null ? t : Root(t.parent);
    }

    /// <summary>One frame of the first finger (and a second one for a pinch) in the given phase.</summary>
    private static void Touches(TouchPhase phase, Vector2 p, Vector2? second = null)
    {
        // The NGUI-style press and drag messages go out before the touch is set and the frame
        // stepped, so both paths see the same phase on the same point.
        Deliver(phase, p);
        Touch touch = new Touch { fingerId = 0, position = p, phase = phase };
        if (second == null)
        {
            Input.SetTouches(touch);
        }
        else
        {
            Input.SetTouches(touch, new Touch { fingerId = 1, position = second.Value, phase = phase });
        }
        Engine.Step();
        // Touches are cleared after the Ended frame, so the next frame sees no finger.
        if (phase == TouchPhase.Ended)
        {
            Input.SetTouches();
        }
    }

    private static void Release()
    {
        // The held touch ends where it was put down, then three frames settle.
        Touches(TouchPhase.Ended, held.Value);
        held = null;
        Frames(3);
    }

    private static void Drag(Vector2 from, Vector2 to)
    {
        // A drag continues a hold only when it starts within half a pixel of the held point;
        // otherwise that finger is lifted and a new touch begins at from.
        if (held == null || (held.Value - from).magnitude > 0.5f)
        {
            if (held != null)
            {
                Release();
            }
            Touches(TouchPhase.Began, from);
        }
        held = null;
        // Steps are at most 8 pixels long. Dragging from (0,0) to (0,100) gives ceil(12.5) = 13
        // Moved frames, the last exactly at to; a zero-length drag still takes one step.
        int steps = Math.Max(1, (int)Math.Ceiling((to - from).magnitude / StepPixels));
        for (int i = 1; i <= steps; i++)
        {
            Touches(TouchPhase.Moved, from + (to - from) * ((float)i / steps));
        }
        Touches(TouchPhase.Ended, to);
    }

    /// <summary>Two fingers either side of the play area's middle, from d1 apart to d2 apart.</summary>
    private static void Pinch(float d1, float d2)
    {
        // Both fingers sit on a horizontal line through the screen middle, d1 apart, and stay
        // there for two Moved frames before the spread changes.
        Vector2 middle = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector2 half = new Vector2(d1 / 2, 0);
        Touches(TouchPhase.Began, middle - half, middle + half);
        Touches(TouchPhase.Moved, middle - half, middle + half);
        Touches(TouchPhase.Moved, middle - half, middle + half);
        // For example, d1 = 100 and d2 = 300 give 200 / 8 = 25 steps, and the spread grows by 8
        // pixels each frame, ending with half at 150.
        int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(d2 - d1) / StepPixels));
        for (int i = 1; i <= steps; i++)
        {
            half = new Vector2((d1 + (d2 - d1) * i / steps) / 2, 0);
            Touches(TouchPhase.Moved, middle - half, middle + half);
        }
        Touches(TouchPhase.Ended, middle - half, middle + half);
    }

    /// <summary>Calls a button's wired method with its int, float, bool or string arguments.</summary>
    private static void Call(GameObject target, string method, string[] args)
    {
        foreach (Component c in target.GetComponents<Component>())
        {
            // The first component, in GetComponents order, that declares or inherits an instance
            // method of that name is used, whether public or not.
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (m != null)
            {
                ParameterInfo[] ps = m.GetParameters();
                // Each argument string is converted to its parameter's type, so "3", "0.5", "true"
                // and plain text all work. Fewer words than parameters throws; extra words are
                // ignored.
                m.Invoke(c, ps.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                return;
            }
        }
        throw new ArgumentException("no method " + method + " on " + target.name);
    }

    /// <summary>Each active object with its label text, sprite name and colour, camera and texture.</summary>
    private static void Show()
    {
        // Only the parts an object has are printed, and objects with none are left out.
        foreach (GameObject o in Engine.Objects().Where(o => o.activeInHierarchy))
        {
            string line = "";
            UILabel label = o.GetComponent<UILabel>();
            if (label != null)
            {
                // Newlines in label text are escaped, so each object prints on one line.
                line += " \"" + label.text.Replace("\n", "\\n") + "\"";
            }
            UISprite sprite = o.GetComponent<UISprite>();
            if (sprite != null)
            {
                // Colour, hidden state and x scale are printed only when they differ from white,
                // enabled and one, to keep the common case short.
                line += " sprite " + sprite.spriteName + (sprite.color != Color.white ? " " + sprite.color : "")
                    + (sprite.enabled ? "" : " hidden") + (o.transform.localScale != Vector3.one ? " scale " + o.transform.localScale.x.ToString("0.##", CultureInfo.InvariantCulture) : "");
            }
            if (o.GetComponent<UIScrollView>() != null || o.GetComponent<SelectFrame>() != null)
            {
                line += " at " + o.transform.localPosition;
            }
            Camera camera = o.GetComponent<Camera>();
            if (camera != null)
            {
                line += " camera size " + camera.orthographicSize.ToString("0.###", CultureInfo.InvariantCulture) + " at " + o.transform.localPosition;
            }
            Renderer renderer = o.GetComponent<Renderer>();
            if (renderer != null && renderer.sharedMaterial != null)
            {
                Texture texture = renderer.sharedMaterial.mainTexture;
                line += " texture " + (texture == null ? "none" : texture.width + "x" + texture.height)
                    + (renderer.sharedMaterial.color != Color.white ? " " + renderer.sharedMaterial.color : "");
            }
            if (line.Length > 0)
            {
                Console.WriteLine(o.name + line);
            }
        }
    }
}
