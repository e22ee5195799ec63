using System;
using System.Linq;
using System.Management;
using System.Xml.Linq;
using RebootWatcher.Common;

namespace RebootWatcher.Ccm
{
    /// <summary>
    /// The Software Center branding that the ConfigMgr client received.
    /// </summary>
    public class ClientUI
    {
        /// <summary>
        /// A colour BrushConverter parses, such as "#CB4154".
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// The logo as base64 image data.
        /// </summary>
        public string Logo { get; set; }

        public string Orgname { get; set; }
    }

    public static class CcmUtils
    {
        /// <summary>
        /// Reads the Software Center client setting from the client's policy: its SettingsXml
        /// holds brand-color, brand-logo and brand-orgname. Null when there is no client or no
        /// branding.
        /// </summary>
        public static ClientUI GetClientUI()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\ccm\Policy\Machine\ActualConfig", "SELECT * FROM CCM_ComponentClientConfig"))
                {
                    foreach (var config in searcher.Get())
                    {
                        var xml = config.Properties.Cast<PropertyData>().FirstOrDefault(x => x.Name == "SettingsXml")?.Value as string;
                        if (string.IsNullOrEmpty(xml))
                        {
                            continue;
                        }
                        var settings = XElement.Parse(xml);
                        var ui = new ClientUI
                        {
                            Color = (string)settings.Element("brand-color"),
                            Logo = (string)settings.Element("brand-logo"),
                            Orgname = (string)settings.Element("brand-orgname")
                        };
                        if (!string.IsNullOrEmpty(ui.Color) || !string.IsNullOrEmpty(ui.Logo) || !string.IsNullOrEmpty(ui.Orgname))
                        {
                            return ui;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Warning("No Software Center branding: " + ex.Message);
            }
            return null;
        }
    }
}
