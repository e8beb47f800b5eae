/*
 * Keeps one rewarded video preloaded and runs a caller's action after the user earns the reward.
 * Start waits three seconds, sets the static instance and issues the first load, so instance is
 * null until then. OnAdLoaded marks the ad ready, ShowAd plays it and stores the action, and
 * OnAdClosed starts the next load. The reward callback only sets a flag; Update runs the stored
 * action on a later frame and clears it, so it runs once per reward.
 */
using System; 
using System.Collections;
using UnityEngine;
using JALNEDOR.Ad;

/// <summary>
/// 動画広告制御
/// </summary>
public class AdVideo : AdEventBase
{
     public static AdVideo instance;
     [SerializeField]
     protected AdLauncher adLancher;
     [HideInInspector]
     public bool adReady = false;
     bool init = false;

     Action adRewardAction;
     [HideInInspector]
     public bool load = false;
     bool adReward = false;

     private IEnumerator Start()
     {
          yield return new WaitForSeconds( 3.0f );
          init = true;
          instance = this;
          LoadAd();
     }

     private void Update()
     {


          if( adReward && adRewardAction != null )
          {
               adReward = false;
               adRewardAction();
               adRewardAction = null;
          }
     }

     /// <summary>
     /// 広告の読み込み
     /// </summary>
     public void LoadAd()
     {
          // Loads requested before Start's wait ends are dropped, and Start then issues the load
          // itself.
          if( !init )
          {
               return;
          }
          adReady = false;
          load = true;
          adLancher.LoadAd();

     }

     /// <summary>
     /// 広告の表示
     /// </summary>
     /// <param name="adRewardAction">動画再生後の処理</param>
     public void ShowAd( Action adRewardAction )
     {
          // If no ad is ready, the call is ignored and the action is never run.
          if( !adReady )
          {
               return;
          }
          adLancher.ShowAd();
          this.adRewardAction = null;
          this.adRewardAction = adRewardAction;
     }

     //動画広告 広告読込完了
     public override void OnAdLoaded( params object[] args )
     {
          Debug.Log( "AdVideo:OnAdLoaded" );
          adReady = true;
     }
     //動画広告 広告読込失敗
     public override void OnAdFailedToLoad( params object[] args )
     {
          adReady = false;
          load = false;
     }
     //動画広告 広告表示
     public override void OnAdOpening( params object[] args )
     {
     }
     //動画広告 広告閉じる
     public override void OnAdClosed( params object[] args )
     {
          adReady = false;
          load = false;
          LoadAd();
     }
     //動画広告 次の画面
     public override void OnAdLeavingApplication( params object[] args )
     {
     }
     //動画広告 広告リワード
     public override void OnAdRewarded( params object[] args )
     {
          adReward = true;
     }
}
