// Stand-in for NGUI (the UI kit the game uses in Unity): not NGUI, a plain replacement that holds
// what the game's scripts read and write, so they can run.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}

public class UISprite : MonoBehaviour
{
    public string spriteName;
    public Color color = Color.white;
    public int width;
    public int height;
}

// A horizontal scroll view: while pressed, a drag (in screen pixels) moves it along x.
public class UIScrollView : MonoBehaviour
{
    [System.NonSerialized] private bool pressed;

    public void Press(bool pressed)
    {
        this.pressed = pressed;
    }

    public void OnDrag(Vector2 delta)
    {
        if (pressed)
        {
            Vector3 p = transform.localPosition;
            p.x += delta.x;
            transform.localPosition = p;
        }
    }
}

// Moves the object to the target at once, instead of springing there over frames.
public class SpringPanel : MonoBehaviour
{
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel panel = go.GetComponent<SpringPanel>();
        if (panel == null)
        {
            panel = go.AddComponent<SpringPanel>();
        }
        go.transform.localPosition = pos;
        return panel;
    }
}
