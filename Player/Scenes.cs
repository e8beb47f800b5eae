// The scene files' part: each builder makes a scene's objects and sets their serialized fields (by
// reflection where they are private), as Unity does when it loads the scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using JALNEDOR.Ad;
using Kakera;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Player
{
    /// <summary>
    /// With orthographic size 1 a camera sees 2 world units of height, so scaling a root by 2/1136
    /// makes 1136 local units fill the 1136-pixel screen, one unit per pixel.
    /// </summary>
    private const float RootScale = 2f / 1136f;

    /// <summary>The object under a finger that gets NGUI's press and drag, and the press method's name.</summary>
    private static Func<Vector2, GameObject> pressTarget;
    /// <summary>
    /// The press method's name is "Press" in Game and "OnPress" in StageCreate; StageSelect sets
    /// pressTarget to null, so no press messages are sent there.
    /// </summary>
    private static string pressMethod;
    /// <summary>
    /// Holds the object chosen at Began until Ended; lastTouch is the previous finger point, used
    /// to compute drag deltas.
    /// </summary>
    private static GameObject pressed;
    private static Vector2 lastTouch;

    private static void RegisterScenes()
    {
        // LoadSceneAsync finds each scene's builder by these names, so a scene name in Run or a
        // scene action must match one of them.
        SceneManager.Register("Main", BuildMain);
        SceneManager.Register("StageSelect", BuildStageSelect);
        SceneManager.Register("Game", BuildGame);
        SceneManager.Register("StageCreate", BuildStageCreate);
    }

    /// <summary>NGUI's camera: OnPress to the object under the finger, OnDrag while it is held.</summary>
    private static void Deliver(TouchPhase phase, Vector2 p)
    {
        if (phase == TouchPhase.Began)
        {
            // The target is chosen once, at Began, and keeps getting Moved and Ended messages even
            // after the finger leaves it.
            pressed = pressTarget == null ? null : pressTarget(p);
            pressed?.SendMessage(pressMethod, true, SendMessageOptions.DontRequireReceiver);
        }
        else if (phase == TouchPhase.Moved)
        {
            // The delta is measured from the previous point of any phase. Moving from (300,200) to
            // (300,208) sends (0,8) to OnDrag.
            pressed?.SendMessage("OnDrag", p - lastTouch, SendMessageOptions.DontRequireReceiver);
        }
        else if (phase == TouchPhase.Ended)
        {
            pressed?.SendMessage(pressMethod, false, SendMessageOptions.DontRequireReceiver);
            pressed = null;
        }
        // Stationary frames also update lastTouch, so the delta after a hold starts from the held
        // point.
        lastTouch = p;
    }

    private static void BuildMain()
    {
        GameObject main = Make("MainManager", null);
        MainManager manager = main.AddComponent<MainManager>();
        AudioSource audio = main.AddComponent<AudioSource>();
        Set(manager, "audioSource", audio);
        // PlaySound indexes this array by SoundType, so these clips must stay in Button, Draw,
        // Clear order.
        Set(manager, "soundClips", new[] { new AudioClip { name = "button" }, new AudioClip { name = "draw" }, new AudioClip { name = "clear" } });
        // Private fields go through Set, and public ones are assigned directly.
        Set(manager, "loadWindow", MakeWindow(main, "LoadWindow", "Loading"));
        manager.evaluation = MakeWindow(main, "EvaluationWindow", "Please rate this game!");
        GameObject banner = Make("AdBanner", main);
        // Each ad object gets its own launcher. Set looks the field up by the exact name declared
        // on that component's type, and the spot numbers run from 1 to 7.
        Set(banner.AddComponent<AdBanner>(), "adLauncher", Launcher(banner, 1));
        GameObject video = Make("AdVideo", main);
        Set(video.AddComponent<AdVideo>(), "adLancher", Launcher(video, 2));
        manager.firstStageInterstirial = Interstitial(main, "FirstStageAd", 3);
        manager.stageContinueInterstirial = Interstitial(main, "StageContinueAd", 4);
        manager.stageOutInterstirial = Interstitial(main, "StageOutAd", 5);
        manager.stageClearInterstirial = Interstitial(main, "StageClearAd", 6);
        manager.stageReplayInterstirial = Interstitial(main, "StageReplayAd", 7);
    }

    private static AdLauncher Launcher(GameObject ad, int spot)
    {
        AdLauncher launcher = ad.AddComponent<AdLauncher>();
        launcher._spot = spot;
        return launcher;
    }

    private static AdInterstitial Interstitial(GameObject parent, string name, int spot)
    {
        GameObject o = Make(name, parent);
        AdInterstitial ad = o.AddComponent<AdInterstitial>();
        Set(ad, "adLauncher", Launcher(o, spot));
        return ad;
    }

    private static void BuildStageSelect()
    {
        GameObject root = Root("UI Root", "UICamera");
        GameObject managerObj = Make("StageSelectManager", root);
        StageSelectManager manager = managerObj.AddComponent<StageSelectManager>();
        GameObject list = Make("StageList", root);
        Set(manager, "springPanel", list.AddComponent<SpringPanel>());

        // One Stage card is built under StageList and handed to the manager as stagebase, with its
        // Timer object starting inactive.
        GameObject card = Make("Stage", list);
        StageBase stage = card.AddComponent<StageBase>();
        stage.stageselectManager = manager;
        stage.monochroRemderer = Make("Monochrome", card);
        stage.monochroRemderer.AddComponent<Renderer>();
        stage.makeRenderer = Make("Make", card);
        stage.makeRenderer.AddComponent<Renderer>();
        stage.lockSprite = Sprite(card, "Lock", "frame_0", 200, 200);
        GameObject timer = Make("Timer", card);
        Set(stage, "timerObj", timer);
        Set(stage, "timerLabel", Label(timer, "TimerLabel", ""));
        timer.SetActive(false);
        Set(manager, "stagebase", stage);
        Set(manager, "monochromeMaterial", new Material { name = "Monochrome" });

        // Each extra button in a window sends a method of the same name to the manager's object.
        Set(manager, "rewardWindow", MakeWindow(root, "RewardWindow", "", ("ShowReward", managerObj, "ShowReward")));
        Set(manager, "timerWindow", MakeWindow(root, "TimerWindow", "", ("StartTimer", managerObj, "StartTimer")));
        Set(manager, "timerErrorWindow", MakeWindow(root, "TimerErrorWindow", ""));
        Set(manager, "stageErrorWindow", MakeWindow(root, "StageErrorWindow", ""));
        Window firstLogin = MakeWindow(root, "FirstLoginWindow", "Paint each cell with the colour of its number.");
        Set(manager, "firstLoginWindow", firstLogin);
        Set(manager, "firstLoginIcon", Sprite(firstLogin.window, "FirstLoginIcon", "icon", 100, 100));
        // StageSelect sends no press messages, so a press left over from an earlier scene's
        // builder is cleared.
        pressTarget = null;
    }

    private static void BuildGame()
    {
        GameObject root = Root("UI Root", "UICamera");
        GameObject gameRoot = Root("GameRoot", "GameCamera");
        // Root makes the camera a direct child named as given, so this Find locates it.
        Camera gameCamera = Find(gameRoot, "GameCamera").GetComponent<Camera>();
        GameObject managerObj = Make("GameManager", root);
        GameManager manager = managerObj.AddComponent<GameManager>();

        // Cells are 10 units apart; at 0.6 a 100-cell row spans the 600-unit display.
        GameObject stage = Make("Stage", gameRoot);
        stage.transform.localScale = Vector3.one * 0.6f;
        GameObject block = Make("Block", stage);
        // Only one Block template, one palette entry and one of each window are built; the manager
        // receives them through Set below.
        Pixel pixel = block.AddComponent<Pixel>();
        pixel.gamemanager = manager;
        pixel.sprite = block.AddComponent<UISprite>();
        pixel.sprite.width = 10;
        pixel.sprite.height = 10;
        GameObject monochrome = Make("Monochrome", stage);
        monochrome.AddComponent<Renderer>();
        GameObject front = Make("Front", stage);
        front.AddComponent<Renderer>();
        // Ten times this is the display at the widest zoom (1.4 x 600), so a new stage starts centred.
        front.transform.localScale = new Vector3(84, 84, 1);

        // The palette: two rows of five a page, below the play area.
        GameObject area = Make("PaletteArea", root);
        // The palette area sits 400 pixels below the screen middle, inside the band that
        // pressTarget hands to the palette view.
        area.transform.localPosition = new Vector3(0, -400, 0);
        GameObject view = Make("PaletteView", area);
        view.AddComponent<UIScrollViewCustom>();
        view.AddComponent<SpringPanel>();
        GameObject palletObj = Make("Pallet", view);
        palletObj.transform.localPosition = new Vector3(-180, 45, 0);
        ColorPallet pallet = palletObj.AddComponent<ColorPallet>();
        pallet.gamemanager = manager;
        pallet.colorSprite = palletObj.AddComponent<UISprite>();
        pallet.colorSprite.spriteName = "pallet_1";
        pallet.num = Sprite(palletObj, "Num", "num_0", 40, 40);

        Window result = MakeWindow(root, "ResultWindow", "Clear!", ("End", managerObj, "End"));
        GameObject resultSprite = Make("ResultImage", result.window);
        resultSprite.AddComponent<Renderer>();
        Window setting = MakeWindow(root, "SettingWindow", "Settings", ("ReturnSelect", managerObj, "ReturnSelect"));
        // Back sends ReturnSelect to the manager, and Setting sends Open to the settings window's
        // own object.
        Button(root, "Back", managerObj, "ReturnSelect");
        Button(root, "Setting", setting.gameObject, "Open");

        // Each field name must match a field declared on GameManager or one of its base types, or
        // Set throws and building the scene stops there.
        Set(manager, "pixelBase", block);
        Set(manager, "colorPaletBase", palletObj);
        Set(manager, "monochromeSprite", monochrome);
        Set(manager, "gamecamera", gameCamera);
        Set(manager, "uicamera", Find(root, "UICamera").GetComponent<Camera>());
        Set(manager, "frontSprite", front);
        Set(manager, "monochromeMaterial", new Material { name = "Monochrome" });
        Set(manager, "fpsLabel", Label(root, "FPS", ""));
        Set(manager, "pixelNumLabel", Label(root, "Left", ""));
        Set(manager, "timerLabel", Label(root, "Timer", ""));
        Set(manager, "resultWindow", result);
        Set(manager, "settingWindow", setting);
        Set(manager, "resultSprite", resultSprite);
        // Below GameManager's play band (222 from the middle) a finger moves the palette, as
        // NGUI's UIDragScrollView hands the press to its scroll view.
        pressTarget = p => p.y < Screen.height / 2f - 222 ? view : null;
        pressMethod = "Press";
    }

    private static void BuildStageCreate()
    {
        GameObject root = Root("UI Root", "UICamera");
        GameObject gameRoot = Root("GameRoot", "GameCamera");
        Camera gameCamera = Find(gameRoot, "GameCamera").GetComponent<Camera>();
        GameObject photo = Make("Photo", gameRoot);
        photo.AddComponent<Renderer>();
        // StageCreateManager lives on the Photo object, so buttons that target photo reach its
        // methods.
        StageCreateManager manager = photo.AddComponent<StageCreateManager>();

        GameObject frameObj = Make("Frame", root);
        // The frame sits 200 right of and 100 above the UI root's centre and is 400 by 400.
        frameObj.transform.localPosition = new Vector3(200, 100, 0);
        SelectFrame frame = frameObj.AddComponent<SelectFrame>();
        frame.stageCreateManager = manager;
        frame.sprite = frameObj.AddComponent<UISprite>();
        frame.sprite.spriteName = "frame";
        frame.sprite.width = 400;
        frame.sprite.height = 400;

        Window preview = MakeWindow(root, "PreviewWindow", "", ("ColorCompression1", photo, "ColorCompression1"), ("ColorCompression2", photo, "ColorCompression2"));
        GameObject capture = Make("Capture", preview.window);
        capture.AddComponent<Renderer>();
        Button(root, "CaptchaScreen", photo, "CaptchaScreen");

        Set(manager, "gamecamera", gameCamera);
        Set(manager, "uicamera", Find(root, "UICamera").GetComponent<Camera>());
        Set(manager, "frontSprite", photo);
        Set(manager, "selectFrame", frame);
        Set(manager, "window", preview);
        Set(manager, "captureSprite", capture);
        // Run sets the picker's PhotoPath statically, and this component is the one the manager
        // reads from.
        Set(manager, "unimagepiker", Make("Unimgpicker", root).AddComponent<Unimgpicker>());
        // The frame's sprite is placed by its bottom-right corner, as CaptchaScreen reads it.
        pressTarget = p =>
        {
            // As an example, a touch at (420,668) gives a local point of (100,100). With the
            // corner at (200,100), x lies between -200 and 200 and y between 100 and 500, so the
            // frame gets the press; any point outside goes to the photo.
            Vector3 local = p - new Vector2(Screen.width / 2f, Screen.height / 2f);
            Vector3 corner = frameObj.transform.localPosition;
            bool inFrame = local.x >= corner.x - frame.sprite.width && local.x <= corner.x && local.y >= corner.y && local.y <= corner.y + frame.sprite.height;
            return inFrame ? frameObj : photo;
        };
        pressMethod = "OnPress";
    }

    /// <summary>A root with its camera: one local unit is one screen pixel at orthographic size 1.</summary>
    private static GameObject Root(string name, string cameraName)
    {
        GameObject root = Make(name, null);
        root.transform.localScale = Vector3.one * RootScale;
        // A camera of orthographic size 1 under a root scaled by RootScale makes one local unit
        // one screen pixel.
        Make(cameraName, root).AddComponent<Camera>().orthographicSize = 1;
        return root;
    }

    private static GameObject Make(string name, GameObject parent)
    {
        GameObject o = new GameObject(name);
        if (parent != null)
        {
            // A null parent leaves the object at the top level, where Root and Middle treat it as
            // a root.
            o.transform.parent = parent.transform;
        }
        return o;
    }

    private static GameObject Find(GameObject parent, string name)
    {
        // Only direct children are searched, and the first one with a matching name wins. Null
        // comes back when none matches, so the callers' GetComponent would then throw.
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).name == name)
            {
                return parent.transform.GetChild(i).gameObject;
            }
        }
        return null;
    }

    private static UISprite Sprite(GameObject parent, string name, string spriteName, int width, int height)
    {
        UISprite sprite = Make(name, parent).AddComponent<UISprite>();
        sprite.spriteName = spriteName;
        sprite.width = width;
        sprite.height = height;
        return sprite;
    }

    private static UILabel Label(GameObject parent, string name, string text)
    {
        UILabel label = Make(name, parent).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    /// <summary>A button: NGUI's click sends the method (no argument) to the target.</summary>
    private static void Button(GameObject parent, string name, GameObject target, string method)
    {
        TouchMessage button = Make(name, parent).AddComponent<TouchMessage>();
        // The method is sent with a null argument, so the target's method must take no parameter.
        button.sendObjects = new List<TouchMessage.SendObject> { new TouchMessage.SendObject(target, method, null) };
    }

    /// <summary>A closed window: its panel holds the label, the buttons and a Close button named NAMEClose.</summary>
    private static Window MakeWindow(GameObject parent, string name, string text, params (string name, GameObject target, string method)[] buttons)
    {
        // The window's content is a child panel. Deactivating that panel makes the window start
        // closed, and its Close button sends Close to the window's object.
        GameObject o = Make(name, parent);
        Window window = o.AddComponent<Window>();
        window.window = Make(name + "Panel", o);
        window.label = Label(window.window, name + "Label", text);
        foreach (var b in buttons)
        {
            Button(window.window, b.name, b.target, b.method);
        }
        Button(window.window, name + "Close", o, "Close");
        window.window.SetActive(false);
        return window;
    }

    /// <summary>Sets a serialized field, private ones too, as the scene file does.</summary>
    private static void Set(object target, string field, object value)
    {
        // Base types are walked one by one with DeclaredOnly, because GetField on a derived type
        // does not return a base class's private fields.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        // A field that is not found throws, so a misspelt field name shows up while the scene is
        // built.
        throw new ArgumentException("no field " + field + " on " + target.GetType().Name);
    }
}
