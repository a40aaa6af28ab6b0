/*
 * Holds usage data for one toolbox tool: its name, favorite flag, last-use time and use count. It
 * converts this data to and from a Tool XML element whose attributes store each value as text.
 * Favorite, LastUsed and Uses raise change notifications only when the value really changes.
 * ToolName and the linked action item are plain properties, and the action item is not part of the
 * XML.
 */
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.Tools;
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SELLELIN.AppliancePluginLibrary.Toolbox
{
    public class ToolRecord : ObservableObject,
                              IToolRecord,
                              IXMLConvertable,
                              IXMLExportable
    {
        public ToolRecord() { }
        public ToolRecord(IActionItem toolItem) { ToolItem = toolItem; }
        public ToolRecord(IXmlElement elem) { Import(elem); }

        /// <summary>
        /// Each value goes through the strict Parse methods, so a malformed Favorite, LastUsed or
        /// Uses attribute makes Import throw. ToolItem is not restored here.
        /// </summary>
        public void Import(IXmlElement elem)
        {
            ToolName = elem.GetAttribute("Name");
            Favorite = Boolean.Parse(elem.GetAttribute("Favorite"));
            LastUsed = DateTime.Parse(elem.GetAttribute("LastUsed"));
            Uses = Int32.Parse(elem.GetAttribute("Uses"));
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            var elem = doc.CreateElement("Tool");
            elem.SetAttribute("Name", ToolName);
            elem.SetAttribute("Favorite", Favorite.ToString());
            // The values are written with default ToString and read back with Parse under the
            // current culture. The round trip therefore depends on both sides using the same
            // culture, and LastUsed keeps only the precision its default string form shows.
            elem.SetAttribute("LastUsed", LastUsed.ToString());
            elem.SetAttribute("Uses", Uses.ToString());
            return elem;
        }

        public String ToolName { get; set; }

        private static PropertyChangedEventArgs _favoriteArgs = ObservableHelper.CreateArgs<ToolRecord>(x => x.Favorite);
        private bool m_favorite;
        public bool Favorite
        {
            get{return m_favorite;}
            set { if (m_favorite != value) { m_favorite = value; RaisePropertyChanged(_favoriteArgs); } }
        }

        private static PropertyChangedEventArgs _lastUsedArgs = ObservableHelper.CreateArgs<ToolRecord>(x => x.LastUsed);
        private DateTime m_lastUsed;
        public DateTime LastUsed
        {
            get { return m_lastUsed; }
            set { if (m_lastUsed != value) { m_lastUsed = value; RaisePropertyChanged(_lastUsedArgs); } }
        }

        private static PropertyChangedEventArgs _usesArgs = ObservableHelper.CreateArgs<ToolRecord>(x => x.Uses);
        private int m_uses;
        public int Uses
        {
            get { return m_uses; }
            set { if (m_uses != value) { m_uses = value; RaisePropertyChanged(_usesArgs); } }
        }

        public IActionItem ToolItem
        {
            get; set;
        }
    }
}
