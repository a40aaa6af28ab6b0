/*
 * Pairs a path string with a stop entry type, both held in public fields that the constructor
 * sets.
 */
using System.Windows;


namespace SELLELIN.valreNo.ConfigTool.Content
{
	class RestartObjectInfo
	{
		public string path;
		public SELLELIN.valreNo.EditModel.EditCommands.StopEntryType type;
		public RestartObjectInfo(string path, SELLELIN.valreNo.EditModel.EditCommands.StopEntryType type)
		{
			this.path = path;
			this.type = type;
		}
	}
}
