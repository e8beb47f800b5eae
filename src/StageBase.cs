/*
 * Handles one stage card on the select screen. A click checks the stage's lock against the
 * player's saved progress. If the lock still holds, it opens the matching window on the select
 * manager and stops. Otherwise it stores the chosen stage in GameManager's static fields, shows an
 * interstitial and loads the Game scene. Each frame the card shows a countdown while its stage is
 * the one MainManager is unlocking by timer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StageBase : MonoBehaviour
{
    public StageSelectManager stageselectManager;

    public GameObject makeRenderer;
    public GameObject monochroRemderer;
    [HideInInspector]
    public string stageName;
    public UISprite lockSprite;
    public int stageId;
    public int stageCategory;
    public StageSelectManager.LockType locktype;
    public int lockvalue;

    [SerializeField]
    private UILabel timerLabel;
    [SerializeField]
    private GameObject timerObj;

    public void OnClick()
    {
        // A null record means the player has no saved progress for this stage; the lock checks and
        // the interstitial choice below treat it like never opened.
        User_Stage user_Stage = ORMAccess.instance.GetUserStage(stageId);
        MainManager.instance.PlaySound(MainManager.SoundType.Button);
        // Timer and RewardVideo locks hold only while there is no record or progress is None; any
        // other progress falls through to loading the stage.
        if (locktype == StageSelectManager.LockType.Timer)
        {
            if (user_Stage == null || user_Stage.progress == (int)StageSelectManager.ProgressType.None)
            {
                stageselectManager.OpenLockTimerWindow(this);
                return;
            }
        }
        else if (locktype == StageSelectManager.LockType.RewardVideo)
        {
            if (user_Stage == null || user_Stage.progress == (int)StageSelectManager.ProgressType.None)
            {
                stageselectManager.OpenLockRewardWindow(this);
                return;
            }
        }

        else if (locktype == StageSelectManager.LockType.ClearCategory)
        {
            int count = ORMAccess.instance.GetUserStageCrearCount_Category(stageCategory);

            // Count-based locks compare clears with lockvalue; e.g. lockvalue 5 with 3 clears
            // opens the error window, which works out that 2 more are needed.
            if (count < lockvalue)
            {
                stageselectManager.OpenLockErrorCategoryWindow(lockvalue, count);
                return;
            }
        }
        else if (locktype == StageSelectManager.LockType.ClearAll)
        {
            int count = ORMAccess.instance.GetUserStageCrearCount_All();
            if (count < lockvalue)
            {
                stageselectManager.OpenLockErrorAllWindow(lockvalue, count);
                return;
            }
        }
        
        // These static fields are set before the scene load, so the Game scene can read which
        // stage was picked.
        GameManager.spriteName = stageName;
        GameManager.stageID = stageId;
        if (user_Stage != null)
        {
            // Only Challenge progress uses the continue interstitial; every other progress, and a
            // missing record, uses the first-stage one.
            if (user_Stage.progress == (int)StageSelectManager.ProgressType.Challenge)
            {
                MainManager.instance.stageContinueInterstirial.Show();
            }
            else
            {
                MainManager.instance.firstStageInterstirial.Show();
            }
        }
        else
        {
            MainManager.instance.firstStageInterstirial.Show();
        }
        SceneManager.LoadSceneAsync("Game");
    }

    void Update()
    {
        if (MainManager.instance.unlockingStageId == stageId)
        {
            timerObj.SetActive(true);
            int time = (int)MainManager.instance.unlockTimer;
            // Splits seconds into hh:mm:ss; e.g. 3725 gives 01:02:05. Hours are taken modulo 60,
            // so they wrap after 59.
            timerLabel.text = ((time / 60 / 60) % 60).ToString("00") + ":" + ((time / 60) % 60).ToString("00") + ":" + (time % 60).ToString("00");
        }
        else
        {
            timerObj.SetActive(false);
        }
    }
}
