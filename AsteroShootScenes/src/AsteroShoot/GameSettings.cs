/*
 * Loads the game resource pack, copies this class's private verification key and purchase code
 * into the base settings class's static fields, then runs the base _Ready; the rest are constant
 * ad, game and notification identifiers.
 */
using Godot;
using TalreTra.Utils;

namespace AsteroShoot;

public class GameSettings : TalreTra.Utils.GameSettings
{
    private static string VerificationKey = "VERIFICATION_KEY_PLACEHOLDER";
    private static string PurchaseCode = "PURCHASE_CODE_PLACEHOLDER";

    public const string AdmobAppId = "ADMOB_APP_ID_PLACEHOLDER";
    public const string AdmobInterstitialId = "ADMOB_INTERSTITIAL_ID_PLACEHOLDER";
    public const string AdmobRewardedId = "ADMOB_REWARDED_ID_PLACEHOLDER";
    public const string AdmobBannerId = "ADMOB_BANNER_ID_PLACEHOLDER";

    public const string GameId = "GAME_ID_PLACEHOLDER";
    public const string InterstitialId = "Interstitial_Android";
    public const string RewardedId = "Rewarded_Android";
    public const string BannerId = "Banner_Android";
    public const int AdsTimeCap = 20;

    //OneSignal App Id
    public const string OneSignalAppID = "ONESIGNAL_APP_ID_PLACEHOLDER";

    public override void _Ready()
    {
        ProjectSettings.LoadResourcePack("res://game.pck");
        // Named in full because the private fields above share these names and would otherwise
        // hide the base ones.
        TalreTra.Utils.GameSettings.VerificationKey = VerificationKey;
        TalreTra.Utils.GameSettings.PurchaseCode = PurchaseCode;
        base._Ready();
    }
}
