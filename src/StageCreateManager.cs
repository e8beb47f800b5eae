/*
 * Lets the player pick a photo, frame part of it and turn that part into a small, colour-reduced
 * image. Start opens the picker, and its Completed callback loads the file onto frontSprite;
 * LoadSprite then sizes the sprite and the camera's zoom range. Each frame, UpdateCatch turns a
 * one-finger drag (while the image is pressed) into a camera pan and a two-finger pinch into zoom,
 * and CheckDisplay then clamps the camera position. CaptchaScreen renders the camera, cuts out the
 * area under selectFrame and scales it to 100x100. ColorCompression1 or ColorCompression2 then
 * posterise or cluster that capture.
 */
using Kakera;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class StageCreateManager : MonoBehaviour
{
    [SerializeField]
    private Camera gamecamera;
    [SerializeField]
    private Camera uicamera;
    [SerializeField]
    private GameObject frontSprite;
    [SerializeField]
    private SelectFrame selectFrame;
    [SerializeField]
    private Window window;
    [SerializeField]
    private GameObject captureSprite;
    [SerializeField]
    private Unimgpicker unimagepiker;

    /// <summary>
    /// Zoom limits in orthographic size. The upper limit actually used is
    /// OrthographicCurrentMaxSize, which LoadSprite derives from the image size.
    /// </summary>
    private const float OrthographicMinSize = 0.1f;
    private const float OrthographicMaxSize = 1f;
    private float OrthographicCurrentMinSize = 0.1f;
    private float OrthographicCurrentMaxSize = 1.4f;

    private Texture2D stageTexture;
    private int spriteSizeX;
    private int spriteSizeY;

    private Vector3 defaultScale;
    private float sizeRatio = 1f;
    /// <summary>
    /// Reference display size in pixels, used both to fit the image and to bound panning.
    /// </summary>
    private const float DisplaySizeX = 450;
    private const float DisplaySizeY = 800;

    private Texture2D capturetexture;

    private Vector3 touchPos;
    private Vector3 catchPos;
    private Vector3 downPos;

    private bool pinchFlag = false;
    private Touch touch;
    private Touch touch2;
    /// <summary>
    /// Number of upcoming two-finger frames whose distance change is ignored after a finger starts
    /// or lifts.
    /// </summary>
    private int pinchStopFrame;
    /// <summary>
    /// Finger distance from the previous pinch frame, used to get the per-frame pinch delta.
    /// </summary>
    private float distance;
    private float touchTime;
    private bool vibeFlag;

    private Vector3 pos = new Vector3();

    private float moveMag;

    /// <summary>
    /// While true, UpdateCatch ignores input entirely.
    /// </summary>
    public bool touchFrame;
    /// <summary>
    /// Set by OnPress; a one-finger drag pans only while this is true.
    /// </summary>
    public bool touchImage;

    private void Awake()
    {
        // 画像を取得したら呼ばれるリスナーを登録しておく
        unimagepiker.Completed += (string path) =>
        {
            // テクスチャにロードしています。
            StartCoroutine(LoadImage(path, frontSprite.GetComponent<Renderer>()));
        };
    }

    private void Start()
    {
        // 画像を取得するメソッド
        unimagepiker.Show("Select Image", "unimgpicker", 4096);
    }

    /// <summary>背景のスプライト読み込み</summary>
    private void LoadSprite()
    {
        // Reads the texture back from the material, so this must run after LoadImage has assigned
        // it.
        stageTexture = (Texture2D)frontSprite.GetComponent<Renderer>().material.mainTexture;
        spriteSizeX = stageTexture.width;
        spriteSizeY = stageTexture.height;

        frontSprite.transform.localScale = new Vector3(spriteSizeX, 1f, spriteSizeY);
        // The ratio follows the side that overhangs the 450x800 display more, so the whole image
        // fits at maximum zoom; e.g. a 900x600 image gives 900/450*10 = 20.
        if (spriteSizeX / DisplaySizeX > spriteSizeY / DisplaySizeY)
        {
            sizeRatio = spriteSizeX / DisplaySizeX * 10f;
        }
        else
        {
            sizeRatio = spriteSizeY / DisplaySizeY * 10f;
        }
        // With a ratio of 20 the upper zoom limit is 20, and the camera starts fully zoomed out,
        // showing the whole image.
        OrthographicCurrentMaxSize = sizeRatio * OrthographicMaxSize;
        gamecamera.orthographicSize = OrthographicCurrentMaxSize;

        // Ten times the sprite scale; CheckDisplay uses it as the image size in display units.
        defaultScale = frontSprite.transform.localScale * 10f;
    }

    private void Update()
    {
        // Panning runs before clamping, so a frame never ends with the camera outside the allowed
        // area.
        UpdateCatch();
        CheckDisplay();
    }

    private void UpdateCatch()
    {
        if (touchFrame)
        {
            return;
        }

        touchPos = Vector3.zero;
        bool isTouchInput = false;
        float pinchValue = 0f;

        if (Input.touchCount > 0)
        {
            touch = Input.GetTouch(0);
            touchPos = touch.position;
            isTouchInput = true;

            if (Input.touchCount > 1)
            {
                touch2 = Input.GetTouch(1);
                float distance2 = Vector2.Distance(touchPos, touch2.position);

                // Any finger starting, ending or being cancelled arms a two-frame pause, so the
                // jump in distance from a changed finger set is not turned into zoom.
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled || touch2.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began)
                {
                    pinchStopFrame = 2;
                }

                if (pinchStopFrame > 0)
                {
                    pinchStopFrame--;
                    pinchFlag = false;
                }

                if (pinchFlag == false)
                {
                    pinchValue = 0f;
                }
                else
                {
                    // Positive when the fingers move closer, which enlarges the orthographic size
                    // and zooms out; e.g. a 100-pixel drop adds 1.0 to the size.
                    pinchValue = distance - distance2;
                }
                distance = distance2;

                pinchFlag = true;
            }
            else
            {
                // On return from a pinch to one finger, the anchor moves to the remaining finger,
                // so the next pan starts without a jump.
                if (pinchFlag)
                {
                    catchPos = touchPos;
                }
                pinchFlag = false;


                // A new touch resets the drag anchor and records where it went down.
                if (touch.phase == TouchPhase.Began)
                {
                    catchPos = Vector3.zero;
                    catchPos = touch.position;
                    downPos = touch.position;
                }
            }
        }


        if (isTouchInput)
        {
            if (pinchFlag)
            {
                if (pinchValue != 0f)
                {
                    gamecamera.orthographicSize += pinchValue * 0.01f;
                    if (gamecamera.orthographicSize > OrthographicCurrentMaxSize)
                    {
                        gamecamera.orthographicSize = OrthographicCurrentMaxSize;
                    }
                    else if (gamecamera.orthographicSize < OrthographicMinSize)
                    {
                        gamecamera.orthographicSize = OrthographicMinSize;
                    }
                }
            }
            else if (touchImage)
            {
                // The drag delta in screen pixels is scaled by the orthographic size, so panning
                // is faster when zoomed out; e.g. 10 pixels at size 2 moves 20 units. The camera
                // moves opposite to the finger, so the image follows it.
                pos = touchPos - catchPos;
                pos *= gamecamera.orthographicSize != 0 ? gamecamera.orthographicSize : 1;
                Debug.Log("magnitude: " + pos.magnitude);

                gamecamera.transform.localPosition -= pos;

                moveMag += pos.magnitude;
                // The anchor moves each frame, so the next delta covers only that frame's
                // movement.
                catchPos = touchPos;
            }
        }
        else
        {
            // With no touch at all, the next two-finger frame starts a new pinch from a zero
            // delta.
            pinchFlag = false;
        }

    }
    /// <summary>画像サイズの表示枠外には移動しない</summary>
    private void CheckDisplay()
    {
        pos = gamecamera.transform.localPosition;
        // Inverse of the zoom, falling back to 1 when the size is 0.
        float scaleMag = 1f / (gamecamera.orthographicSize != 0 ? gamecamera.orthographicSize : 1);

        // Half of the overhang of the scaled image beyond the display (or of the display beyond
        // the image), converted back to camera units; this is the allowed offset either side of
        // centre, so the image never leaves the view on either axis.
        float scaledSpriteSizeX = System.Math.Abs(defaultScale.x * scaleMag - DisplaySizeX) * 0.5f / scaleMag;
        float scaledSpriteSizeY = System.Math.Abs(defaultScale.z * scaleMag - DisplaySizeY) * 0.5f / scaleMag;
        // Each axis is clamped to plus or minus its half-overhang; e.g. a limit of 50 pulls x = 80
        // back to 50.
        if (pos.x < -scaledSpriteSizeX)
        {
            pos.x = -scaledSpriteSizeX;
        }
        else if (pos.x > scaledSpriteSizeX)
        {
            pos.x = scaledSpriteSizeX;
        }
        if (pos.y < -scaledSpriteSizeY)
        {
            pos.y = -scaledSpriteSizeY;
        }
        else if (pos.y > scaledSpriteSizeY)
        {
            pos.y = scaledSpriteSizeY;
        }
        gamecamera.transform.localPosition = pos;
    }

    private IEnumerator LoadImage(string path, Renderer output)
    {
        // PathからFileURLを作っています。
        var url = "file://" + path;

        // 画像を取得しに行っています。
        var www = new WWW(url);
        // Suspends the coroutine until the file has finished loading.
        yield return www;

        // テクスチャを貼り付けます。
        Texture2D texture = www.texture;
        www.Dispose();
        output.material.mainTexture = texture;
        LoadSprite();
    }

    /// <summary>画像を押している間は画像を動かせる</summary>
    private void OnPress(bool pressed)
    {
        // The pressed state is stored so UpdateCatch can decide whether a single finger pans.
        touchImage = pressed;
    }

    /// <summary>画像をキャプチャ</summary>
    public void CaptchaScreen()
    {
        // Renders the camera into a screen-sized render texture and reads it back into a readable
        // texture.
        Texture2D screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        RenderTexture renderTexture = new RenderTexture (screenTexture.width, screenTexture.height, 24);
        gamecamera.targetTexture = renderTexture;

        gamecamera.Render();
        RenderTexture.active = renderTexture;

        screenTexture.ReadPixels(new Rect(0, 0, screenTexture.width, screenTexture.height), 0, 0);
        screenTexture.Apply();

        // Converts the frame position from screen-centred coordinates to the texture's bottom-left
        // origin. Its local x is treated as the right edge and y as the bottom edge; e.g. on a
        // 1080-wide screen, x 300 with width 400 starts at column 440.
        Color[] screenBuffer = screenTexture.GetPixels((int)selectFrame.transform.localPosition.x - selectFrame.sprite.width + Screen.width / 2,
                                                       (int)selectFrame.transform.localPosition.y + Screen.height / 2,
                                                       selectFrame.sprite.width, selectFrame.sprite.height);

        // Returns the camera to drawing on screen and releases the temporary render target.
        gamecamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(renderTexture);

        // The previous capture is no longer shown or compressed once this one replaces it.
        Destroy(capturetexture);

        capturetexture = new Texture2D(selectFrame.sprite.width, selectFrame.sprite.height, TextureFormat.RGB24, false);
        capturetexture.SetPixels(screenBuffer);
        capturetexture.Apply();

        //保存前に画像サイズ目標に合わせる
        TextureScale.Point(capturetexture, 100, 100);

        Destroy(screenTexture);

        captureSprite.GetComponent<Renderer>().material.mainTexture = capturetexture;
        window.Open();
    }
    
    /// <summary>ガンマ補正による最低色数150を超える画像生成</summary>
    public void ColorCompression1()
    {
        // Posterises each channel of the capture into a new texture, leaving capturetexture
        // unchanged so another compression can start from the same capture.
        Color[] colorbuffer = capturetexture.GetPixels();
        for (int i = 0; i < colorbuffer.Length; i++)
        {
            colorbuffer[i] = new Color(Subtractive(colorbuffer[i].r, 3), Subtractive(colorbuffer[i].g, 3), Subtractive(colorbuffer[i].b, 3));
        }
        Texture2D image = new Texture2D(capturetexture.width, capturetexture.height, TextureFormat.RGB24, false);
        image.SetPixels(colorbuffer);
        image.Apply();

        captureSprite.GetComponent<Renderer>().material.mainTexture = image;
        window.Open();
    }

    /// <summary>
    /// Snaps a 0–1 value to one of several levels spaced 1/color apart. A value below (j+1)/color
    /// becomes j/color, and the top band becomes 1. With color 3: 0.2 gives 0, 0.5 gives 0.333 and
    /// 0.7 gives 1. A color of 1 always gives 1, and 0 or less gives 0.
    /// </summary>
    public float Subtractive(float dIn, int color)
    {
        float dOut = 0;
        float work = 1f / color;
        for (int j = 0; j < color; j++)
        {
            if (j >= color - 1)
            {
                dOut = 1;
                break;
            }
            if (dIn < work * (j + 1))
            {
                dOut = work * j;
                break;
            }
        }
        return dOut;
    }

    public void ColorCompression2()
    {
        // Passes the class's own cluster count back in, so the number of colours stays at that
        // field's value.
        Texture2D image = ColorCompression(capturetexture, CLUSTER_SIZE);
        captureSprite.GetComponent<Renderer>().material.mainTexture = image;
        window.Open();
    }
}
