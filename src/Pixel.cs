/*
 * One grid cell. A click forwards its position and colour number to GameManager.PaintColor,
 * SelectColor greys the sprite while its colour is selected, and the visibility callbacks turn the
 * sprite on and off.
 */
using UnityEngine;

public class Pixel : MonoBehaviour
{
     public GameManager gamemanager;
     public UISprite sprite;
     public int x;
     public int y;
     public int colorNumber;

     public void OnClick()
     {
          gamemanager.PaintColor( colorNumber, x, y );
     }
     /// <summary>
     /// 選択カラー処理
     /// </summary>
     public void SelectColor( int setColor )
     {
          if( setColor == colorNumber )
          {
               //文字は見えないように
               sprite.color = Color.gray;
          }
          else
          {
               sprite.color = Color.white;
          }
     }
     void OnBecameInvisible()
     {
          sprite.enabled = false;
     }

     void OnBecameVisible()
     {
          sprite.enabled = true;
     }
}
