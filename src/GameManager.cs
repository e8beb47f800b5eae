/*
 * Runs one paint-by-number stage. Start loads the stage image and the player's saved paint layer,
 * builds one Pixel object per image cell and one palette entry per distinct non-white colour,
 * padded with blank entries to a multiple of ten, and counts the cells still to paint. Each frame,
 * Update turns touches into camera pans, pinch zoom or paint calls, clamps the camera, fades the
 * greyscale image by zoom and advances the timer. A Pixel's click reaches PaintColor, which writes
 * into the paint layer and triggers completion; the layer is saved as a PNG on pause, on return
 * and on completion.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;
using Cross;


public class GameManager : MonoBehaviour
{
     /// <summary>
     /// カラーパレット用プレハブ
     /// </summary>
     [SerializeField]
     private GameObject pixelBase;
     /// <summary>
     /// カラーリスト用プレハブ
     /// </summary>
     [SerializeField]
     private GameObject colorPaletBase;
     /// <summary>
     /// カラー画像用プレハブ
     /// </summary>
     [SerializeField]
     private GameObject monochromeSprite;
     /// <summary>
     /// ゲームカメラ
     /// </summary>
     [SerializeField]
     private Camera gamecamera;
     /// <summary>
     /// UIカメラ
     /// </summary>
     [SerializeField]
     private Camera uicamera;
     /// <summary>
     /// ペイント用透明画像
     /// </summary>
     [SerializeField]
     private GameObject frontSprite;
     /// <summary>
     /// モノクロマテリアル
     /// </summary>
     [SerializeField]
     private Material monochromeMaterial;
     /// <summary>
     /// FPS
     /// </summary>
     [SerializeField]
     private UILabel fpsLabel;
     /// <summary>
     /// ピクセル数
     /// </summary>
     [SerializeField]
     private UILabel pixelNumLabel;
     /// <summary>
     /// タイマー
     /// </summary>
     [SerializeField]
     private UILabel timerLabel;
     /// <summary>
     /// 結果ウィンドウ
     /// </summary>
     [SerializeField]
     private Window resultWindow;
     /// <summary>
     /// 設定ウィンドウ
     /// </summary>
     [SerializeField]
     private Window settingWindow;
     /// <summary>
     /// 結果用画像
     /// </summary>
     [SerializeField]
     private GameObject resultSprite;

     private Material stageMaterial;
     private Vector3 pos;
     private Texture2D makeTexture;
     private Texture2D stageTexture;
     /// <summary>
     /// Palette entries in creation order. Real colours come first, each with colorNumber equal to
     /// its 1-based position, followed by the blank padding entries, whose colorNumber is not set
     /// here.
     /// </summary>
     private List<ColorPallet> palletList = new List<ColorPallet>();
     /// <summary>
     /// One Pixel per image cell, white cells included, in the order Start visits them, so the cell
     /// at (x, y) is at index x + y * spriteSizeX. Draw relies on this.
     /// </summary>
     private List<Pixel> pixelList = new List<Pixel>();
     /// <summary>
     /// Spacing between cell objects. Start places the grid origin at -size * 5, half of size * 10,
     /// so the image is centred on the parent; Draw reverses that offset and divides by this value
     /// to get a cell index.
     /// </summary>
     private int pixelOffset = 10;
     /// <summary>
     /// Palette entries form blocks of ten, five across and two rows high, with each block five
     /// slots to the right of the previous one.
     /// </summary>
     private int palletOffset = 90;
     private Vector3 defaultScale;
     /// <summary>
     /// Size of the view used by CheckDisplay to limit panning, in the same units as defaultScale.
     /// </summary>
     private const float DisplaySizeX = 600;
     private const float DisplaySizeY = 600;
     /// <summary>
     /// Must be set before Start runs. spriteName names both the Resources asset of the stage image
     /// and the cache file make_&lt;name&gt;.png holding the paint layer.
     /// </summary>
     public static string spriteName; //画像名
     public static int stageID;
     private int spriteSizeX; //画像幅
     private int spriteSizeY; //画像高さ
     private List<Color> colorList = new List<Color>(); //色のリスト
     /// <summary>
     /// 1-based colour number matching a palette entry; 0 makes PaintColor clear the touched cell.
     /// </summary>
     private int selectColor = 1;    //選択色
     /// <summary>
     /// Non-white cells whose paint-layer alpha is below 1. When it reaches 0, the stage is
     /// complete and the timer stops.
     /// </summary>
     private int paintPixel = 0;     //色を塗る数
     /// <summary>
     /// While touchTime is below this, a one-finger drag pans the camera; once the hold passes it,
     /// UpdateCatch paints under the finger every frame.
     /// </summary>
     private const float DragDrawTime = 0.3f;        //0.3秒以下はドラッグでの描画としない
     private float timer = 0;
     private int playCount = 0;
     public bool frameTouchFlag;
     public Color[] cols;
     /// <summary>
     /// Image width divided by 100, scaling the zoom maximum and the fade thresholds. For example,
     /// a 200-wide image gives 2 and a maximum orthographic size of 2.8.
     /// </summary>
     private float sizeRatio = 1;
     /// <summary>
     /// Selected colour at alpha 0.5, written to a cell painted with the wrong colour. Its alpha
     /// below 1 keeps the cell repaintable and still counted in paintPixel.
     /// </summary>
     private Color occupationColor;          //占領済みカラー
     private const float OrthographicMinSize = 0.1f;
     private float OrthographicCurrentMinSize = 0.1f;
     private const float OrthographicMaxSize = 1.4f;
     private float OrthographicCurrentMaxSize = 1.4f;
     //タッチ用変数
     private Vector3 touchPos = Vector3.zero;                //現在のタッチポジション
     private Vector3 catchPos = Vector3.zero;                //前のタッチポジション
     private Vector3 downPos = Vector3.zero;                 //現在のタッチポイント
     private bool pinchFlag = false;                         //ピンチ中かどうか
     private Touch touch;                                     //タッチ情報（１つ目）
     private Touch touch2;                                    //タッチ情報（２つ目）
     private int pinchStopFrame;                             //ピンチが止まった時に一旦ドラッグを止めるフレーム
     private float distance = 0;                             //ピンチの時の指の距離
     private float touchTime = 0;                             //タッチしている時間
     private bool vibeFlag = false;                             //長押しの時のバイブ用
     private bool cameraMoveFlag;
     private float moveMag = 0;
     /// <summary>
     /// Total drag distance that must be exceeded before a one-finger drag starts moving the
     /// camera.
     /// </summary>
     public float s = 0.3f;
     public float magnitude = 0;                                    //移動した長さ
     public Transform center;
     private void Start()
     {
          //プレイカウントインクリメント
          User_Stage uS = ORMAccess.instance.GetUserStage( stageID );
          // A first play creates the stage record with play count 1 and the category from the
          // master data. Later plays resume the stored timer.
          if( uS == null )
          {
               Mst_Stage mS = ORMAccessMst.instance.GetMstStage( stageID );
               ORMAccess.instance.InsertUserStage( stageID, mS.category_id, StageSelectManager.ProgressType.Challenge, 1 );
               playCount = 1;
          }
          else
          {
               // This play counts too: playCount is the stored count plus one, the same value that
               // UpdateUserStagePlayCount below stores.
               playCount = ++uS.playcount;
               // The saved time is stored as a string and parsed back, so the timer continues
               // across sessions.
               timer = float.Parse( uS.time );
               ORMAccess.instance.UpdateUserStagePlayCount( stageID );
          }
          // Taken before frontSprite is resized to the image size further down, so it is ten times
          // the scale frontSprite had before Start changed it. CheckDisplay uses it for the pan
          // limits.
          defaultScale = frontSprite.transform.localScale * 10;

          //テクスチャ取得
          TextAsset sprite = Resources.Load( spriteName, typeof( TextAsset ) ) as TextAsset;
          // The stage image is stored as a TextAsset and converted with point filtering, so each
          // image pixel stays a hard-edged cell.
          if( sprite != null )
          {
               stageTexture = sprite.ToTexture2D( FilterMode.Point );
               stageMaterial = Instantiate( monochromeMaterial );
               stageMaterial.mainTexture = stageTexture;
               monochromeSprite.GetComponent<Renderer>().sharedMaterial = stageMaterial;
               gameObject.SetActive( true );
          }
          //画像サイズ
          spriteSizeX = stageTexture.width;
          spriteSizeY = stageTexture.height;
          Color[] cc;
          //ピクセルデータ保持画像取得
          try
          {
               // Reads the saved paint layer from the temporary cache. Any exception, such as a
               // missing file, falls back to another Resources asset or, if that is absent, to a
               // fully transparent texture in which every cell counts as unpainted.
               makeTexture = ReadPng( Application.temporaryCachePath + "/make_" + spriteName + ".png" );
               // A saved layer of a different size is rescaled with point sampling, so its pixel
               // indices line up with the stage image.
               if( makeTexture.width != spriteSizeX || makeTexture.height != spriteSizeY )
               {
                    TextureScale.Point( makeTexture, spriteSizeX, spriteSizeY );
               }
               cc = makeTexture.GetPixels();
          }
          catch( System.Exception )
          {
               sprite = Resources.Load( "none", typeof( TextAsset ) ) as TextAsset;
               if( sprite != null )
               {
                    makeTexture = sprite.ToTexture2D( FilterMode.Point );
                    TextureScale.Point( makeTexture, spriteSizeX, spriteSizeY );
                    cc = makeTexture.GetPixels();
               }
               else
               {
                    makeTexture = new Texture2D( spriteSizeX, spriteSizeY, TextureFormat.RGBA32, false );
                    cc = makeTexture.GetPixels();
                    for( int i = 0; i < makeTexture.GetPixels().Length; i++ )
                    {
                         cc[ i ] = Color.clear;
                    }
                    makeTexture.SetPixels( cc );
                    makeTexture.filterMode = FilterMode.Point;
               }
          }
          frontSprite.GetComponent<Renderer>().material.mainTexture = makeTexture;
          // The paint layer is drawn on frontSprite over the greyscale image. Apply uploads the
          // pixel edits to the GPU.
          makeTexture.Apply();
          //ピクセルデータ引き出し
          Color[] cc2 = stageTexture.GetPixels();

          //座標調整
          pixelBase.transform.localPosition = new Vector3( -spriteSizeX * 5, -spriteSizeY * 5, pixelBase.transform.localPosition.z );
          monochromeSprite.transform.localScale = new Vector3( spriteSizeX, spriteSizeY, spriteSizeY );
          frontSprite.transform.localScale = new Vector3( spriteSizeX, spriteSizeY, spriteSizeY );

          //カメラサイズ設定
          sizeRatio = spriteSizeX / 100f;
          // The camera starts fully zoomed out. For example, a 50-wide image gives sizeRatio 0.5
          // and orthographic size 0.7.
          OrthographicCurrentMaxSize = sizeRatio * OrthographicMaxSize;
          gamecamera.orthographicSize = OrthographicCurrentMaxSize;

          // Cells are visited row by row, matching the order of GetPixels, so cc, cc2 and
          // pixelList share the index j + i * spriteSizeX.
          for( int i = 0; i < spriteSizeY; i++ )
          {
               for( int j = 0; j < spriteSizeX; j++ )
               {
                    //クロマピクセル作成
                    Pixel block = Instantiate( pixelBase.gameObject ).GetComponent<Pixel>();
                    block.gameObject.transform.parent = pixelBase.transform.parent;
                    block.name = "Block" + i + "_" + j;
                    block.x = j;
                    block.y = i;
                    block.transform.localScale = Vector3.one;
                    pos = pixelBase.transform.localPosition;
                    pos.x += pixelOffset * j;
                    pos.y += pixelOffset * i;
                    block.transform.localPosition = pos;
                    //ブロック情報
                    bool pallet = true;
                    // White cells are background: their Pixel is hidden and they join neither the
                    // palette nor the count. They are still added to pixelList, so indices stay
                    // aligned.
                    if( cc2[ j + i * spriteSizeX ] == Color.white )
                    {
                         pallet = false;
                         block.gameObject.SetActive( false );
                    }
                    else
                    {
                         //カラーリストに同じ色があるかどうか
                         for( int pl = 0; colorList.Count > pl; pl++ )
                         {
                              // Linear search of the colours seen so far. A match reuses that
                              // colour's 1-based number; otherwise pallet stays true and a new
                              // palette entry is made below.
                              if( colorList[ pl ] == cc2[ j + i * spriteSizeX ] )
                              {
                                   block.sprite.spriteName = "pixel_" + ( pl + 1 );
                                   block.colorNumber = pl + 1;
                                   pallet = false;
                                   break;
                              }
                         }
                         //塗り済み
                         if( cc[ j + i * spriteSizeX ].a < 1 )
                         {
                              // Counts the cell toward paintPixel because its paint-layer alpha is
                              // below 1, meaning it is not yet painted correctly.
                              paintPixel++;
                         }
                    }
                    pixelList.Add( block );
                    //カラーリスト生成
                    if( pallet )
                    {
                         // First occurrence of a colour: it gets the next number, a sprite named
                         // from that number on its cell, and a numbered palette entry tinted with
                         // the colour.
                         colorList.Add( cc2[ j + i * spriteSizeX ] );
                         block.sprite.spriteName = "pixel_" + colorList.Count;
                         block.colorNumber = colorList.Count;
                         ColorPallet cPallet = Instantiate( colorPaletBase.gameObject ).GetComponent<ColorPallet>();
                         cPallet.gameObject.transform.parent = colorPaletBase.transform.parent;
                         cPallet.name = "Pallet_" + colorList.Count;
                         cPallet.transform.localScale = Vector3.one;
                         pos = colorPaletBase.transform.localPosition;
                         // Example for colour 17 (index 16): the block is 16 / 10 = 1, shifting
                         // 450; the column is 16 % 5 = 1, shifting 90; and the row is (16 / 5) % 2
                         // = 1, dropping 90. So it sits in the second block, second column, lower
                         // row.
                         pos.x += palletOffset * 5 * ( ( colorList.Count - 1 ) / 10 );
                         pos.x += palletOffset * ( ( colorList.Count - 1 ) % 5 );
                         pos.y -= palletOffset * ( ( ( ( colorList.Count - 1 ) / 5 ) % 2 ) );
                         cPallet.transform.localPosition = pos;
                         cPallet.num.spriteName = "num_" + colorList.Count;
                         cPallet.colorSprite.color = colorList[ colorList.Count - 1 ];
                         cPallet.colorNumber = colorList.Count;
                         palletList.Add( cPallet );
                    }
                    //総ピクセル数カウント
                    if( cc2[ j + i * spriteSizeX ] != Color.white && cc[ j + i * spriteSizeX ].a < 1 )
                    {
                         // The palette entry is found by comparing its tint with the cell colour,
                         // so the tint set above must equal the colour exactly.
                         for( int pl = 0; pl < palletList.Count; pl++ )
                         {
                              if( palletList[ pl ].colorSprite.color == cc2[ j + i * spriteSizeX ] )
                              {
                                   palletList[ pl ].remaining++;
                                   break;
                              }
                         }
                    }

               }
          }
          //10個ない分はダミーで埋める
          if( palletList.Count % 10 != 0 )
          {
               // Example: 13 colours give 13 % 10 = 3, so 7 blank entries fill the second block of
               // ten. They show no number and use a different sprite.
               int d = 10 - palletList.Count % 10;
               for( int i = 0; i < d; i++ )
               {

                    ColorPallet cPallet = Instantiate( colorPaletBase.gameObject ).GetComponent<ColorPallet>();
                    palletList.Add( cPallet );
                    cPallet.gameObject.transform.parent = colorPaletBase.transform.parent;
                    cPallet.name = "Pallet_" + palletList.Count;
                    cPallet.transform.localScale = Vector3.one;
                    pos = colorPaletBase.transform.localPosition;
                    pos.x += palletOffset * 5 * ( ( palletList.Count - 1 ) / 10 );
                    pos.x += palletOffset * ( ( palletList.Count - 1 ) % 5 );
                    pos.y -= palletOffset * ( ( ( ( palletList.Count - 1 ) / 5 ) % 2 ) );
                    cPallet.transform.localPosition = pos;
                    cPallet.num.gameObject.SetActive( false );
                    cPallet.colorSprite.spriteName = "pallet_2";
               }

          }
          //ピクセル塗られていないカラーから選択する
          bool palletN = false;
          // Entries with no cells left are greyed out, and the first entry that still has cells
          // becomes the selected colour.
          for( int pl = 0; pl < palletList.Count; pl++ )
          {
               if( palletList[ pl ].remaining <= 0 )
               {
                    //完了色はグレー表示に
                    palletList[ pl ].colorSprite.spriteName = "pallet_3";
                    palletList[ pl ].num.color = new Color( 0.7f, 0.7f, 0.7f );
               }
               else if( !palletN )
               {
                    SetSelectColor( palletList[ pl ].colorNumber );
                    palletN = true;
               }
          }
          //最初から完了している場合
          if( paintPixel <= 0 )
          {
               // A stage that is already fully painted goes straight to the result screen.
               Completed();
          }

          //デフォルトで非アクティブ
          pixelBase.SetActive( false );
          // The two templates were only used for cloning and are hidden so they do not appear in
          // the grid or the palette.
          colorPaletBase.SetActive( false );
          // Logs the stage start with category_type 1, the stage id, the play count and the
          // resumed time. The request is started and its result is not read here.
          new JALNEDOR.Json2.JsonController( "https://log-server.example/ColorNumber/History/InsertLogAction",
               "generate_id", MainManager.instance.user.GenerateId,
               "category_type", "1",
               "action_state01", stageID,
               "action_state02", playCount,
               "action_state03", timer,
               "user_state01", "0",
               "user_state02", "0",
               "user_state03", "0",
               "user_state04", "0",
               "string_value01", string.Empty,
               "string_value02", string.Empty ).Start();
     }
     private void Update()
     {
          // Input runs before CheckDisplay, so the camera is clamped in the same frame it moves.
          UpdateCatch();
          CheckDisplay();

          // The greyscale image fades with zoom. It is opaque at orthographic size 0.6 * sizeRatio
          // or more, invisible below 0.2 * sizeRatio (never less than 0.1), and linear in between.
          // Example: sizeRatio 1 and size 0.4 give alpha 1 - (0.6 - 0.4) / 0.4 = 0.5.
          Color mColor = stageMaterial.color;
          float vSize = 0.2f * sizeRatio;
          if( vSize < OrthographicMinSize )
          {
               vSize = OrthographicMinSize;
          }
          if( gamecamera.orthographicSize < vSize )
          {
               mColor.a = 0;
          }
          else if( gamecamera.orthographicSize < 0.6f * sizeRatio )
          {
               mColor.a = 1.0f - ( 0.6f * sizeRatio - gamecamera.orthographicSize ) * ( 1 / ( 0.6f * sizeRatio - vSize ) );
          }
          else
          {
               mColor.a = 1;
          }
          stageMaterial.color = mColor;
          //FPS
          float fps = 1.0f / Time.deltaTime;
          fpsLabel.text = "FPS: " + fps;
          //残りピクセル
          pixelNumLabel.text = "残り: " + paintPixel;
          //タイマー
          if( paintPixel > 0 )
          {
               // The timer stops once every cell is painted, so the clear time stays fixed.
               timer += Time.deltaTime;
          }
          int time = ( int )timer;
          // Shown as mm:ss with minutes not capped. For example, 3725 seconds gives 62:05.
          timerLabel.text = ( time / 60 ).ToString( "00" ) + ":" + ( time % 60 ).ToString( "00" );
          //戻るボタン
          if( Input.GetKeyDown( KeyCode.Escape ) )
          {
               // The Escape key saves and leaves, the same as ReturnSelect.
               ReturnSelect();
          }
     }
     /// <summary>
     /// 選択色の変更
     /// </summary>
     /// <param name="num">色番号</param>
     public void SetSelectColor( int num )
     {
          // Shrinks the palette entry with this number to 0.8 scale and resets the others, then
          // lets each Pixel shade itself for the new selection.
          selectColor = num;
          for( int i = 0; i < palletList.Count; i++ )
          {
               if( palletList[ i ].colorNumber == selectColor )
               {
                    palletList[ i ].transform.localScale = Vector3.one * 0.8f;
               }
               else
               {
                    palletList[ i ].transform.localScale = Vector3.one;
               }
          }
          //ピクセル描画更新
          for( int i = 0; i < pixelList.Count; i++ )
          {
               pixelList[ i ].SelectColor( selectColor );
          }


     }
     /// <summary>
     /// Saving on pause keeps progress in the cache while the app is in the background. On resume,
     /// an interstitial is requested.
     /// </summary>
     private void OnApplicationPause( bool pauseStatus )
     {
          if( pauseStatus )
          {
               SavePng();

          }
          else
          {
               MainManager.instance.stageReplayInterstirial.Show();
          }
     }
     /// <summary>
     /// 選択色の取得
     /// </summary>
     public int GetSelectColor()
     {
          return selectColor;
     }
     /// <summary>
     /// ピクセル描画
     /// </summary>
     public void PaintColor( int colorNumber, int x, int y )
     {
          //すでに塗られていたら
          Color preColor = makeTexture.GetPixel( x, y );
          // Called through Pixel.OnClick with the cell's own colour number. A cell already at
          // alpha 1 is final and ignored, as is any touch while the settings window is open. The
          // correct colour writes the opaque colour and decrements paintPixel and that colour's
          // remaining count, greying its entry at zero and calling Completion when paintPixel
          // reaches 0. A wrong colour writes the half-transparent mark. A cell with colorNumber 0
          // is changed only when selectColor is 0.
          if( preColor.a >= 1 )
          {
               return;
          }
          //ウィンドウ表示中は不可
          if( settingWindow.window.activeSelf )
          {
               return;
          }
          if( selectColor == 0 )
          {
               //選択カラーが透明
               makeTexture.SetPixel( x, y, Color.clear );
          }
          else if( selectColor == colorNumber )
          {
               MainManager.instance.PlaySound( MainManager.SoundType.Draw );
               //カラーの残数を減らす
               paintPixel--;
               for( int cl = 0; cl < palletList.Count; cl++ )
               {
                    if( palletList[ cl ].colorNumber == selectColor )
                    {
                         palletList[ cl ].remaining--;
                         if( palletList[ cl ].remaining <= 0 )
                         {
                              palletList[ cl ].num.color = new Color( 0.7f, 0.7f, 0.7f );
                              palletList[ cl ].colorSprite.spriteName = "pallet_3";
                         }
                         break;
                    }
               }
               //選択カラーに一致
               makeTexture.SetPixel( x, y, colorList[ selectColor - 1 ] );
               if( paintPixel <= 0 )
               {
                    Completion();
               }
          }
          else if( colorNumber != 0 )
          {
               // The draw sound plays only when the cell does not already hold the selected
               // colour's RGB, so repeating the same wrong colour is silent.
               if( preColor.r != colorList[ selectColor - 1 ].r || preColor.g != colorList[ selectColor - 1 ].g || preColor.b != colorList[ selectColor - 1 ].b )
               {
                    MainManager.instance.PlaySound( MainManager.SoundType.Draw );
               }
               //選択カラーに不一致
               occupationColor = new Color( colorList[ selectColor - 1 ].r, colorList[ selectColor - 1 ].g, colorList[ selectColor - 1 ].b, 0.5f );
               makeTexture.SetPixel( x, y, occupationColor );
          }
          cols = makeTexture.GetPixels();
          makeTexture.Apply();
     }
     /// <summary>
     /// Turns touch input into one action per frame. Two fingers zoom, a short one-finger drag
     /// pans, a hold past DragDrawTime paints under the finger each frame, and a release within 0.5
     /// seconds that never moved the camera paints once. Nothing happens while the settings window
     /// is open or when the first touch lies outside the middle band.
     /// </summary>
     private void UpdateCatch()
     {
          if( settingWindow.window.activeSelf )
          {
               return;
          }
          touchPos = Vector3.zero;
          bool touchFlag = false;
          float pinch = 0;
          //触れている時
          if( Input.touchCount > 0 )
          {
               touch = Input.GetTouch( 0 );//取得は0 or 1に指定
               touchPos = touch.position;
               touchFlag = true;
               //フッターとヘッダーに浸食してたらリターン              
               float tpPos = this.uicamera.transform.parent.InverseTransformPoint( uicamera.ScreenToWorldPoint( touchPos ) ).y;
               // In the UI camera's parent space, touches above 222 or below -222 fall on the
               // header or footer and are ignored.
               if( tpPos > 222 || tpPos < -222 )
               {
                    return;
               }
               //2つ
               if( Input.touchCount > 1 )
               {
                    touch2 = Input.GetTouch( 1 );//取得は0 or 1に指定
                    float touchDistance = Vector2.Distance( touchPos, touch2.position );//取得は0 or 1に指定
                                                                                        //映しているスクリーン外で指を離さない限りズームは続けることにする                     
                    if( touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Canceled || touch2.phase == TouchPhase.Ended ||
                        touch.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began )
                    {
                         // When either finger starts or lifts, the next two frames report no zoom,
                         // so a change of finger pair does not make the camera jump.
                         pinchStopFrame = 2;
                    }
                    //ピンチが始まったフレームは止める
                    if( pinchStopFrame > 0 )
                    {
                         pinchStopFrame--;
                         pinchFlag = false;
                    }
                    //ピンチ中なら
                    if( pinchFlag == false )
                    {

                         pinch = 0;
                    }
                    else
                    {
                         // Positive when the fingers move together, which raises orthographicSize
                         // and zooms out. For example, fingers closing by 100 pixels add 0.07.
                         pinch = distance - touchDistance;
                    }
                    distance = touchDistance;
                    pinchFlag = true;
               }
               //一つ指
               else
               {
                    // ※ピンチ後は余りを渡さないためにピンチの最初のフレームは止める        
                    // 指を離してからもう一回掴んだフレーム
                    if( pinchFlag )
                    {
                         catchPos = touchPos;
                    }
                    pinchFlag = false;

                    // 触れ始め
                    if( touch.phase == TouchPhase.Began )
                    {
                         catchPos = Vector3.zero;
                         catchPos = touch.position;
                         downPos = touch.position;
                    }
                    else if( touch.phase == TouchPhase.Stationary )
                    {
                         //ドラッグ中でなく
                         if( !cameraMoveFlag )
                         {
                              // Hold time grows only while the finger stays still and the camera
                              // has not moved. Past DragDrawTime, one vibration per touch marks
                              // painting mode if vibration is enabled.
                              touchTime += Time.deltaTime;
                              //長押し　バイブ起動
                              if( touchTime > DragDrawTime && vibeFlag == false )
                              {
                                   vibeFlag = true;

                                   if( MainManager.set_Vibration )
                                   {
                                        Vibration.Vibrate( 50 );
                                   }

                              }

                         }
                    }
                    else if( touch.phase == TouchPhase.Ended )
                    {
                         //カメラ移動途中はスルー
                         if( cameraMoveFlag == false && touchTime < 0.5f )
                         {
                              // A release paints once only if the camera never moved and the hold
                              // was under 0.5 seconds. All touch state is then reset, and the
                              // return skips pan and zoom for this frame.
                              Draw( pixelBase.transform.parent.InverseTransformPoint( gamecamera.ScreenToWorldPoint( touchPos ) ) );
                         }
                         //各種フラグ初期化
                         touchTime = 0;
                         cameraMoveFlag = false;
                         vibeFlag = false;
                         moveMag = 0;
                         magnitude = 0;

                         return;
                    }
               }
          }
          if( touchFlag )
          {
               //ピンチ中判定
               if( pinchFlag )
               {
                    //ズーム
                    if( pinch != 0 )
                    {
                         // Zoom is clamped between OrthographicMinSize and the maximum scaled by
                         // image width.
                         gamecamera.orthographicSize += pinch * 0.0007f;
                         cameraMoveFlag = true;
                         if( gamecamera.orthographicSize > OrthographicCurrentMaxSize )
                         {
                              gamecamera.orthographicSize = OrthographicCurrentMaxSize;
                         }
                         else if( gamecamera.orthographicSize < OrthographicMinSize )
                         {
                              gamecamera.orthographicSize = OrthographicMinSize;
                         }
                    }
               }
               //短押し→動かした場合は
               else if( touchTime < DragDrawTime )
               {
                    // The screen delta is scaled by orthographicSize, so the same finger movement
                    // pans less when zoomed in.
                    pos = ( touchPos - catchPos ) * ( gamecamera.orthographicSize != 0 ? gamecamera.orthographicSize : 1 );
                    magnitude += pos.magnitude;
                    //移動量が規定値以上の時
                    if( magnitude > s )
                    {
                         // Until the total movement passes s, the camera stays still and
                         // cameraMoveFlag stays false, so a slightly shaky tap still paints on
                         // release.
                         gamecamera.transform.localPosition -= pos;
                         moveMag += pos.magnitude;
                         cameraMoveFlag = true;
                    }
                    else
                    {
                         cameraMoveFlag = false;
                    }
                    //距離を格納
                    catchPos = touchPos;
               }
               else
               {
                    // After a hold past DragDrawTime, each frame paints the cell under the finger,
                    // so dragging a held finger paints across cells.
                    Draw( pixelBase.transform.parent.InverseTransformPoint( gamecamera.ScreenToWorldPoint( touchPos ) ) );
               }
          }
          else
          {
               // With no touch, the pinch state is cleared, so the next two-finger touch starts
               // with zero zoom.
               pinchFlag = false;
          }
     }
     /// <summary>
     /// Limits camera travel on each axis to half the difference between the image size at the
     /// current zoom and the 600-unit view. Example: defaultScale.x 1000 at orthographic size 1
     /// gives (1000 - 600) * 0.5 = 200, so pos.x stays within plus or minus 200. At size 0.5 it
     /// gives (2000 - 600) * 0.5 * 0.5 = 350.
     /// </summary>
     private void CheckDisplay()
     {
          //表示範囲制御
          pos = gamecamera.transform.localPosition;
          float cameraRate = 1 / ( gamecamera.orthographicSize != 0 ? gamecamera.orthographicSize : 1 );
          float x = ( defaultScale.x * cameraRate - DisplaySizeX ) * 0.5f / cameraRate;
          float y = ( defaultScale.y * cameraRate - DisplaySizeY ) * 0.5f / cameraRate;
          if( pos.x < -x )
          {
               pos.x = -x;
          }
          else if( pos.x > x )
          {
               pos.x = x;
          }
          if( pos.y < -y )
          {
               pos.y = -y;
          }
          else if( pos.y > y )
          {
               pos.y = y;
          }
          gamecamera.transform.localPosition = pos;

     }
     /// <summary>
     /// 外部テスト用
     /// </summary>
     private void Test()
     {
          Debug.Log( "タッチ！" );
     }
     /// <summary>
     /// ピクセル判定
     /// </summary>
     /// <param name="pos">位置</param>
     private void Draw( Vector3 pos )
     {

          int x;
          int y = 0;
          // Local position is converted to a cell index by shifting by the half-size offset and
          // dividing by the 10-unit spacing. Positions left of or below the image give -1, which
          // the bounds check ignores.
          if( pos.x + spriteSizeX * 5 > 0 )
          {
               x = ( int )System.Math.Floor( ( pos.x + spriteSizeX * 5 ) / pixelOffset );
          }
          else
          {
               x = -1;
          }

          if( pos.y + spriteSizeY * 5 > 0 )
          {
               y = ( int )System.Math.Floor( ( pos.y + spriteSizeY * 5 ) / pixelOffset );
          }
          else
          {
               y = -1;
          }
          // Only in-range cells reach their Pixel, which calls back PaintColor with its own colour
          // number. Example: a 20-wide image and pos.x -95 give floor((-95 + 100) / 10) = 0.
          if( x >= 0 && x < spriteSizeX && y >= 0 && y < spriteSizeY )
          {
               pixelList[ x + y * spriteSizeX ].OnClick();
          }
     }
     /// <summary>
     /// Writes the paint layer to the same cache path Start reads, and stores the timer so the next
     /// play resumes it.
     /// </summary>
     private void SavePng()
     {
          byte[] pngData = makeTexture.EncodeToPNG();
          File.WriteAllBytes( Application.temporaryCachePath + "/make_" + spriteName + ".png", pngData );
          ORMAccess.instance.UpdateUserStageTime( stageID, timer );
     }
     private byte[] ReadPngFile( string path )
     {
          // Reads the whole file. Closing the reader also closes the stream.
          var fileStream = new FileStream( path, FileMode.Open, FileAccess.Read );
          var binaryReader = new BinaryReader( fileStream );
          var bytes = binaryReader.ReadBytes( ( int )binaryReader.BaseStream.Length );
          binaryReader.Close();
          return bytes;
     }
     /// <summary>
     /// Bytes 16 to 23 of a PNG are the big-endian 32-bit width and height from its IHDR chunk, and
     /// they size the texture before LoadImage fills it. Example: bytes 00 00 01 00 give width 256.
     /// A missing file throws, which Start catches.
     /// </summary>
     public UnityEngine.Texture2D ReadPng( string path )
     {
          var bin = ReadPngFile( path );
          var i = 16;
          var width = 0;
          for( var j = 0; j < 4; j++ )
          {
               width = width * 256 + bin[ i++ ];
          }
          var height = 0;
          for( var j = 0; j < 4; j++ )
          {
               height = height * 256 + bin[ i++ ];
          }
          var texture = new UnityEngine.Texture2D( width, height, UnityEngine.TextureFormat.RGBA32, false );
          texture.filterMode = UnityEngine.FilterMode.Point;
          texture.LoadImage( bin );
          return texture;
     }
     /// <summary>
     /// ズーム制限
     /// </summary>
     public void CameraSize()
     {
          // Enables each cell's sprite only if the cell, widened by one cell step, overlaps the
          // camera's world-space view. The step comes from cells 0 and 1 horizontally and cells 0
          // and spriteSizeX vertically, so pixelList must hold more than spriteSizeX cells.
          Vector3 screenMin;
          Vector3 screenMax;
          float distance = 0f;
          // カメラに映っている範囲を算出する
          screenMin = gamecamera.ViewportToWorldPoint( new Vector3( 0, 0, distance ) );
          screenMax = gamecamera.ViewportToWorldPoint( new Vector3( 1.0f, 1.0f, distance ) );

          for( int i = 0; i < pixelList.Count; i++ )
          {
               UISprite spr = pixelList[ i ].sprite;
               spr.enabled = pixelList[ i ].transform.position.x + ( pixelList[ 1 ].transform.position.x - pixelList[ 0 ].transform.position.x ) >= screenMin.x && pixelList[ i ].transform.position.x <= screenMax.x && pixelList[ i ].transform.position.y + ( pixelList[ spriteSizeX ].transform.position.y - pixelList[ 0 ].transform.position.y ) >= screenMin.y && pixelList[ i ].transform.position.y <= screenMax.y;
          }
     }
     /// <summary>
     /// ステージ選択へ戻る
     /// </summary>
     public void ReturnSelect()
     {
          // Saves first, so progress is written before the ad request and the scene change.
          SavePng();
          MainManager.instance.stageOutInterstirial.Show();

          SceneManager.LoadSceneAsync( "StageSelect" );
     }
     /// <summary>
     /// クリア
     /// </summary>
     private void Completion()
     {
          // Runs when the last cell is painted. It plays the clear sound, requests an
          // interstitial, records the clear with the time in whole seconds, logs the stage, shows
          // the finished layer in the result window, saves, and opens the evaluation prompt.
          MainManager.instance.PlaySound( MainManager.SoundType.Clear );
          MainManager.instance.stageClearInterstirial.Show();
          //データ保存
          ORMAccess.instance.UpdateClearUserStage( stageID, ( int )timer, StageSelectManager.ProgressType.Clear );

          new JALNEDOR.Json2.JsonController( "https://log-server.example/ColorNumber/History/InsertLogStage",
                            "generate_id", MainManager.instance.user.GenerateId,
                            "stage_no", stageID.ToString(),
                            "time", ( ( int )timer ).ToString(),
                            "play_count", playCount.ToString() ).Start();

          resultSprite.GetComponent<Renderer>().material.mainTexture = makeTexture;
          resultWindow.Open();
          SavePng();
          MainManager.instance.evaluation.Open();
     }
     /// <summary>
     /// クリアしている場合
     /// </summary>
     private void Completed()
     {
          // Used when Start finds the stage already painted. It records the clear and opens the
          // result window without the interstitial, log, save or evaluation prompt that Completion
          // adds.
          MainManager.instance.PlaySound( MainManager.SoundType.Clear );
          ORMAccess.instance.UpdateClearUserStage( stageID, ( int )timer, StageSelectManager.ProgressType.Clear );

          resultSprite.GetComponent<Renderer>().material.mainTexture = makeTexture;
          resultWindow.Open();
     }
     /// <summary>
     /// Leaves for stage select without saving, unlike ReturnSelect.
     /// </summary>
     private void End()
     {
          SceneManager.LoadSceneAsync( "StageSelect" );
     }
}
