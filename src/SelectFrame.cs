/*
 * Moves its object by each drag delta and sets StageCreateManager.touchFrame while pressed,
 * clearing it on release.
 */
using UnityEngine;

public class SelectFrame : MonoBehaviour
{
    public StageCreateManager stageCreateManager;
    public UISprite sprite;

    /// <summary>押している間は画像を動かさない</summary>
    private void OnPress(bool pressed)
    {
        stageCreateManager.touchFrame = pressed;
    }

    private void OnDrag(Vector2 delta)
    {
        transform.localPosition += new Vector3(delta.x, delta.y, 0);
    }
}
