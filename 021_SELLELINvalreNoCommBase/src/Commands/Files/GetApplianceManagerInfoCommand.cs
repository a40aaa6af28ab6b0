namespace SELLELIN.valreNo.CommBase.Commands.Files
{
	using global::System;
	using global::System.IO;
	using global::System.Web.Script.Serialization;
    using SELLELIN.Tools;

	/// <summary>
	/// Gets information about where to find the Appliance Manager GUI assembly.
	/// </summary>
	public class GetApplianceManagerInfoCommand : Command
	{
        /// <summary>
        /// It is permissible to send this request if the user has not logged in.
        /// This allows a prompt implementation of the Appliance Manager.
        /// </summary>
        public override bool AllowBeforeLogin
        {
            // Must stay true, because the Appliance Manager asks for this before any login exists.
            get { return true; }
        }
        
        /// <summary>
        /// URI to request data from
        /// </summary>
        public override string URL
        {
            get { return "/runtime/appliance/appliancemanagerinfo"; }
        }

        /// <summary>
        /// The physical directory to the ApplianceManager assembly.
        /// </summary>
        public static readonly string APPMGRUI_DIRECTORY = @"/mnt/data/appmgrui";

        /// <summary>
        /// The physical file of the ApplianceManager assembly.
        /// </summary>
        public static readonly string APPMGRUI_FILE = Path.Combine(APPMGRUI_DIRECTORY, @"ApplianceManager.dll");

		/// <summary>
		/// Basic constructor
		/// </summary>
		public GetApplianceManagerInfoCommand() : base()
		{ }

		/// <summary>
		/// Basic constructor
		/// </summary>
		public GetApplianceManagerInfoCommand(IXmlElement elem)
			: base(elem)
		{ }

		/// <summary>
		/// Export command to an XML element
		/// </summary>
		/// <param name="doc"></param>
		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "GetApplianceManagerInfoCommand");
			return elem;
		}

		/// <summary>
		/// Any session may send this message.
		/// </summary>
        /// <param name="provider"></param>
		/// <returns>true always</returns>
		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			// No permission check is made, matching the before-login use; any caller that reaches
			// this gets true.
			return true;
		}
	}
}
