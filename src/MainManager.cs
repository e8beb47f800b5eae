/*
 * Holds state that lasts across scenes: the static instance, the settings, sound playback, the
 * loading window, the ad interstitials and a countdown that unlocks one stage. Awake publishes the
 * instance and keeps its object through scene loads. Update counts down unlockTimer while
 * unlockingStageId is positive. At zero it records the stage as Open through ORMAccess, inserting
 * a row with the master category when the player has none yet.
 */
using UnityEngine;

/// <summary>
/// シーンをまたいで残る管理クラス
/// </summary>
public class MainManager : MonoBehaviour
{
     public static MainManager instance;
     /// <summary>
     /// 設定：バイブ
     /// </summary>
     public static bool set_Vibration = true;
     /// <summary>
     /// 設定：日本語
     /// </summary>
     public static bool set_Language_Japanese = Utility.Japanese;

     public enum SoundType
     {
          Button,
          Draw,
          Clear,
     }

     public user user = new user();
     /// <summary>
     /// 効果音
     /// </summary>
     [SerializeField]
     private AudioSource audioSource;
     /// <summary>
     /// SoundType順のクリップ
     /// </summary>
     [SerializeField]
     private AudioClip[] soundClips;
     /// <summary>
     /// ロード中ウィンドウ
     /// </summary>
     [SerializeField]
     private Window loadWindow;
     /// <summary>
     /// 評価ウィンドウ
     /// </summary>
     public Window evaluation;
     public AdInterstitial firstStageInterstirial;
     public AdInterstitial stageContinueInterstirial;
     public AdInterstitial stageOutInterstirial;
     public AdInterstitial stageClearInterstirial;
     public AdInterstitial stageReplayInterstirial;
     /// <summary>
     /// タイマー開放中のステージ（0は開放中なし）
     /// </summary>
     public int unlockingStageId = 0;
     /// <summary>
     /// 開放までの残り秒数
     /// </summary>
     public float unlockTimer = 0;

     private void Awake()
     {
          instance = this;
          DontDestroyOnLoad( gameObject );
     }

     private void Update()
     {
          // An id of zero or below means no stage is unlocking, and the timer is left alone.
          if( unlockingStageId <= 0 )
          {
               return;
          }
          // For example, a timer of 60 loses one frame's deltaTime each frame and reaches zero
          // after 60 seconds of play.
          unlockTimer -= Time.deltaTime;
          if( unlockTimer > 0 )
          {
               return;
          }
          //タイマー終了で開放
          if( ORMAccess.instance.GetUserStage( unlockingStageId ) == null )
          {
               Mst_Stage mS = ORMAccessMst.instance.GetMstStage( unlockingStageId );
               ORMAccess.instance.InsertUserStage( unlockingStageId, mS.category_id, StageSelectManager.ProgressType.Open, 0 );
          }
          else
          {
               ORMAccess.instance.UpdateUserStageProgress( unlockingStageId, StageSelectManager.ProgressType.Open );
          }
          // Both values are reset so the unlock runs only once.
          unlockingStageId = 0;
          unlockTimer = 0;
     }

     public void PlaySound( SoundType type )
     {
          // The clip index is the enum's value, so Draw plays soundClips[1].
          audioSource.PlayOneShot( soundClips[ ( int )type ] );
     }

     public void LoadWindowOpen()
     {
          loadWindow.Open();
     }

     public void LoadWindowClose()
     {
          loadWindow.Close();
     }
}
