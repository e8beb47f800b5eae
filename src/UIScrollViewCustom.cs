/*
 * Adds two-page horizontal snapping to a scroll view: on release, the panel springs to x 0 (page
 * 1) or x -450 (page 2), and pageNum tracks the current page.
 */
using UnityEngine;

/// <summary>
/// UIScrollView custom.
/// </summary>
public class UIScrollViewCustom : UIScrollView 
{
    private int pageNum = 1;

    /// <summary>
    /// Press the specified pressed.
    /// </summary>
    /// <param name="pressed">If set to <c>true</c> pressed.</param>
    public void Press(bool pressed)
    {
        base.Press (pressed);

        // Only a release snaps. A drag of more than 50 units away from the current page flips it:
        // releasing at x -120 on page 1 goes to page 2, while releasing at x -380 on page 2 (above
        // -400) returns to page 1.
        if(pressed == false)
        {
            if(1 == pageNum)
            {
                if(this.transform.localPosition.x < -50.0f)
                {
                    SpringPanel.Begin(this.gameObject, new Vector3(-450.0f, 0.0f, 0.0f), 13);
                    pageNum = 2;
                }
                else
                {
                    SpringPanel.Begin(this.gameObject, new Vector3(0.0f, 0.0f, 0.0f), 13);
                }
            }
            else if(2 == pageNum)
            {
                if(this.transform.localPosition.x > -400.0f)
                {
                    SpringPanel.Begin(this.gameObject, new Vector3(0.0f, 0.0f, 0.0f), 13);
                    pageNum = 1;
                }
                else
                {
                    SpringPanel.Begin(this.gameObject, new Vector3(-450.0f, 0.0f, 0.0f), 13);
                }
            }
        }
    }
}
