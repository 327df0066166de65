using TalreTra.Utils;
using Godot;

namespace AsteroShoot.Scenes.Singletons
{
    /// <summary>
    /// AdMob wrapper. Like UnityAds, it holds interstitials back for AdsTimeCap seconds after one
    /// closes.
    /// </summary>
    public class Ads : Node
    {
        /// <summary>
        /// Starts true so the first interstitial can show without waiting.
        /// </summary>
        private static bool AdsBetweenCompleted = true;

        public static bool IsRewardedRedeemed;
        public static Node AdmobAds;

        private GodotTimer AdsBetweenTimer;

        public override void _Ready()
        {
            this.AdsBetweenTimer = new GodotTimer(GameSettings.AdsTimeCap * 1000, this);
            this.AdsBetweenTimer.Elapsed += () => { AdsBetweenCompleted = true; };
            this.GetNode("/root/Globals").Connect("ConsentResult", this, nameof(this.OnConsent));
            AdmobAds = (Node) Globals.AdmobClass.New();
            AdmobAds.Connect("rewarded", this, nameof(this.OnReward));
            AdmobAds.Connect("rewarded_video_closed", this, nameof(this.OnRewardedClosed));
            AdmobAds.Connect("interstitial_closed", this, nameof(this.OnInterstitialClosed));
            AdmobAds.Set("banner_id", GameSettings.AdmobBannerId);
            AdmobAds.Set("interstitial_id", GameSettings.AdmobInterstitialId);
            AdmobAds.Set("rewarded_id", GameSettings.AdmobRewardedId);
        }

        private void OnConsent(bool result)
        {
            // The plugin joins the tree once a consent result arrives; the answer decides whether
            // its ads are personalized.
            AdmobAds.Set("is_personalized", result);
            this.AddChild(AdmobAds);
            AdmobAds.Call("load_interstitial");
            AdmobAds.Call("load_rewarded_video");
        }

        public static void LoadBanner()
        {
            AdmobAds.Call("load_banner");
        }

        public static void HideBanner()
        {
            AdmobAds.Call("hide_banner");
        }

        public static bool IsRewardedLoaded()
        {
            return (bool) AdmobAds.Call("is_rewarded_video_loaded");
        }

        public static void ShowInterstitial()
        {
            // During the time cap the request is dropped, not queued.
            if (!AdsBetweenCompleted) return;
            AdmobAds.Call("show_interstitial");
        }

        public static void ShowRewarded()
        {
            AdmobAds.Call("show_rewarded_video");
        }

        private void OnReward(string currency, int amount)
        {
            IsRewardedRedeemed = true;
        }

        private void OnRewardedClosed()
        {
            // A shown video must load again before the next offer.
            AdmobAds.Call("load_rewarded_video");
        }

        private void OnInterstitialClosed()
        {
            AdsBetweenCompleted = false;
            this.AdsBetweenTimer.Start();
            AdmobAds.Call("load_interstitial");
        }
    }
}
