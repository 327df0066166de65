/*
 * Loads three GDScript resources into static properties when the node becomes ready. It then
 * creates the TalreTra script instance as a child node and asks it to verify the purchase with the
 * static key and purchase code. Those two values must be assigned before _Ready runs, and the
 * static properties stay null until then.
 */
using Godot;

namespace TalreTra.Utils
{
    public class GameSettings : Node
    {
        #region Members
        public static GDScript UnityClassAPI { get; private set; }
        public static GDScript OneSignalClassAPI { get; private set; }
        public static GDScript TalreTraJava { get; private set; }
        internal static Node TalreTraJavaSingleton { get; private set; }
        protected internal static string VerificationKey { get; set; }
        protected internal static string PurchaseCode { get; set; }
        #endregion

        #region Godot Lifecylce
        public override void _Ready()
        {
            UnityClassAPI = ResourceLoader.Load<GDScript>("res://unity-ads-lib/unity_ads.gd");
            OneSignalClassAPI = ResourceLoader.Load<GDScript>("res://onesignal-lib/onesignal.gd");
            TalreTraJava = ResourceLoader.Load<GDScript>("res://talretra-api/talretra_api.gd");

            // Must come before Verify, because Crypt.Verify calls through TalreTraJavaSingleton,
            // which is only set here.
            AddTalreTraJava();
            Verify();
        }
        #endregion

        #region Public Methods
        public void Verify()
        {
            Crypt.Verify(VerificationKey, PurchaseCode);
        }
        #endregion

        #region Private Methods
        private void AddTalreTraJava()
        {
            TalreTraJavaSingleton = (Node)TalreTraJava.New();
            AddChild(TalreTraJavaSingleton);
        }
        #endregion
    }
}
