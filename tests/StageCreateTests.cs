/*
 * Exercises the photo-to-stage screen. A PNG written as photo.png into the run directory is
 * loaded, shown at its pixel size, zoomed, panned and framed, and the part inside the frame is
 * captured to 100x100 and then reduced in colour. Each test writes the photo, starts StageCreate
 * with a short wait, drives pinch, drag and click steps, and checks camera size and position,
 * transforms and texture pixels. The last test calls the band rounding method directly.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class StageCreateTests
{
    /// <summary>
    /// Writes a w by h PNG whose colour at each pixel comes from the pixel function.
    /// </summary>
    private static void Photo(string dir, int w, int h, Func<int, int, Color> pixel)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "photo.png"), Play.Png(w, h, pixel));
    }

    /// <summary>The picked photo arrives a frame after the scene starts.</summary>
    private const string Load = "wait 0.1";

    /// <summary>Top half: red left, green right; bottom half blue.</summary>
    private static Color Quarters(int x, int y) => y < 32 ? new Color(0, 0, 1) : x < 32 ? new Color(1, 0, 0) : new Color(0, 1, 0);

    [Theory]
    [InlineData(90, 60, 2f)]
    [InlineData(45, 90, 1.125f)]
    public void PickedPhoto_IsLoadedAndFitsTheDisplay(int w, int h, float size)
    {
        string dir = NewDir();
        // Red and green encode x and y, so GetPixel(5, 7) also checks that rows are not flipped.
        Photo(dir, w, h, (x, y) => new Color(x / 255f, y / 255f, 0));
        Run("StageCreate", dir, Load);

        Texture2D photo = Tex("Photo");
        Assert.Equal((w, h), (photo.width, photo.height));
        Assert.Equal(new Color(5 / 255f, 7 / 255f, 0), photo.GetPixel(5, 7));
        Assert.Equal(new Vector3(w, 1, h), Obj("Photo").transform.localScale);
        // The size is ten times the larger of w/450 and h/800. For 90x60 that gives max(0.2,
        // 0.075) times 10, which is 2. For 45x90 it gives max(0.1, 0.1125) times 10, which is
        // 1.125.
        Assert.Equal(size, GameCamera.orthographicSize, 4);
    }

    [Fact]
    public void PhotoScreen_PinchZooms_DragPans_FrameDragMovesTheFrameOnly()
    {
        string dir = NewDir();
        Photo(dir, 200, 100, (x, y) => Color.black);
        float zoomed = 0;
        Vector3 panned = default, framed = default;
        Run("StageCreate", dir, Load,
            "pinch 100 300", (Action)(() => zoomed = GameCamera.orthographicSize),
            "drag 600 1000 580 980", (Action)(() => panned = GameCamera.transform.localPosition),
            "drag 320 868 340 888", (Action)(() => framed = GameCamera.transform.localPosition), "pinch 300 100");

        // For a 200x100 photo the fitted size is 200/450 times 10, about 4.444. Pinching out by
        // 200 pixels lowers it by 2, and the reverse pinch ends back at this size.
        float max = 200 / 450f * 10;
        Assert.Equal(max - 2, zoomed, 3);
        // A drag of 20 screen pixels moves the camera 20 times the current size on each axis. The
        // frame drag moves the frame by (20, 20) to (220, 120) and leaves the camera where the pan
        // put it.
        Assert.Equal(20 * zoomed, panned.x, 2);
        Assert.Equal(20 * zoomed, panned.y, 2);
        Assert.Equal(panned, framed);
        Assert.Equal(new Vector3(220, 120, 0), Obj("Frame").transform.localPosition);
        Assert.Equal(max, GameCamera.orthographicSize, 3);
    }

    [Fact]
    public void Capture_CopiesWhatIsInTheFrameTo100x100()
    {
        string dir = NewDir();
        Photo(dir, 64, 64, Quarters);
        Texture2D first = null;
        // The second capture comes after the frame is dragged 200 screen pixels down, so blue from
        // the bottom half fills its lower rows and red its upper left.
        Run("StageCreate", dir, Load, "click CaptchaScreen", (Action)(() => first = Tex("Capture")),
            "click PreviewWindowClose", "drag 320 868 320 668", "click CaptchaScreen");

        Assert.Equal((100, 100), (first.width, first.height));
        Assert.Equal(new Color(1, 0, 0), first.GetPixel(10, 10));
        Assert.Equal(new Color(0, 1, 0), first.GetPixel(90, 90));
        Assert.True(IsOpen("PreviewWindow"));
        Texture2D moved = Tex("Capture");
        Assert.Equal(new Color(0, 0, 1), moved.GetPixel(10, 10));
        Assert.Equal(new Color(1, 0, 0), moved.GetPixel(10, 90));
    }

    [Fact]
    public void ColourReduction_To27LevelsAndTo7ClusterMeans()
    {
        string dir = NewDir();
        // The gradient gives far more than 27 colours. ColorCompression1 rounds each channel to 0,
        // 1/3 or 1, which makes 27 combinations. ColorCompression2 replaces each pixel with the
        // mean of its cluster, using at most 7 clusters.
        Photo(dir, 64, 64, (x, y) => new Color(x * 4 / 255f, y * 4 / 255f, (x + y) * 2 / 255f));
        Color[] captured = null, levels = null;
        Run("StageCreate", dir, Load, "click CaptchaScreen", (Action)(() => captured = Tex("Capture").GetPixels()),
            "click ColorCompression1", (Action)(() => levels = Tex("Capture").GetPixels()), "click ColorCompression2");

        Assert.True(captured.Distinct().Count() > 27);
        float[] bands = { 0, 1 / 3f, 1 };
        Assert.All(levels, c => Assert.True(bands.Contains(c.r) && bands.Contains(c.g) && bands.Contains(c.b)));
        Assert.Equal(new Color(1 / 3f, 1, 1 / 3f), levels[50 * 100 + 50]);
        Color[] clustered = Tex("Capture").GetPixels();
        // Pixels are grouped by their final colour, and each group's colour must equal the average
        // red and green of the same indices in the original capture.
        var clusters = Enumerable.Range(0, clustered.Length).GroupBy(i => clustered[i]).ToList();
        Assert.InRange(clusters.Count, 1, 7);
        foreach (var cluster in clusters)
        {
            Assert.Equal(cluster.Key.r, cluster.Average(i => captured[i].r), 1e-3);
            Assert.Equal(cluster.Key.g, cluster.Average(i => captured[i].g), 1e-3);
        }
    }

    [Fact]
    public void PhotoCamera_IsClampedOnBothAxes_SoThePhotoStaysInView()
    {
        string dir = NewDir();
        Photo(dir, 200, 100, (x, y) => Color.black);
        // The second identical drag checks that the camera stays at its clamp instead of moving
        // further.
        Run("StageCreate", dir, Load, "pinch 100 200", "drag 600 100 40 1100", "drag 600 100 40 1100");

        float s = GameCamera.orthographicSize;
        Vector3 at = GameCamera.transform.localPosition;
        // Half the excess of the image (ten units a pixel) over the 450x800 display, or of the
        // display over the image, in camera units.
        Assert.Equal(5 * 200 - 225 * s, at.x, 2);
        Assert.Equal(5 * 100 - 400 * s, at.y, 2);
    }

    [Fact]
    public void Subtractive_MapsToTheLowerEdgeOfItsBand_TopBandToOne()
    {
        // Run without steps only loads the scene, so the manager on Photo can be called directly.
        Run("StageCreate", NewDir());
        StageCreateManager m = Get<StageCreateManager>("Photo");
        // With 3 bands, 0.34 lies in the second band and gives 1/3, while 0.67 is in the top band
        // and gives 1. With 4 bands, 0.74 gives 0.5 and 0.75 already gives 1.
        Assert.Equal(new[] { 0, 0, 1 / 3f, 1 / 3f, 1, 1 }, new[] { 0, 0.33f, 0.34f, 0.66f, 0.67f, 1 }.Select(v => m.Subtractive(v, 3)));
        Assert.Equal(new[] { 0, 0.25f, 0.5f, 1 }, new[] { 0.2f, 0.3f, 0.74f, 0.75f }.Select(v => m.Subtractive(v, 4)));
    }
}
