/*
 * Shows the stage select grid and the lock windows its cards open. SetStage lays out a two-column
 * grid of StageBase cards for the selected category from master stage data. It reuses cards from
 * earlier builds and clones the stagebase template for more. Each card gets its lock settings, a
 * frame sprite reflecting saved progress, a monochrome master image and the player's saved image
 * from the temporary cache. The category and the made-only filter are static, so they survive
 * scene reloads. stageID, lockvalue and rewardstage carry the chosen card from a window opening to
 * its button handler.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public partial class StageSelectManager : MonoBehaviour
{
    [SerializeField]
    private StageBase stagebase;
    [SerializeField]
    private Material monochromeMaterial;
    [SerializeField]
    private Window rewardWindow;
    [SerializeField]
    private Window timerWindow;
    [SerializeField]
    private Window timerErrorWindow;
    [SerializeField]
    private Window stageErrorWindow;
    [SerializeField]
    private SpringPanel springPanel;
    [SerializeField]
    private Window firstLoginWindow;
    [SerializeField]
    private UISprite firstLoginIcon;
    /// <summary>
    /// PlayerPrefs key for the first-launch window; 0 or missing means it has not been shown.
    /// </summary>
    private string firstLoginKey { get { return "firstLoginKey"; } }

    /// <summary>
    /// The numeric values match Mst_Stage.lock_type and are also used to build the frame sprite
    /// names.
    /// </summary>
    public enum LockType
    {
        None,
        Timer,
        RewardVideo,
        ClearCategory,
        ClearAll,
    }
    /// <summary>
    /// Stored as an int in User_Stage.progress and compared by cast.
    /// </summary>
    public enum ProgressType
    {
        None,
        Open,
        Challenge,
        Clear,
    }

    public int selectCategory
    {
        get { return category;}
        private set { category = value; }
    }
    /// <summary>
    /// Static, so the selected category persists when the scene is loaded again.
    /// </summary>
    private static int category = 0;
    public bool selectmadeFlag
    {
        get { return madeFlag; }
        private set { madeFlag = value; }
    }
    /// <summary>
    /// When true, only stages with Challenge or Clear progress are shown.
    /// </summary>
    private static bool madeFlag;

    /// <summary>
    /// Size of the most recently loaded master texture. It is used to resize the saved image or
    /// size a blank one, and carries over to the next stage if that stage's master asset is
    /// missing.
    /// </summary>
    private int spriteSizeX;
    private int spriteSizeY;

    /// <summary>
    /// Pool of cards, filled in order by position in the master list and reused on later rebuilds.
    /// </summary>
    private List<StageBase> stageBaseList = new List<StageBase>();

    /// <summary>
    /// Set when a lock window opens and read by the timer and reward handlers.
    /// </summary>
    private int stageID;
    private int lockvalue;
    private StageBase rewardstage;

    private void Start()
    {
        SetStage();
        if (PlayerPrefs.GetInt(firstLoginKey, 0) == 0)
        {
            firstLoginWindow.Open();
            // The flag is saved right after opening, so the window appears only on the first run.
            PlayerPrefs.SetInt(firstLoginKey, 1);
        }
    }

    private void SetStage()
    {
        List<Mst_Stage> mst_Stage = ORMAccessMst.instance.GetMstStageList_Category(selectCategory);
        // Counts the cards actually laid out, so stages hidden by the filter leave no gap in the
        // grid.
        int StageSize = 0;
        // Hides the whole pool first, so cards left over from a longer earlier list stay hidden.
        for (int i = 0; i < stageBaseList.Count; i++)
        {
            stageBaseList[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < mst_Stage.Count; i++)
        {
            
            User_Stage user_Stage = ORMAccess.instance.GetUserStage(mst_Stage[i].id);
            //作った画像のみ表示
            if (selectmadeFlag)
            {
                //ステージが取得できない場合は選別できない
                if (user_Stage == null || (user_Stage.progress != (int)ProgressType.Challenge && user_Stage.progress != (int)ProgressType.Clear))
                {
                    // A filtered stage hides its card, if it has one, and gets no new card.
                    if (stageBaseList.Count >= i+1)
                    {
                        stageBaseList[i].gameObject.SetActive(false);
                    }
                    continue;
                }
            }
            

            //stageBaseの数より表示画像が少ない場合は既存を使い回す
            if (stageBaseList.Count >= i + 1)
            {
                stageBaseList[i].gameObject.SetActive(true);
                string assetName = mst_Stage[i].texture_name;

                stageBaseList[i].transform.parent = stagebase.transform.parent;
                stageBaseList[i].transform.localScale = Vector3.one;
                stageBaseList[i].stageName = assetName;
                stageBaseList[i].stageId = mst_Stage[i].id;
                stageBaseList[i].locktype = (LockType)mst_Stage[i].lock_type;
                stageBaseList[i].lockvalue = mst_Stage[i].lock_value;
                stageBaseList[i].stageCategory = mst_Stage[i].category_id;
                // Lock frame sprite names are built from the lock type number; ClearAll uses the
                // same frame_3 sprite as ClearCategory, as on a new card (frame_4 is the clear frame).
                stageBaseList[i].lockSprite.spriteName = "frame_" + (mst_Stage[i].lock_type == (int)LockType.ClearAll ? (int)LockType.ClearCategory : mst_Stage[i].lock_type);

                // Progress overrides the lock frame in this order: Clear shows frame_4; any lock
                // already opened shows its _2 variant; a met clear-count requirement shows
                // frame_3_2.
                if (user_Stage != null)
                {
                    if (user_Stage.progress == (int)ProgressType.Clear)
                    {
                        stageBaseList[i].lockSprite.spriteName = "frame_4";
                    }
                    else if (mst_Stage[i].lock_type > 0 && user_Stage.progress != (int)ProgressType.None)
                    {
                        stageBaseList[i].lockSprite.spriteName = "frame_" + mst_Stage[i].lock_type + "_2";
                    }
                    else if (mst_Stage[i].lock_type == (int)LockType.ClearCategory && mst_Stage[i].lock_value <= ORMAccess.instance.GetUserStageCrearCount_Category(mst_Stage[i].category_id))
                    {
                        stageBaseList[i].lockSprite.spriteName = "frame_3_2";
                    }
                    else if (mst_Stage[i].lock_type == (int)LockType.ClearAll && mst_Stage[i].lock_value <= ORMAccess.instance.GetUserStageCrearCount_All())
                    {
                        stageBaseList[i].lockSprite.spriteName = "frame_3_2";
                    } 
                }

                // The master image is stored as a TextAsset and converted with point filtering.
                // The material is instanced per card, so each card shows its own texture.
                TextAsset textAsset = Resources.Load(assetName, typeof(TextAsset)) as TextAsset;
                if (textAsset != null)
                {
                    Texture2D texture = Cross.TextureCustom.ToTexture2D(textAsset, FilterMode.Point);

                    Material mat = Instantiate(monochromeMaterial);
                    mat.mainTexture = texture;
                    stageBaseList[i].monochroRemderer.GetComponent<Renderer>().sharedMaterial = mat;
                    gameObject.SetActive(true);

                    spriteSizeX = texture.width;
                    spriteSizeY = texture.height;
                }

                Color[] buffer;
                Texture2D screenTexture;
                try
                {
                    // The player's saved image for this stage, resized to the master size if
                    // needed. A missing file makes the read throw, which the catch below handles.
                    screenTexture = ReadPng(Application.temporaryCachePath + "/make_" + assetName + ".png");
                    if (screenTexture.width != spriteSizeX || screenTexture.height != spriteSizeY)
                    {
                        TextureScale.Point(screenTexture, spriteSizeX, spriteSizeY);
                    }
                    buffer = screenTexture.GetPixels();
                }
                catch (Exception)
                {
                    //まだ作ってない
                    textAsset = Resources.Load("none", typeof(TextAsset)) as TextAsset;
                    if (textAsset != null)
                    {
                        screenTexture = Cross.TextureCustom.ToTexture2D(textAsset, FilterMode.Point);
                    }
                    //画像がなかった場合は白紙
                    else
                    {
                        screenTexture = new Texture2D(spriteSizeX, spriteSizeY, TextureFormat.RGBA32, false);
                        buffer = screenTexture.GetPixels();
                        for (int f = 0; f < screenTexture.GetPixels().Length; f++)
                        {
                            buffer[f] = Color.clear;
                        }
                        screenTexture.SetPixels(buffer);
                        screenTexture.filterMode = FilterMode.Point;
                    }
                }
                stageBaseList[i].makeRenderer.GetComponent<Renderer>().material.mainTexture = screenTexture;
                screenTexture.Apply();

                Vector3 pos = stagebase.transform.localPosition;
                // Two-column grid with 220-unit spacing; e.g. the fourth shown card (StageSize 3)
                // goes 220 right and 220 down from the template.
                pos.x += StageSize % 2 * 220;
                pos.y -= StageSize / 2 * 220;
                StageSize++;
                stageBaseList[i].transform.localPosition = pos;
            }

            //配列数より足りない場合は生成する
            else
            {
                string assetName = mst_Stage[i].texture_name;
                // New cards are cloned from the template, so they start with its renderers and
                // lock sprite.
                StageBase stage = Instantiate(stagebase.gameObject).GetComponent<StageBase>();
                // The template is switched off after the first build, so a later clone starts hidden.
                stage.gameObject.SetActive(true);

                stage.transform.parent = stagebase.transform.parent;
                stage.transform.localScale = Vector3.one;
                stage.stageName = assetName;
                stage.stageId = mst_Stage[i].id;
                stage.locktype = (LockType)mst_Stage[i].lock_type;
                stage.lockvalue = mst_Stage[i].lock_value;
                stage.stageCategory = mst_Stage[i].category_id;
                if (mst_Stage[i].lock_type == (int)LockType.ClearAll)
                {
                    stage.lockSprite.spriteName = "frame_3";
                }
                else
                {
                    stage.lockSprite.spriteName = "frame_" + mst_Stage[i].lock_type;
                }

                if (user_Stage != null)
                {
                    if (user_Stage.progress == (int)ProgressType.Clear)
                    {
                        stage.lockSprite.spriteName = "frame_4";
                    }
                    else if (mst_Stage[i].lock_type > 0 && user_Stage.progress != (int)ProgressType.None)
                    {
                        stage.lockSprite.spriteName = "frame_" + mst_Stage[i].lock_type + "_2";
                    }
                    else if (mst_Stage[i].lock_type == (int)LockType.ClearCategory && mst_Stage[i].lock_value <= ORMAccess.instance.GetUserStageCrearCount_Category(mst_Stage[i].category_id))
                    {
                        stage.lockSprite.spriteName = "frame_3_2";
                    }
                    else if (mst_Stage[i].lock_type == (int)LockType.ClearAll && mst_Stage[i].lock_value <= ORMAccess.instance.GetUserStageCrearCount_All())
                    {
                        stage.lockSprite.spriteName = "frame_3_2";
                    } 
                }


                TextAsset textAsset = Resources.Load(assetName, typeof(TextAsset)) as TextAsset;
                if (textAsset != null)
                {
                    Texture2D texture = Cross.TextureCustom.ToTexture2D(textAsset, FilterMode.Point);

                    Material mat = Instantiate(monochromeMaterial);
                    mat.mainTexture = texture;
                    stage.monochroRemderer.GetComponent<Renderer>().sharedMaterial = mat;
                    gameObject.SetActive(true);

                    spriteSizeX = texture.width;
                    spriteSizeY = texture.height;
                }
                Color[] buffer;
                Texture2D screenTexture;
                try
                {
                    screenTexture = ReadPng(Application.temporaryCachePath + "/make_" + assetName + ".png");
                    if (screenTexture.width != spriteSizeX || screenTexture.height != spriteSizeY)
                    {
                        TextureScale.Point(screenTexture, spriteSizeX, spriteSizeY);
                    }
                    buffer = screenTexture.GetPixels();
                }
                catch (Exception)
                {
                    textAsset = Resources.Load("none", typeof(TextAsset)) as TextAsset;
                    if (textAsset != null)
                    {
                        screenTexture = Cross.TextureCustom.ToTexture2D(textAsset, FilterMode.Point);
                    }
                    //画像がなかった場合は白紙
                    else
                    {
                        screenTexture = new Texture2D(spriteSizeX, spriteSizeY, TextureFormat.RGBA32, false);
                        buffer = screenTexture.GetPixels();
                        for (int f = 0; f < screenTexture.GetPixels().Length; f++)
                        {
                            buffer[f] = Color.clear;
                        }
                        screenTexture.SetPixels(buffer);
                        screenTexture.filterMode = FilterMode.Point;
                    }
                }
                stage.makeRenderer.GetComponent<Renderer>().material.mainTexture = screenTexture;
                screenTexture.Apply();

                Vector3 pos = stagebase.transform.localPosition;
                pos.x += StageSize % 2 * 220;
                pos.y -= StageSize / 2 * 220;
                stage.transform.localPosition = pos;

                stageBaseList.Add(stage);
                StageSize++;
            }
        }
        // The template is never a listed card, so it stays hidden after every build.
        stagebase.gameObject.SetActive(false);
        // Springs the scroll panel back to its origin with strength 8, so a rebuilt list starts at
        // the top.
        SpringPanel.Begin(springPanel.gameObject, Vector3.zero, 8f);
    }

    private byte[] ReadPngFile(string path)
    {

        // Reads the whole file into memory; a missing path throws here, which SetStage relies on
        // to detect an unmade image.
        FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);

        BinaryReader bin = new BinaryReader(fileStream);
        byte[] values = bin.ReadBytes((int)bin.BaseStream.Length);

        bin.Close();

        return values;
    }

    public Texture2D ReadPng(string path)
    {
        // File binary to bytes.
        var fileData = ReadPngFile(path);

        // Read File Width and Height.
        int pos = 16;
        int width = 0;
        for (int i = 0; i < 4; i++)
        {
            width = width * 256 + fileData[pos++];
        }
        int height = 0;
        for (int i = 0; i < 4; i++)
        {
            height = height * 256 + fileData[pos++];
        }

        // Create Texture.
        // Use the width and height of the loaded file.
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;
        // Binary conversion to create a Texture2D from bytes
        // Image proportions will be ignored
        texture.LoadImage(fileData);
        return texture;
    }

    public void OpenLockTimerWindow(StageBase stage)
    {
        stageID = stage.stageId;
        lockvalue = stage.lockvalue;
        // Only one stage can be timer-unlocked at a time; an id above 0 means an unlock is already
        // running.
        if (MainManager.instance.unlockingStageId > 0)
        {
            if (MainManager.instance.unlockingStageId == stage.stageId)
            {
                timerErrorWindow.label.text = MainManager.set_Language_Japanese ? "現在このステージを開放中です。\n\n開放までしばらくお待ちください。" : "We are currently opening this stage.\n\nPlease wait for a while until it opens.";
                timerErrorWindow.Open();
            }
            else
            {
                timerErrorWindow.label.text = MainManager.set_Language_Japanese ? "現在ほかのステージを開放中です。\n\n1度に開放できるのは1つだけです。" : "We are currently opening other stages.\n\nOnly one can be opened at a time.";
                timerErrorWindow.Open();
            }
        }
        else
        {
            timerWindow.label.text = MainManager.set_Language_Japanese ? "後にプレイすることができます。\n\n一度に開放できるのは一つまでです。\n開放しますか？" : "You can play by passing this time.\nOnly one can be opened at a time. \n\n\nDo you want to open it?";
            timerWindow.Open();
        }
    }

    /// <summary>
    /// With buttomFlag set, category 1 switches the made-only filter on and any other value
    /// switches it off. Turning it on also resets the category to 0. The grid is rebuilt only when
    /// the filter or category actually changes.
    /// </summary>
    public void ChangeCategory(int category, bool buttomFlag)
    {
        //下ボタンだったら選択初期化(ただし作成したボタンが重ならない場合のみ)
        if (buttomFlag)
        {
            if (selectmadeFlag != (category == 1))
            {
                selectmadeFlag = category == 1;

                if (selectmadeFlag)
                {
                    selectCategory = 0;
                }

                SetStage();
            }
        }
        else if (selectCategory != category)
        {
            selectCategory = category;

            SetStage();
        }   
    }

    public void StartTimer()
    {
        MainManager.instance.unlockingStageId = stageID;
        // lockvalue is in minutes; e.g. 30 gives 1800 seconds, which StageBase shows as 00:30:00.
        MainManager.instance.unlockTimer = lockvalue * 60;
        
        timerWindow.Close();
    }

    public void OpenLockRewardWindow(StageBase stage)
    {
        rewardstage = stage;
        stageID = stage.stageId;

        rewardWindow.label.text = MainManager.set_Language_Japanese ? "動画視聴でロックを\n解除できます。\n\n\n視聴しますか？" : "You can unlock by watching movies. \n\nWould you like to watch it?";
        rewardWindow.Open();
    }

    private void ShowReward()
    {
        // OpenLockReward is passed as the callback to run once the ad has been shown.
        AdVideo.instance.ShowAd(OpenLockReward);        
    }

    private void OpenLockReward()
    {
        User_Stage user_Stage = ORMAccess.instance.GetUserStage(stageID);
        // Without a record, a new one is inserted using the master category, with progress Open
        // and a trailing 0. Otherwise only the progress is changed.
        if (user_Stage == null)
        {
            Mst_Stage mst_stage = ORMAccessMst.instance.GetMstStage(stageID);
            ORMAccess.instance.InsertUserStage(stageID, mst_stage.category_id, ProgressType.Open, 0);
        }
        else
        {
            ORMAccess.instance.UpdateUserStageProgress(stageID, ProgressType.Open);
        }
        // Re-running the card's click now finds Open progress, so the lock passes and the stage
        // loads.
        rewardstage.OnClick();
        rewardWindow.Close();
    }

    public void OpenLockErrorCategoryWindow(int lockValue, int currentValue)
    {
        // Shows how many clears remain; e.g. lockValue 5 and currentValue 3 give 2.
        stageErrorWindow.label.text = MainManager.set_Language_Japanese ? "同じカテゴリ内で\nあと" + (lockValue - currentValue) + "つ完成させると\n開放されます。" : "Completion of " + (lockValue - currentValue) + " more within this same category will be released";
        stageErrorWindow.Open();
    }

    public void OpenLockErrorAllWindow(int lockValue, int currentValue)
    {
        // Same count as the category window, but against clears across all stages.
        stageErrorWindow.label.text = MainManager.set_Language_Japanese ? "あと" + (lockValue - currentValue) + "つ完成させると\n開放されます。" : "Completion of " + (lockValue - currentValue) + " more will be released";
        stageErrorWindow.Open();
    }



}
