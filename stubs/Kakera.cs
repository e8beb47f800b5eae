// Stand-in for Kakera's Unimgpicker (the phone's photo picker plugin): not the plugin, a plain
// replacement that hands over the photo path the Player was given.
using UnityEngine;

namespace Kakera;

public class Unimgpicker : MonoBehaviour
{
    public delegate void ImageDelegate(string path);

    // Stand-in only: the photo to pick; null or empty acts as a cancelled pick.
    public static string PhotoPath { get; set; }

    public event ImageDelegate Completed;

    public void Show(string title, string outputFileName, int maxSize)
    {
        if (!string.IsNullOrEmpty(PhotoPath))
        {
            Completed?.Invoke(PhotoPath);
        }
    }
}
