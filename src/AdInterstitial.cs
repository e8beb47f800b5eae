/*
 * Shows an interstitial ad on request. Show waits one second, asks the launcher to load, and
 * displays a loading window while the request is pending. The load callback closes that window and
 * shows the ad; the failure, close, leave and reward callbacks also close it, and failure or close
 * re-arms Show. Opening the ad sends an action-log request carrying the user's id and the
 * launcher's spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using JALNEDOR.Ad;

public class AdInterstitial : AdEventBase
{
     [SerializeField]
     private AdLauncher adLauncher;
     private bool adPlay = false;

     /// <summary>
     /// インターステージ広告表示
     /// </summary>
     public void Show()
     {
          StartCoroutine( InterStitialShow() );
     }
     private IEnumerator InterStitialShow()
     {
          // adPlay blocks overlapping interstitials until the ad closes, its load fails or CloseAd is
          // called.
          if( !adPlay )
          {
               adPlay = true;
               // The delay starts after adPlay is set, so a second Show during the wait is
               // ignored.
               yield return new WaitForSeconds( 1.0f );
               // The loading window opens only if the load request started. Every callback below
               // closes it. A refused request re-arms Show, as no callback follows.
               if( adLauncher.LoadAd() )
               {
                    MainManager.instance.LoadWindowOpen();
               }
               else
               {
                    adPlay = false;
               }
          }
     }

     public override void OnAdLoaded( params object[] args )
     {
          MainManager.instance.LoadWindowClose();
          adLauncher.ShowAd();
     }

     public override void OnAdFailedToLoad( params object[] args )
     {
          MainManager.instance.LoadWindowClose();
          adPlay = false;
     }

     public override void OnAdOpening( params object[] args )
     {
          // Logs the ad opening with category_type -1 and the launcher's spot as action_state01,
          // with every other state field zero or empty. The request is started and its result is
          // not read here.
          new JALNEDOR.Json2.JsonController( "https://log-server.example/ColorNumber/History/InsertLogAction",
                         "generate_id", MainManager.instance.user.GenerateId,
                         "category_type", "-1",
                         "action_state01", adLauncher._spot.ToString(), 
                         "action_state02", "0",
                         "action_state03", "0",
                         "user_state01", "0",
                         "user_state02", "0",
                         "user_state03", "0",
                         "user_state04", "0",
                         "string_value01", string.Empty,
                         "string_value02", string.Empty ).Start();
     }

     public override void OnAdClosed( params object[] args )
     {
          MainManager.instance.LoadWindowClose();
          adPlay = false;
     }

     public override void OnAdLeavingApplication( params object[] args )
     {
          MainManager.instance.LoadWindowClose();
     }

     public override void OnAdRewarded( params object[] args )
     {
          MainManager.instance.LoadWindowClose();
     }

     /// <summary>
     /// Re-arms Show at once and tells the launcher to close the ad, without waiting for
     /// OnAdClosed.
     /// </summary>
     public void CloseAd()
     {
          adPlay = false;
          adLauncher.CloseAd();
     }
}
