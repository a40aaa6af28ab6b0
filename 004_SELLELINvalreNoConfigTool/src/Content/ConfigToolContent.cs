using System.Windows.Controls;
using System.Xml;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using log4net;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Exceptions;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// base class for Config Tool Content classes
    /// subclasses of this class should use protected setters for the properties
    /// if everything is write protected then it must be subclassed for state changes
    /// CTC stands for Config Tool Content
    /// </summary>
    public class ConfigToolContent : UserControl, IConfigToolCommand, IXMLExportable
    {
        #region Class Members

        // scope in which this content will be displayed
        private ProjectType m_scope;

        #endregion
        #region Constructors

        /// <summary>
        /// parameterless constructor for base class
        /// initialized the scope to be visible at
        /// </summary>
        public ConfigToolContent()
        {
            m_scope = ProjectType.BF_OFFLINE | ProjectType.YF_OFFLINE | ProjectType.EMPTY
                | ProjectType.BF_ONLINE | ProjectType.YF_ONLINE;
        }

        #endregion
        #region Methods

        /// <summary>
        /// check to see if the control should be displayed based on the scope
        /// </summary>
        /// <param name="type">current project scope</param>
        /// <returns>true if display, false for grayed out display</returns>
        public bool GetDisplayState(ProjectType type)
        {
            return (type & m_scope) != 0;
        }

        #region Properties

        /// <summary>
        /// scope in which this control should be displayed
        /// </summary>
        public ProjectType DisplayScope
        {
            get { return m_scope; }
            set { m_scope = value; }
        }

        #endregion

        /// <summary>
        /// set the display scope of this content control
        /// throw an exception if the argument is not a valid display state
        /// subclasses should validate editing type
        /// </summary>
        /// <param name="type">current project scope</param>
        public virtual void SetScope(ProjectType type)
        {
           if (!GetDisplayState(type))
               throw new LayoutException("Setting scope on content control to invalid scope!");
        }

#region IConfigToolCommands
        public virtual void RefreshContents()
        {
            // do nothing
        }

        public virtual void PerformNewCmd()
        {
            // do nothing
        }

        public virtual void PerformDeleteCmd()
        {
            // do nothing
        }

        public virtual void PerformEditCmd()
        {
            // do nothing
        }

        public virtual void PerformApplyCmd()
        {
            // do nothing
        }

        public virtual void PerformCopyCmd()
        {
            // do nothing
        }

        public virtual void PerformPasteCmd()
        {
            // do nothing
        }

        public virtual void PerformCutCmd()
        {
            //do nothing
        }

        public virtual void PerformCloseCmd()
        {
            // do nothing
        }
#endregion
#region IXMLExportable

        /// <summary>
        /// The base export writes an empty element named after this class so that every subclass
        /// produces a node.
        /// </summary>
        public virtual XmlElement Export(XmlDocument doc)
        {
            return doc.CreateElement("ConfigToolContent");
        }

#endregion

		#endregion
    }
}
