using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.ConfigTool.Content;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	/// <summary>
	/// Creates a certificate; undo removes the certificate from the certificate manager
	/// view model and redo adds it back.
	/// </summary>
	internal class UICreateCertCommand : CreateCertCommand
	{
		public UICreateCertCommand(int configVersion, Cert cert) : base(configVersion, cert) { }
		public UICreateCertCommand(XmlElement elem) : base(elem) { }
		protected override CommandResponse DoIt(string username, Config config, bool redo)
		{
			CommandResponse response = base.DoIt(username, config, redo);
			// A view model built after this runs reads the certificate from the config itself.
			if (redo && response.Status == CommandResponse.CommandStatus.Success && CertManagerVM.IsActive())
			{
				CertManagerVM.GetInstance().AddCert(this.Cert);
			}
			return response;
		}

		protected override CommandResponse UndoIt(string username, Config config)
		{
			CommandResponse response = base.UndoIt(username, config);
			if (response.Status == CommandResponse.CommandStatus.Success)
			{
				CertManagerVM.GetInstance().Remove(this.Cert);
			}
			return response;
		}
	}
}
