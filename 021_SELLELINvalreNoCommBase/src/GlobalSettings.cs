/*
 * Keeps one machine's global settings in the static Instance and persists them as XML in a main
 * file plus a backup copy. Load must run before anything reads Instance. When the main file is
 * absent, Load creates defaults and saves them; otherwise it rebuilds Instance from the main file
 * and falls back to the backup if that throws. Save exports Instance once and writes the same
 * document to both files, so the backup mirrors the last save. The XML constructor and Export are
 * the read and write halves of that format.
 */
using System;
using System.IO;
using System.Collections.Generic;

using SELLELIN.Tools;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Class that contains global settings. This represents the global settings for a single machine
    /// </summary>
    public class GlobalSettings : IXMLExportable
    {
        /// <summary>
        /// Load assigns this; Save dereferences it, so calling Save while it is still null throws a
        /// NullReferenceException.
        /// </summary>
        public static GlobalSettings Instance;
        protected static readonly ILog systemLog = LogManager.GetLogger("SystemLog");
        public static readonly string GLOBAL_SETTINGS_FILE = CBUtil.MakePath("GlobalSettings.xml");
        public static readonly string GLOBAL_SETTINGS_BACKUP = CBUtil.MakePath("GlobalSettings.bak");

        

        public static void Load()
        {
            // A first run has no file, so defaults are built with PowerMode NoBackup instead of
            // the field default UPS. Network settings are read from the machine, and Save writes
            // both the main and the backup file.
            if (!File.Exists(GlobalSettings.GLOBAL_SETTINGS_FILE))
            {
                GlobalSettings.Instance = new GlobalSettings();
                GlobalSettings.Instance.PowerMode = PowerMode.NoBackup;
                GlobalSettings.Instance.NetworkSettings = NetshUtil.GetNetworkSettings();

                Save();
            }
            else
            {                
                try
                {
                    IXmlDocument doc = new XmlDocumentImpl();
                    doc.Load(GlobalSettings.GLOBAL_SETTINGS_FILE);
                    GlobalSettings.Instance = new GlobalSettings(doc.DocumentElement);
                }
                catch (Exception e)
                {
                    // Any failure here lands in this handler and the backup is tried next: a
                    // missing file, bad XML, or an attribute that doesn't parse.
                    systemLog.Error("Exception while loading global settings", e);
                    try
                    {
                        IXmlDocument doc = new XmlDocumentImpl();
                        doc.Load(GlobalSettings.GLOBAL_SETTINGS_BACKUP);
                        GlobalSettings.Instance = new GlobalSettings(doc.DocumentElement);
                    }
                    catch (Exception e2)
                    {
                        // When the backup fails too, Instance keeps whatever value it had before
                        // this call.
                        systemLog.Fatal("Couldn't load global settings from backup", e2);
                    }
                }
            }
        }

        public static void Save()
        {
            IXmlDocument doc = new XmlDocumentImpl();
            doc.AppendChild(GlobalSettings.Instance.Export(doc));

            // The third argument is true only in NoBackup power mode; both files receive the same
            // exported document.
            XmlUtility.WriteXmlDocumentToFile(GLOBAL_SETTINGS_FILE, doc, GlobalSettings.Instance.PowerMode == PowerMode.NoBackup);
            XmlUtility.WriteXmlDocumentToFile(GLOBAL_SETTINGS_BACKUP, doc, GlobalSettings.Instance.PowerMode == PowerMode.NoBackup);
        }
        /// <summary>
        /// Machine with UPS, or without backup (where a crash means possible data loss )
        /// </summary>
        public PowerMode PowerMode = PowerMode.UPS;
        /// <summary>
        /// Network settings that are different for each control position (PC1 / PC2)
        /// </summary>
        public NetworkSettings NetworkSettings;
        /// <summary>
        /// Network route lines. Same for all systems.
        /// </summary>
        public List<NetworkRoute> UserNetworkRoutes = new List<NetworkRoute>();

        /// <summary>
        /// Defaults to true, and Export writes the attribute only when it is false, so an absent
        /// attribute reads back as true.
        /// </summary>
        public bool ApplyNetworkSettings = true;

        public GlobalSettings()
        {
        }

        public GlobalSettings(IXmlElement elem)
        {
            // Enum.Parse throws if PowerMode is missing or is not an enum name, which makes Load
            // fall back to the backup file.
            this.PowerMode = (PowerMode)Enum.Parse(typeof(PowerMode), elem.GetAttribute("PowerMode"));
            IXmlElement netElem = elem.SelectSingleNode("NetworkSettings") as IXmlElement;
            if (null != netElem)
            {
                this.NetworkSettings = new NetworkSettings(netElem);
            }
            else
            {
                // With no NetworkSettings element, current values are taken from the machine
                // rather than left null, since Export calls NetworkSettings.Export.
                this.NetworkSettings = NetshUtil.GetNetworkSettings();
            }

            string applyNetworkSettings = elem.GetAttribute("ApplyNetworkSettings");
            if (!string.IsNullOrEmpty(applyNetworkSettings))
            {
                ApplyNetworkSettings = bool.Parse(applyNetworkSettings);
            }

            IXmlNodeList routeNodes = elem.SelectNodes("Route");
            foreach (IXmlElement routeElem in routeNodes)
            {
                UserNetworkRoutes.Add(new NetworkRoute(routeElem));
            }
        }

        /// <summary>
        /// NetworkSettings must be non-null here; routes are appended as children in list order.
        /// </summary>
        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("GlobalSettings");
            elem.SetAttribute("PowerMode", PowerMode.ToString());
            elem.AppendChild(NetworkSettings.Export(doc));

            if (!ApplyNetworkSettings)
            {
                elem.SetAttribute("ApplyNetworkSettings", false.ToString());
            }

            foreach (NetworkRoute route in UserNetworkRoutes)
            {
                elem.AppendChild(route.Export(doc));
            }

            return elem;
        }
    }
}
