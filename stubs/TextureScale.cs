// Stand-in for the TextureScale helper script and the Vibration plugin the game uses in Unity: a
// plain replacement that lets the game's scripts run.
using System;
using UnityEngine;

public static class TextureScale
{
    // Nearest-neighbour resize in place.
    public static void Point(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] old = tex.GetPixels();
        int oldWidth = tex.width, oldHeight = tex.height;
        var scaled = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            for (int x = 0; x < newWidth; x++)
            {
                scaled[y * newWidth + x] = old[y * oldHeight / newHeight * oldWidth + x * oldWidth / newWidth];
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(scaled);
    }
}

public static class Vibration
{
    public static void Vibrate(long milliseconds)
    {
        Console.Out.WriteLine("Vibrate: " + milliseconds + " ms");
    }
}
