/*
 * Creates a native notification node from the class stored in GameSettings, attaches it as a
 * child, sets its app key, then calls its initialize method.
 */
using System;
using TalreTra.Utils;
using Godot;
using Object = Godot.Object;

namespace AsteroShoot.Scenes.Singletons
{
    public class OneSignal : Node
    {
        private Node OneSignalAPI;

        public override void _Ready()
        {
            this.OneSignalAPI = (Node) GameSettings.OneSignalClassAPI.New();
            this.AddChild(this.OneSignalAPI);
            this.OneSignalAPI.Set("app_key", "YOUR_ONESIGNAL_APP_ID");
            this.OneSignalAPI.Call("initialize");
        }
    }
}
