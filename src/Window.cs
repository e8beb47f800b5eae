/*
 * Shows or hides the referenced window object rather than this component's own object.
 */
using UnityEngine;

public class Window : MonoBehaviour
{
     public UILabel label;
     public GameObject window;

     public void Open()
     {
          window.SetActive( true );
     }

     public void Close()
     {
          window.SetActive( false );
     }
}
