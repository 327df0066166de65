// Stands in for the Unity Ads Android plugin (res://unity-ads-lib/unity_ads.gd), with its GDScript
// names. No ad network is reached: its ads load when it joins the tree and again after each show,
// and showing one that is not loaded does nothing.
using System.Collections.Generic;

namespace Godot.Plugins
{
    public class UnityAdsPlugin : Node
    {
        private readonly HashSet<object> Loaded = new HashSet<object>();

        public bool BannerShown { get; private set; }

        public override void _Ready()
        {
            Loaded.Add(Get("_interstitial_id"));
            Loaded.Add(Get("_rewarded_id"));
        }

        public void load_banner()
        {
            BannerShown = true;
        }

        public void show_banner()
        {
            BannerShown = true;
        }

        public void hide_banner()
        {
            BannerShown = false;
        }

        public bool is_ad_loaded(string id)
        {
            return Loaded.Contains(id);
        }

        public void show_interstitial()
        {
            if (!Loaded.Contains(Get("_interstitial_id")))
                return;
            GD.Print("Unity Ads stand-in: interstitial shown and closed");
            EmitSignal("interstitial_closed");
        }

        public void show_rewarded()
        {
            if (!Loaded.Contains(Get("_rewarded_id")))
                return;
            GD.Print("Unity Ads stand-in: rewarded video played to the end");
            EmitSignal("rewarded");
        }
    }
}
