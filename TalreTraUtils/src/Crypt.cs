using Godot;

namespace TalreTra.Utils
{
    internal class Crypt : Node
    {
        internal static string Base64ToString(string base64)
        {
            // A null input is decoded as an empty string instead of being passed on.
            return Marshalls.Base64ToUtf8(base64 ?? string.Empty);
        }
        
        internal static void Verify(string key, string purchaseCode)
        {
            // TalreTraJavaSingleton is set only in GameSettings._Ready, so this must run after
            // that.
            GameSettings.TalreTraJavaSingleton.Call("verify_purchase", key, purchaseCode);
        }
    }
}
