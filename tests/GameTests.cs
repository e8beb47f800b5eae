/*
 * Tests the painting game through the Play helpers. Each test first makes a fresh data folder with
 * NewDir, because Seed, Saved and the database calls all write to the current folder. It then
 * writes a stage image with Stage, which sets the static stage fields that the Game scene reads.
 * Run then plays a script of input lines. Action steps inside the script capture state partway
 * through, while the final asserts read objects, textures, database rows, log records and saved
 * PNGs after the scene stops.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class GameTests
{
    /// <summary>
    /// Palette numbers start at 1 for the first colour, 'a'. The tests use 0 as the eraser.
    /// </summary>
    private static int Selected => Get<GameManager>("GameManager").GetSelectColor();

    /// <summary>
    /// Reads the painted layer. Cell (x, y) counts y from the bottom row, matching Png's rows[0].
    /// </summary>
    private static Color Made(int x, int y) => Tex("Front").GetPixel(x, y);

    [Fact]
    public void StartStage_BuildsGridAndPalette_RestoresProgressAndTime_CountsThePlay()
    {
        string dir = NewDir();
        // Row 0 is "abb" and row 1 is "aab", so with 'a' as palette 1 and 'b' as palette 2 the
        // blocks read 1 2 2 / 1 1 2.
        Stage("t_start", "abb", "aab");
        Seed("1:2");
        // These updates need the row that Seed just inserted, so the order matters.
        ORMAccess.instance.UpdateUserStagePlayCount(1);
        ORMAccess.instance.UpdateUserStageTime(1, 75);
        // Pre-paints cell (0,0) with 'a'. That leaves 6 - 1 = 5 cells, and 3 - 1 = 2 for palette
        // 1; 75 seconds shows as 01:15.
        Saved("t_start", "a  ", "   ");
        Run("Game", dir);

        Assert.Equal("pixel_1 pixel_2 pixel_2 pixel_1 pixel_1 pixel_2", string.Join(" ",
            new[] { "0_0", "0_1", "0_2", "1_0", "1_1", "1_2" }.Select(n => Get<UISprite>("Block" + n).spriteName)));
        Assert.Equal(C('a'), Get<ColorPallet>("Pallet_1").colorSprite.color);
        Assert.Equal("num_2", Get<ColorPallet>("Pallet_2").num.spriteName);
        Assert.Equal(2, Get<ColorPallet>("Pallet_1").remaining);
        Assert.Equal(C('a'), Made(0, 0));
        Assert.Equal("残り: 5", Text("Left"));
        Assert.Equal("01:15", Text("Timer"));
        Assert.Equal(2, Row(1).playcount);
        var log = Logs(dir).Single();
        Assert.Equal("1 2 75", $"{log["action_state01"]} {log["action_state02"]} {log["action_state03"]}");
    }

    [Fact]
    public void PalletClick_SelectsItsColourAndMarksItsCells()
    {
        string dir = NewDir();
        Stage("t_choose", "ab");
        // Selecting palette 2 shrinks its button to 0.8 and greys only the 'b' cells.
        Run("Game", dir, "click Pallet_2");

        Assert.Equal(2, Selected);
        Assert.Equal(0.8f, Obj("Pallet_2").transform.localScale.x, 3);
        Assert.Equal(1f, Obj("Pallet_1").transform.localScale.x, 3);
        Assert.Equal(Color.gray, Get<UISprite>("Block0_1").color);
        Assert.Equal(Color.white, Get<UISprite>("Block0_0").color);
    }

    [Fact]
    public void Painting_ByTapAndLongPressDrag_ColourZeroErases()
    {
        string dir = NewDir();
        Stage("t_paint", "aaaa", "bbbb");
        bool wrong = false;
        // A tap paints (0,0). A 0.4 s hold then drag fills row 0 from column 1 to 3. Tapping 'b'
        // cell (1,0) with 'a' selected leaves a half-alpha mark, and colour 0 then clears it.
        // Cell(4,2,0,1) is 320 + (1.5 - 2) * 107.14 = 266.4 across and 568 - 0.5 * 107.14 = 514.4
        // up.
        Run("Game", dir, "tap Block0_0",
            $"hold {Cell(4, 2, 0, 1)} 0.4", $"drag {Cell(4, 2, 0, 1)} {Cell(4, 2, 0, 3)}",
            "tap Block1_0", (Action)(() => wrong = Made(0, 1).a == 0.5f),
            "call GameManager SetSelectColor 0", "tap Block1_0");

        Assert.All(Enumerable.Range(0, 4), x => Assert.Equal(C('a'), Made(x, 0)));
        Assert.True(wrong);
        Assert.Equal(Color.clear, Made(0, 1));
        Assert.Equal("残り: 4", Text("Left"));
    }

    [Fact]
    public void PanAndPinch_MoveAndZoomWithinLimits_NumbersFadeWithZoom()
    {
        string dir = NewDir();
        // Uses the built-in stage_1 image without writing a file, which has 400 cells.
        GameManager.spriteName = "stage_1";
        GameManager.stageID = 1;
        float size = 0, fade = 0, min = 0, faded = 0;
        Vector3 panned = default;
        Func<float> alpha = () => Get<Renderer>("Monochrome").sharedMaterial.color.a;
        // The second pinch reaches the 0.1 floor, where the number layer's alpha drops to 0. The
        // last pinch brings the size back to 0.28 at full alpha.
        Run("Game", dir,
            "pinch 100 340", (Action)(() => (size, fade) = (GameCamera.orthographicSize, alpha())),
            "pinch 100 600", (Action)(() => (min, faded) = (GameCamera.orthographicSize, alpha())),
            "drag 320 600 280 560", (Action)(() => panned = GameCamera.transform.localPosition),
            "pinch 600 100");

        Assert.Equal(0.112f, size, 3);
        Assert.Equal(0.6f, fade, 2);
        Assert.Equal(0.1f, min, 5);
        Assert.Equal(0f, faded);
        Assert.Equal(new Vector3(4, 4, 0), panned);
        Assert.Equal("残り: 400", Text("Left"));
        Assert.Equal(0.28f, GameCamera.orthographicSize, 5);
        Assert.Equal(1f, alpha());
    }

    [Fact]
    public void Finishing_SavesTheClearShowsTheResult_AndTheStageReopensOnIt()
    {
        string dir = NewDir();
        Stage("t_finish", "ab");
        // Painting the last cell triggers the clear after the waits. Progress becomes 3 and the
        // stored time falls between 1 and 1.5 s.
        string printed = Run("Game", dir, "tap Block0_0", "click Pallet_2", "wait 1", "tap Block0_1", "wait 1.5");

        Assert.Contains("Sound: clear", printed);
        Assert.Contains("Ad shown: spot 6", printed);
        Assert.Equal(3, Row(1).progress);
        Assert.InRange(float.Parse(Row(1).time), 1f, 1.5f);
        var log = Logs(dir).Single(l => l["url"].ToString().EndsWith("InsertLogStage"));
        Assert.Equal("1 1 1", $"{log["stage_no"]} {log["time"]} {log["play_count"]}");
        Assert.True(IsOpen("ResultWindow"));
        Assert.True(IsOpen("EvaluationWindow"));
        Assert.Same(Tex("Front"), Tex("ResultImage"));
        Assert.Equal(new[] { C('a'), C('b') }, SavedPixels(dir, "t_finish"));

        bool reopened = false;
        // A second run on the same folder opens straight onto the result window, because the stage
        // is already cleared.
        Run("Game", dir, (Action)(() => reopened = IsOpen("ResultWindow")), "click End");
        Assert.True(reopened);
        Assert.Equal("StageSelect", Scene);
    }

    [Fact]
    public void Leaving_SavesProgressAndTime_PauseSaves_ResumeShowsAnAd()
    {
        string dir = NewDir();
        Stage("t_leave", "aa");
        string file = Path.Combine(dir, "cache", "make_t_leave.png");
        float paused = 0;
        bool saved = false, replayAd = false;
        // Pausing writes the progress PNG and stores about 2 s. Resuming brings up ad spot 7.
        // Escape leaves for StageSelect with ad spot 5.
        string printed = Run("Game", dir, "tap Block0_0", "wait 2",
            "pause", (Action)(() => (saved, paused) = (File.Exists(file), float.Parse(Row(1).time))),
            "resume", "wait 1.5", (Action)(() => replayAd = Printed.Contains("Ad shown: spot 7")),
            "wait 1", "key Escape", "wait 1.5");

        Assert.True(saved);
        Assert.InRange(paused, 2f, 2.5f);
        Assert.True(replayAd);
        Assert.Contains("Ad shown: spot 5", printed);
        Assert.Equal("StageSelect", Scene);
        Assert.InRange(float.Parse(Row(1).time), 4.5f, 5f);
        Assert.Equal(new[] { C('a'), Color.clear }, SavedPixels(dir, "t_leave"));
    }

    [Fact]
    public void Labels_ShowCellsLeft_TimerAsMinutesAndSeconds_StoppedAtTheEnd_AndFps()
    {
        string dir = NewDir();
        Stage("t_labels", "aaa");
        Seed("1:2");
        ORMAccess.instance.UpdateUserStageTime(1, 125);
        string start = null, later = null, left = null, done = null;
        // The timer continues from the stored 125 s. Once the last of the three cells is painted
        // it stops, so the reading after "wait 2" still equals done.
        Run("Game", dir, (Action)(() => start = Text("Timer")),
            "wait 1", (Action)(() => later = Text("Timer")),
            "tap Block0_0", (Action)(() => left = Text("Left")),
            "tap Block0_1", "tap Block0_2", (Action)(() => done = Text("Timer")), "wait 2");

        Assert.Equal("02:05", start);
        Assert.Equal("02:06", later);
        Assert.Equal("残り: 2", left);
        Assert.Equal("残り: 0", Text("Left"));
        Assert.Equal(done, Text("Timer"));
        Assert.Equal(60f, float.Parse(Text("FPS").Replace("FPS: ", "")), 2);
    }

    [Fact]
    public void PaletteSwipe_FlipsPagesPastFiftyUnits()
    {
        string dir = NewDir();
        // The '.' cell is white, so 11 colours remain, needing two pages of ten.
        Stage("t_swipe", "abcdef", "ghijk.");
        float second = 0, kept = 0;
        // A 100-unit drag flips a page (450 wide). A 30-unit drag is under the 50-unit threshold
        // and keeps the page.
        Run("Game", dir,
            "drag 400 300 300 300", (Action)(() => second = Obj("PaletteView").transform.localPosition.x),
            "drag 300 300 330 300", (Action)(() => kept = Obj("PaletteView").transform.localPosition.x),
            "drag 300 300 400 300");

        Assert.Equal(-450, second);
        Assert.Equal(-450, kept);
        Assert.Equal(0, Obj("PaletteView").transform.localPosition.x);
        Assert.Equal("残り: 11", Text("Left"));
    }

    [Fact]
    public void PaintRule_WrongColourMarkedAtHalfAlpha_RightColourCountsDownAndStays()
    {
        string dir = NewDir();
        Stage("t_rule", "aab");
        Color wrong = default;
        int left = 0;
        // Erasing, and painting 'b' over a correct 'a' cell, both leave that cell unchanged. Once
        // 'b' has none left, its button switches to pallet_3 with a grey count.
        Run("Game", dir, "tap Block0_2", (Action)(() => (wrong, left) = (Made(2, 0), Get<ColorPallet>("Pallet_2").remaining)),
            "tap Block0_0", "call GameManager SetSelectColor 0", "tap Block0_0", "click Pallet_2", "tap Block0_0", "tap Block0_2");

        Assert.Equal(new Color(C('a').r, C('a').g, C('a').b, 0.5f), wrong);
        Assert.Equal(1, left);
        Assert.Equal(C('a'), Made(0, 0));
        Assert.Equal(C('b'), Made(2, 0));
        Assert.Equal("残り: 1", Text("Left"));
        ColorPallet a = Get<ColorPallet>("Pallet_1"), b = Get<ColorPallet>("Pallet_2");
        Assert.Equal((1, 0), (a.remaining, b.remaining));
        Assert.Equal(("pallet_1", "pallet_3"), (a.colorSprite.spriteName, b.colorSprite.spriteName));
        Assert.Equal(new Color(0.7f, 0.7f, 0.7f), b.num.color);
    }

    [Fact]
    public void WhiteCells_AreLeftOutOfGridPaletteAndCounts()
    {
        string dir = NewDir();
        Stage("t_white", "a.b", "..a");
        // The tapped point is the white cell (1,0), which is inactive and stays clear.
        Run("Game", dir, $"tap {Cell(3, 2, 0, 1)}");

        // Only the non-white cells get active blocks: 'a' and 'b' on row 0 and 'a' on row 1.
        Assert.Equal("101001", string.Concat(new[] { "0_0", "0_1", "0_2", "1_0", "1_1", "1_2" }.Select(n => Obj("Block" + n).activeSelf ? 1 : 0)));
        Assert.Equal(C('b'), Get<ColorPallet>("Pallet_2").colorSprite.color);
        Assert.False(Get<ColorPallet>("Pallet_3").num.gameObject.activeSelf);
        Assert.Equal(2, Get<ColorPallet>("Pallet_1").remaining);
        Assert.Equal("残り: 3", Text("Left"));
        Assert.Equal(Color.clear, Made(1, 0));
    }

    [Fact]
    public void Palette_IsLaidOutInPagesOfTen_DummiesFillTheLastPage()
    {
        string dir = NewDir();
        Stage("t_pages", "abcdef", "ghijkl");
        Run("Game", dir);

        for (int k = 1; k <= 20; k++)
        {
            ColorPallet p = Get<ColorPallet>("Pallet_" + k);
            // Five per row, two rows per page, pages 450 apart. For k = 12: page 1, column 1, row
            // 0, giving (-180 + 450 + 90, 45) = (360, 45).
            Vector3 at = new Vector3(-180 + 450 * ((k - 1) / 10) + 90 * ((k - 1) % 5), 45 - 90 * ((k - 1) / 5 % 2), 0);
            Assert.Equal(at, p.transform.localPosition);
            // 12 colours fill 20 slots, so slots 13 to 20 are white dummies with their counts
            // hidden.
            Assert.Equal(k <= 12, p.num.gameObject.activeSelf);
            Assert.Equal(k <= 12 ? C((char)('a' + k - 1)) : Color.white, p.colorSprite.color);
            Assert.Equal(k <= 12 ? "pallet_1" : "pallet_3", p.colorSprite.spriteName);
        }
        Assert.Throws<InvalidOperationException>(() => Obj("Pallet_21"));
    }

    [Fact]
    public void GameCamera_IsClampedToHalfTheExcessOfTheScaledImage()
    {
        string dir = NewDir();
        GameManager.spriteName = "stage_1";
        GameManager.stageID = 1;
        const string left = "drag 600 600 100 600", down = "drag 320 400 320 780";
        Vector3 wide = default, zoomed = default;
        // Repeated drags push the camera into the corner at the 0.28 zoom. At size 0.1 the same
        // limit is (8400 - 600) / 2 * 0.1 = 390.
        Run("Game", dir, left, left, left, down, down, down, down, (Action)(() => wide = GameCamera.transform.localPosition),
            "pinch 100 600", left, left, (Action)(() => zoomed = GameCamera.transform.localPosition), "pinch 600 100");

        // The limit is (840 / size - 600) / 2 * size either side, 840 being ten times the front's scale.
        Assert.Equal(new Vector3(420 - 300 * 0.28f, -(420 - 300 * 0.28f), 0), wide);
        Assert.Equal(390, zoomed.x, 3);
        // Zooming back out clamps the camera to the wider-zoom corner again.
        Assert.Equal(wide, GameCamera.transform.localPosition);
    }

    [Fact]
    public void SavedProgressOfAnotherSize_IsScaledToTheStage()
    {
        string dir = NewDir();
        Stage("t_scaled", "aaaa", "aaaa", "aaaa", "aaaa");
        // The 2x2 save is scaled up to 4x4, so its painted cell covers cells 0 to 1 on both axes.
        // That leaves 16 - 4 = 12 cells.
        Saved("t_scaled", "a ", "  ");
        Run("Game", dir);
        Assert.Equal(4, Tex("Front").width);
        Assert.Equal(C('a'), Made(1, 1));
        Assert.Equal(Color.clear, Made(2, 1));
        Assert.Equal("残り: 12", Text("Left"));

        Saved("stage_1", "a ", "  ");
        // On the stage card the same 2x2 save is scaled to 20x20, so the painted quarter ends at
        // pixel 9.
        Run("StageSelect", dir);
        Texture2D card = Tex(Cards()[0].makeRenderer);
        Assert.Equal((20, 20), (card.width, card.height));
        Assert.Equal(C('a'), card.GetPixel(9, 9));
        Assert.Equal(Color.clear, card.GetPixel(10, 9));
    }
}
