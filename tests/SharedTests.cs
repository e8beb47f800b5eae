/*
 * Covers behaviour shared across scenes: the generated id and where it is kept and logged, the
 * reward window wording in English and Japanese, banner and interstitial timing around the loading
 * window, retrying an interstitial after a refused or failed load, the settings buttons, and the
 * draw, button and vibration outputs. Each test calls Run with a fresh directory and a list of
 * steps. String steps are inputs or waits, and Action steps inspect or change state between them.
 * The assertions then read the returned printed text, the log rows, files and scene objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JALNEDOR.Ad;
using Xunit;
using static Play;

public class SharedTests
{
    [Fact]
    public void GenerateId_IsMadeOnceKeptAndLogged_LanguagePicksTheTexts()
    {
        // The old id file is removed so that the id read below must come from this run.
        File.Delete("GenerateId.txt");
        Stage("t_id", "a");
        string dir = NewDir();
        Run("Game", dir);
        string id = File.ReadAllText("GenerateId.txt");
        // The id must be 32 lowercase hex digits, and the same value must appear in the single log
        // row and on the user object.
        Assert.Matches(new Regex("^[0-9a-f]{32}$"), id);
        Assert.Equal(id, Logs(dir).Single()["generate_id"].ToString());
        Assert.Equal(id, MainManager.instance.user.GenerateId);

        string english = null;
        // Card 3's reward window is opened twice: first in English to capture its label, then
        // after switching to Japanese, so the later Text call reads the Japanese wording.
        Run("StageSelect", NewDir(), "click Stage(Clone)#3", (Action)(() => english = Text("RewardWindowLabel")),
            (Action)(() => MainManager.set_Language_Japanese = true), "click Stage(Clone)#3");
        Assert.StartsWith("You can unlock by watching movies.", english);
        Assert.StartsWith("動画視聴でロックを", Text("RewardWindowLabel"));
        // The file still holds the same id after another scene run, so the id is kept rather than
        // made again.
        Assert.Equal(id, File.ReadAllText("GenerateId.txt"));
    }

    [Fact]
    public void Ads_BannerAfterThreeSeconds_InterstitialBehindTheLoadingWindow()
    {
        string dir = NewDir();
        bool early = true, banner = false, loading = false;
        Action watch = () => loading |= IsOpen("LoadWindow");
        // Checks at 2.9 s and 3.1 s bracket the three-second banner delay. After card 1 is
        // clicked, 70 steps of 0.017 s, about 1.2 s in all, record whether the loading window was
        // ever open.
        string printed = Run("StageSelect", dir,
            new object[] { "wait 2.9", (Action)(() => early = Printed.Contains("spot 1")), "wait 0.2", (Action)(() => banner = Printed.Contains("Ad shown: spot 1")), "click Stage(Clone)#1" }
                .Concat(Enumerable.Repeat(new object[] { "wait 0.017", watch }, 70).SelectMany(s => s)).ToArray());

        Assert.False(early);
        Assert.True(banner);
        Assert.True(loading);
        Assert.False(IsOpen("LoadWindow"));
        Assert.Contains("Ad shown: spot 3", printed);
        // The row with category -1 stores the interstitial spot, 3, in action_state01.
        var log = Logs(dir).Single(l => l["category_type"].ToString() == "-1");
        Assert.Equal("3", log["action_state01"].ToString());
    }

    [Fact]
    public void Interstitial_AfterARefusedOrFailedLoad_TheNextOneIsShown()
    {
        Stage("t_adfail", "a");
        AdLauncher ad = null;
        bool loading = true;
        // Each pause and resume pair makes one StageReplayAd attempt. The first is refused, the
        // second gets no fill, and the third has both flags cleared. The loading window must
        // already be closed just before the third attempt.
        string printed = Run("Game", NewDir(),
            (Action)(() => (ad = Get<AdLauncher>("StageReplayAd")).refused = true), "pause", "resume", "wait 1.5",
            (Action)(() => (ad.refused, ad.noFill) = (false, true)), "pause", "resume", "wait 1.5",
            (Action)(() => (ad.noFill, loading) = (false, IsOpen("LoadWindow"))), "pause", "resume", "wait 1.5");

        Assert.False(loading);
        // Only the third attempt shows spot 7, so exactly one is printed.
        Assert.Equal(1, Count(printed, "Ad shown: spot 7"));
    }

    [Fact]
    public void TouchMessageButtons_OpenAndCloseSettings_BackReturnsToTheList()
    {
        string dir = NewDir();
        Stage("t_buttons", "aa");
        bool open = false;
        string blocked = null, painted = null;
        // The settings window is deactivated first so the Setting click has to activate it. A tap
        // while it is open must not paint, leaving 2 left; after it closes the same tap paints,
        // leaving 1.
        Run("Game", dir, (Action)(() => Obj("SettingWindow").SetActive(false)),
            "click Setting", (Action)(() => open = Obj("SettingWindow").activeSelf && IsOpen("SettingWindow")),
            "tap Block0_0", (Action)(() => blocked = Text("Left")),
            "click SettingWindowClose", "tap Block0_0", (Action)(() => painted = Text("Left")), "click Back");

        Assert.True(open);
        Assert.Equal("残り: 2", blocked);
        Assert.Equal("残り: 1", painted);
        Assert.Equal("StageSelect", Scene);
        // Leaving through Back writes the partly painted picture to the cache folder.
        Assert.True(File.Exists(Path.Combine(dir, "cache", "make_t_buttons.png")));
    }

    [Fact]
    public void Sounds_ForButtonsAndNewPaint_VibrationOnLongPressWhenSet()
    {
        string dir = NewDir();
        Stage("t_sound", "ab");
        // Holding for 0.4 s is the long press; it is done once with vibration on and once after
        // turning it off.
        string hold = $"hold {Cell(2, 1, 0, 0)} 0.4";
        string printed = Run("Game", dir, "tap Block0_0", "tap Block0_1", "tap Block0_1", hold,
            (Action)(() => MainManager.set_Vibration = false), hold);

        // Two different cells give two draw sounds and the repeated tap adds none, while only the
        // first hold vibrates.
        Assert.Equal(2, Count(printed, "Sound: draw"));
        Assert.Equal(1, Count(printed, "Vibrate: 50 ms"));

        printed = Run("StageSelect", NewDir(), "click Stage(Clone)#2");
        // Opening card 2 from the list plays the button sound once.
        Assert.Equal(1, Count(printed, "Sound: button"));
    }
}
