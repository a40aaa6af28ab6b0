using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using System;
using System.Globalization;
using System.IO;
using log4net;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This class is used to execute a support bundle.
    /// </summary>
    public class ExecuteSupportBundleCommand : SettingsCommand
    {
        /// <summary>
        /// These paths are resolved once, when the class is first used.
        /// </summary>
        public static string BUNDLE_TEMP_DIR = CBUtil.MakePath("bundleTemp");
        public static string VERSION_FILE = Path.Combine(BUNDLE_TEMP_DIR, "requiredVersion.xml");
        public static string MAIN_SHELL_FILE = Path.Combine(BUNDLE_TEMP_DIR, "main.cmd"); 

        public static string IDA_LOG = CBUtil.MakePath(Path.Combine("IDALog", "IDALog.txt"));
        public static string IDA_TEMP_DIR = CBUtil.MakePath("IDATemp");
        public static string SEMA_FILE = CBUtil.MakePath(Path.Combine("IDATemp", "startingIDA.txt"));

        public static readonly TimeSpan DefaultExecuteTime = TimeSpan.FromMinutes(2);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);
    
        public string Filename;
        public int State;

        public override string URL
        {
            get { return "/runtime/appliance/executesupportbundle"; }
        }

        public override int HTTPMethod
        {
            get { return 2; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename">Name of the support bundle file</param>
        public ExecuteSupportBundleCommand(string filename)
        {
            this.Filename = filename;
        }

        /// <summary>
        /// Constructor invoked when command is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the command</param>
        public ExecuteSupportBundleCommand(IXmlElement elem)
            : base(elem)
        {
            this.Filename = elem.GetAttribute("Filename");

            string strState = elem.GetAttribute("State");
            if (!String.IsNullOrEmpty(strState))
            {
                this.State = int.Parse(strState, CultureInfo.InvariantCulture);
            }

        }

        /// <summary>
        /// Any value above zero makes the handler restart the appliance after a successful run.
        /// </summary>
        public override int WillRequireRestart(ConfigBase config)
        {
            return 3;
        }

        /// <summary>
        /// Exports the configuration as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ExecuteSupportBundleCommand");
            elem.SetAttribute("Filename", Filename);
            elem.SetAttribute("State", State.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }


        /// <summary>
        /// This method is used to get an audit string describing the command.
        /// </summary>
        /// <param name="username">Name of the user that executed the command</param>
        /// <returns>Command description</returns>
        public override string GetAuditMessage(string username)
        {
            // The audit text describes the bundle as a system update.
            return username + " installed a system update";
        }
    }
}
