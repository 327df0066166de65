// Stands in for the purchase-code check (res://talretra-api/talretra_api.gd), a licence server: it
// always refuses.
namespace Godot.Plugins
{
    public class PurchaseCheck : Node
    {
        public bool verify_purchase(string key, string code)
        {
            GD.Print($"Purchase check stand-in: code \"{code}\" with key \"{key}\" refused");
            return false;
        }
    }
}
