/*
 * Wraps a native ads node created from GameSettings.UnityClassAPI and exposes static methods that
 * forward calls to it by name. _Ready creates the node, connects its rewarded and
 * interstitial_closed signals, and sets the ad ids. The node is added to the scene tree only when
 * Globals emits ConsentResult. After each closed interstitial, ShowInterstitial is blocked until a
 * one-shot cap timer elapses. A completed rewarded ad is reported through IsRewardedRedeemed,
 * which this class only ever sets to true.
 */
using TalreTra.Utils;
using Godot;

namespace AsteroShoot.Scenes.Singletons
{
    public class UnityAds : Node
    {
        private const string GameId = "YOUR_UNITY_GAME_ID";
        private const string InterstitialId = "Interstitial_Android";
        private const string RewardedId = "Rewarded_Android";
        private const string BannerId = "Banner_Android";
        private const bool IsBannerOnTop = false;

        /// <summary>
        /// Starts true so the first interstitial can show before any has been closed.
        /// </summary>
        private static bool AdsBetweenCompleted = true;

        public static bool IsRewardedRedeemed;
        public static Node UnityApi;

        private GodotTimer AdsBetweenTimer;

        public override void _Ready()
        {
            // The cap from GameSettings is multiplied by 1000 for the timer; for example, a cap of
            // 60 gives 60000.
            this.AdsBetweenTimer = new GodotTimer(GameSettings.AdsTimeCap * 1000, this);
            this.GetNode("/root/Globals").Connect("ConsentResult", this, nameof(this.OnConsent));
            UnityApi = (Node) GameSettings.UnityClassAPI.New();
            UnityApi.Connect("rewarded", this, nameof(this.OnReward));
            UnityApi.Connect("interstitial_closed", this, nameof(this.OnInterstitialClosed));
            this.SetIds();
        }

        private void SetIds()
        {
            UnityApi.Set("_game_id", GameId);
            UnityApi.Set("_interstitial_id", InterstitialId);
            UnityApi.Set("_rewarded_id", RewardedId);
            UnityApi.Set("_banner_id", BannerId);
            UnityApi.Set("_banner_on_top", IsBannerOnTop);
        }

        /// <summary>
        /// The consent value is ignored. The API node joins the tree whatever the result, and the
        /// cap timer's handler is hooked up only at this point.
        /// </summary>
        private void OnConsent(bool result)
        {
            this.AddChild(UnityApi);

            this.SetAdsBetweenTimer();
        }

        public static void LoadBanner()
        {
            UnityApi.Call("load_banner");
        }

        public static bool IsInterstitialLoaded()
        {
            return (bool) UnityApi.Call("is_ad_loaded", InterstitialId);
        }

        public static bool IsRewardedLoaded()
        {
            return (bool) UnityApi.Call("is_ad_loaded", RewardedId);
        }

        public static void ShowBanner()
        {
            UnityApi.Call("show_banner");
        }

        public static void HideBanner()
        {
            UnityApi.Call("hide_banner");
        }

        public static void ShowInterstitial()
        {
            // Silently does nothing while the cap timer from the last closed interstitial is still
            // running.
            if (!AdsBetweenCompleted) return;
            UnityApi.Call("show_interstitial");
        }

        public static void ShowRewarded()
        {
            UnityApi.Call("show_rewarded");
        }

        private void OnReward()
        {
            GD.Print("rewarded callback");
            IsRewardedRedeemed = true;
        }

        private void OnInterstitialClosed()
        {
            GD.Print("interstitial callback");
            // Closing an interstitial starts the cooldown during which ShowInterstitial is
            // skipped.
            AdsBetweenCompleted = false;
            this.AdsBetweenTimer.Start();
        }

        private void SetAdsBetweenTimer()
        {
            // Runs once per start because AutoReset is false, so each closed interstitial reopens
            // the gate exactly once.
            this.AdsBetweenTimer.Elapsed += () => { AdsBetweenCompleted = true; };
            this.AdsBetweenTimer.AutoReset = false;
        }
    }
}
