// Stands in for the AdMob Android plugin (res://admob-lib/admob.gd), with its GDScript names. No ad
// network is reached: an ad loads once the plugin is in the tree and asked to load, a shown ad
// must load again, and showing one that is not loaded does nothing.
namespace Godot.Plugins
{
    public class AdMob : Node
    {
        private bool InterstitialLoaded, RewardedLoaded;

        public bool BannerShown { get; private set; }

        public void load_banner()
        {
            BannerShown |= IsInsideTree();
        }

        public void hide_banner()
        {
            BannerShown = false;
        }

        public void load_interstitial()
        {
            InterstitialLoaded |= IsInsideTree();
        }

        public void load_rewarded_video()
        {
            RewardedLoaded |= IsInsideTree();
        }

        public bool is_rewarded_video_loaded()
        {
            return RewardedLoaded;
        }

        public void show_interstitial()
        {
            if (!InterstitialLoaded)
                return;
            InterstitialLoaded = false;
            GD.Print("AdMob stand-in: interstitial shown and closed");
            EmitSignal("interstitial_closed");
        }

        public void show_rewarded_video()
        {
            if (!RewardedLoaded)
                return;
            RewardedLoaded = false;
            GD.Print("AdMob stand-in: rewarded video played to the end");
            EmitSignal("rewarded", "coins", 1);
            EmitSignal("rewarded_video_closed");
        }
    }
}
