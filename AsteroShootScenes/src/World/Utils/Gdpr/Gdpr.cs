/*
 * Shows a consent dialog only when it is needed, and reports the player's choice through the
 * "ConsentResult" signal on the "/root/Globals" node. `_Ready` first asks a remote config endpoint
 * whether the request comes from the EEA, then checks for a saved consent file. If the player is
 * outside the EEA or a saved choice exists, it emits that result and frees itself without showing
 * anything. Otherwise it leaves the dialog visible until Accept or Deny is pressed. Either button
 * emits the choice, writes it to the file, and frees the layer.
 */
using System;
using System.Net;
using Godot;
using Newtonsoft.Json;

namespace AsteroShoot.Scenes.World.Utils.Gdpr
{
    /// <summary>
    /// Maps only the one flag read from the endpoint's JSON reply, and Newtonsoft ignores the other
    /// members in that reply.
    /// </summary>
    public class IsInEurope
    {
        [JsonProperty("is_request_in_eea_or_unknown", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsRequestInEeaOrUnknown { get; set; }
    }

    public class Consent
    {
        /// <summary>
        /// Persisted as `{"Signed":true}` or `{"Signed":false}`, so the JSON key differs from the
        /// property name.
        /// </summary>
        [JsonProperty("Signed", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSigned { get; set; }
    }


    public class Gdpr : CanvasLayer
    {
        private const string FilePath = "user://gdpr_consent.json";
        public override void _Ready()
        {
            if (!IsInEuropeanArea())
            {
                GetNode<Node>("/root/Globals").EmitSignal("ConsentResult", true);
                QueueFree();
                return;
            }
        
            (bool signed, bool exist) = IsLocalSigned();

            // A saved file replays the earlier answer, whether it was accept or deny, so the
            // dialog appears only once per install.
            if (exist)
            {
                GetNode<Node>("/root/Globals").EmitSignal("ConsentResult", signed);
                QueueFree();
                return;
            }

            // The buttons are wired only on this path, so the node stays alive until the player
            // picks.
            GetNode<Button>("Container/VBoxContainer/Panel/Accept").Connect("pressed", this, nameof(OnAccept));
            GetNode<Button>("Container/VBoxContainer/Panel/Deny").Connect("pressed", this, nameof(OnDeny));
        }

        private void OnAccept()
        {
            GetNode<Node>("/root/Globals").EmitSignal("ConsentResult", true);
            SaveLocalConsent(true);
            QueueFree();
        }

        private void OnDeny()
        {
            GetNode<Node>("/root/Globals").EmitSignal("ConsentResult", false);
            SaveLocalConsent(false);
            QueueFree();
        }

        /// <summary>
        /// `DownloadString` is synchronous, so `_Ready` waits until the request finishes or throws.
        /// </summary>
        private bool IsInEuropeanArea()
        {
            var webClient = new WebClient();
            try
            {
                string body = webClient.DownloadString("https://adservice.google.com/getconfig/pubvendors");

                IsInEurope data = JsonConvert.DeserializeObject<IsInEurope>(body);

                return data.IsRequestInEeaOrUnknown;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                webClient.Dispose();
            }

            // Any failure, such as no network or an unparsable reply, falls through to true, so
            // the dialog is shown rather than skipped.
            return true;
        }

        private (bool signed, bool exist) IsLocalSigned()
        {
            using (var file = new File())
            {
                // A missing file reports `exist` false, which makes `_Ready` show the dialog.
                if (!file.FileExists(FilePath))
                    return (false, false);

                file.Open(FilePath, File.ModeFlags.Read);

                bool result = JsonConvert.DeserializeObject<Consent>(file.GetAsText()).IsSigned;

                file.Close();

                return (result, true);
            }
        }

        private void SaveLocalConsent(bool isSigned)
        {
            using (var file = new File())
            {
                // Write mode creates or truncates the file, so only the latest choice is kept.
                file.Open(FilePath, File.ModeFlags.Write);

                var consent = new Consent
                {
                    IsSigned = isSigned
                };

                file.StoreString(JsonConvert.SerializeObject(consent));

                file.Close();

                GD.Print(JsonConvert.SerializeObject(consent));
            }
        }
    }
}
