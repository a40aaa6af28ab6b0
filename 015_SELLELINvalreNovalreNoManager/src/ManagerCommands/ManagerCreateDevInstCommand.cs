/*
 * Create-device-instance edit command that reads its device instance from the DevInst child
 * element; do and undo are left to the base class.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerCreateDevInstCommand : CreateDevInstCommand
	{
		public ManagerCreateDevInstCommand(IConfigObjectFactory factory, XmlElement elem)
			: base(factory, elem)
		{

		}

		/// <summary>
		/// SelectSingleNode takes only the first DevInst child. If there is none, it returns null
		/// and the factory receives a null element.
		/// </summary>
		protected override void CreateDevInst(IConfigObjectFactory factory, XmlElement elem)
		{
			XmlNode node = elem.SelectSingleNode("DevInst");
			this.devInst = factory.CreateDevInst((XmlElement)node);
		}

		protected override CommandResponse DoIt(string username, EditModel.Config config, bool redo)
		{
			return base.DoIt(username, config, redo);
		}

		protected override CommandResponse UndoIt(string username, EditModel.Config config)
		{
			return base.UndoIt(username, config);
		}
	}
}
