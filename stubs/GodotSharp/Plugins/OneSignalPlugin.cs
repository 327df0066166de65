// Stands in for the OneSignal push-notification plugin (res://onesignal-lib/onesignal.gd): it
// registers nowhere and says so.
namespace Godot.Plugins
{
    public class OneSignalPlugin : Node
    {
        public void initialize()
        {
            GD.Print($"OneSignal stand-in: initialised with app key {Get("app_key")}");
        }
    }
}
