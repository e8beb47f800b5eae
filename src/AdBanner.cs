/*
 * Loads a banner ad once, three seconds after the object starts, and shows it as soon as the
 * launcher reports it loaded. The other ad callbacks do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALNEDOR.Ad;

public class AdBanner : AdEventBase
{
    [SerializeField]
    private AdLauncher adLauncher;

    /// <summary>
    /// Set when a load is scheduled and cleared only by CloseAd, so BannerShow starts at most one
    /// load until the banner is closed.
    /// </summary>
    private bool adPlay = false;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine( BannerShow() );
    }
    public IEnumerator BannerShow()
    {
        if( !adPlay )
        {
            adPlay = true;
            yield return new WaitForSeconds( 3.0f );//広告が落ちてくるので
            adLauncher.LoadAd();
        }
    }

    public override void OnAdLoaded( params object[] args )
    {
        adLauncher.ShowAd();
    }

    public override void OnAdFailedToLoad( params object[] args )
    {

    }

    public override void OnAdOpening( params object[] args )
    {

    }

    public override void OnAdClosed( params object[] args )
    {

    }

    public override void OnAdLeavingApplication( params object[] args )
    {

    }

    public override void OnAdRewarded( params object[] args )
    {

    }
    /// <summary>
    /// 広告クローズ
    /// </summary>
    public void CloseAd()
    {
        adPlay = false;
        adLauncher.CloseAd();
    }
}
