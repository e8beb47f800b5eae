using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays input lines through the Player in a fresh folder and reads what the game left.</summary>
public static class Play
{
    /// <summary>A fresh data folder; it is also the data folder from now on, so rows can be seeded.</summary>
    public static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "colour-tests", Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = dir;
        Application.temporaryCachePath = Path.Combine(dir, "cache");
        return dir;
    }

    /// <summary>
    /// Starts scene on dir (the photo is dir/photo.png, if there) and plays the steps: input lines,
    /// and actions run between them. Returns what was printed.
    /// </summary>
    public static string Run(string scene, string dir, params object[] steps)
    {
        foreach (string name in new[] { "category", "madeFlag" })
        {
            FieldInfo f = typeof(StageSelectManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
            f.SetValue(null, Activator.CreateInstance(f.FieldType));
        }
        MainManager.set_Vibration = true;
        MainManager.set_Language_Japanese = false;
        AdVideo.instance = null;
        string photo = Path.Combine(dir, "photo.png");
        TextWriter console = Console.Out;
        output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Player.Run(scene, File.Exists(photo) ? photo : null, dir, new Script(new Queue<object>(steps)));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("Error: ", output.ToString());
        return output.ToString();
    }

    private class Script : TextReader
    {
        private readonly Queue<object> steps;

        public Script(Queue<object> steps)
        {
            this.steps = steps;
        }

        public override string ReadLine()
        {
            while (steps.Count > 0 && steps.Peek() is Action action)
            {
                steps.Dequeue();
                action();
            }
            return steps.Count > 0 ? (string)steps.Dequeue() : null;
        }
    }

    /// <summary>What has been printed so far in the running test.</summary>
    public static string Printed => output.ToString();

    private static StringWriter output;

    public static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

    /// <summary>Seeds progress rows, "ID:PROGRESS ...", in the current data folder.</summary>
    public static void Seed(string rows)
    {
        foreach (string[] r in rows.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split(':')))
        {
            int id = int.Parse(r[0]);
            ORMAccess.instance.InsertUserStage(id, ORMAccessMst.instance.GetMstStage(id).category_id, (StageSelectManager.ProgressType)int.Parse(r[1]), 0);
        }
    }

    public static User_Stage Row(int id) => ORMAccess.instance.GetUserStage(id);

    public static string Scene => SceneManager.ActiveScene;

    public static GameObject Obj(string name) => Engine.Objects().First(o => o.name == name);

    public static T Get<T>(string name) => Obj(name).GetComponent<T>();

    public static string Text(string name) => Get<UILabel>(name).text;

    public static bool IsOpen(string window) => Obj(window + "Panel").activeSelf;

    public static Texture2D Tex(string name) => Tex(Obj(name));

    public static Texture2D Tex(GameObject o) => (Texture2D)o.GetComponent<Renderer>().sharedMaterial.mainTexture;

    public static Camera GameCamera => Get<Camera>("GameCamera");

    /// <summary>The named object under c, at any depth.</summary>
    public static GameObject Child(Component c, string name)
    {
        Transform t = c.transform;
        return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i))
            .Select(k => k.name == name ? k.gameObject : Child(k, name)).FirstOrDefault(o => o != null);
    }

    /// <summary>The active stage cards, in list order.</summary>
    public static List<StageBase> Cards() => Engine.Objects().Where(o => o.name == "Stage(Clone)" && o.activeSelf).Select(o => o.GetComponent<StageBase>()).ToList();

    /// <summary>The log server's records.</summary>
    public static List<JObject> Logs(string dir) => File.ReadAllLines(Path.Combine(dir, "log_server.txt")).Select(JObject.Parse).ToList();

    /// <summary>A stage colour: '.' white, ' ' clear, 'a' to 'l' twelve distinct colours.</summary>
    public static Color C(char c)
    {
        int i = c - 'a';
        return c == '.' ? Color.white : c == ' ' ? Color.clear : new Color(i * 20 / 255f, (255 - i * 20) / 255f, i * 50 % 256 / 255f);
    }

    public static byte[] Png(int w, int h, Func<int, int, Color> pixel)
    {
        var t = new Texture2D(w, h);
        t.SetPixels(Enumerable.Range(0, w * h).Select(i => pixel(i % w, i / w)).ToArray());
        return t.EncodeToPNG();
    }

    /// <summary>An image from rows of colour letters; rows[0] is the bottom row, row 0 of the cells.</summary>
    public static byte[] Png(params string[] rows) => Png(rows[0].Length, rows.Length, (x, y) => C(rows[y][x]));

    /// <summary>Writes a test stage image and makes it the Game scene's stage, as master stage 1.</summary>
    public static void Stage(string name, params string[] rows)
    {
        File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", name + ".bytes"), Png(rows));
        GameManager.spriteName = name;
        GameManager.stageID = 1;
    }

    /// <summary>Writes a saved progress image for a stage.</summary>
    public static void Saved(string name, params string[] rows)
    {
        Directory.CreateDirectory(Application.temporaryCachePath);
        File.WriteAllBytes(Path.Combine(Application.temporaryCachePath, "make_" + name + ".png"), Png(rows));
    }

    /// <summary>The pixels of a stage's saved progress image.</summary>
    public static Color[] SavedPixels(string dir, string name)
    {
        var t = new Texture2D(1, 1);
        t.LoadImage(File.ReadAllBytes(Path.Combine(dir, "cache", "make_" + name + ".png")));
        return t.GetPixels();
    }

    /// <summary>The screen point "X Y" of a cell of a w x h stage at the starting zoom.</summary>
    public static string Cell(int w, int h, int row, int col)
    {
        float cell = 600f / 1.4f / w;
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", 320 + (col + 0.5f - w / 2f) * cell, 568 + (row + 0.5f - h / 2f) * cell);
    }
}
