/*
 * A palette entry that, when clicked, tells the game manager to select its colour number.
 */
using UnityEngine;

public class ColorPallet : MonoBehaviour
{
     public GameManager gamemanager;
     public UISprite num;
     public UISprite colorSprite;
     public int colorNumber;
     public int remaining;

     /// <summary>
     /// このパレットの色を選択
     /// </summary>
     public void OnClick()
     {
          gamemanager.SetSelectColor( colorNumber );
     }
}
