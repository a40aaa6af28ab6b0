/*
 * Deletes a struct definition from a device instance and gathers the stop entries of everything
 * that depends on it. At construction, the struct is locked and the device tree is walked. Each
 * tag typed by the struct adds its dependency stop entries to StopList, and only the Endpoint
 * entries also go to UndoStopList. The same walk then repeats for every struct definition with a
 * member of the deleted struct's type, so indirect users are covered too. DoIt removes the
 * definition and keeps it for UndoIt, which adds it back to the same parent path.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.Security;
using System.Threading;

namespace SELLELIN.valreNo.CommBase
{
	public class DeleteStructDefCommand : DeleteChildCommand
	{
		protected StructDef deletedStructDef;

		public DeleteStructDefCommand(ConfigBase config, string parentPath, string structName)
			: base(config.ConfigVersion, parentPath, structName)
		{
			// The lock path is the parent path, a backslash and the struct name; for example
			// "\Dev1" and "Point" give "\Dev1\Point".
			locks.Add(new Lock(LockType.STRUCTDEF, parentPath +"\\"+ structName));

			// The constructor casts directly, so parentPath must resolve to a DevInst when the
			// command is built; DoIt checks this again later with "as".
			DevInst parent = (DevInst)config.ResolvePath(parentPath);
			HandleStructDependencies(config, parent, structName);
		}

		/// <summary>
		/// The walk is depth first. If struct B has a member typed by A, and C has one typed by B,
		/// deleting A handles A's tags, then B's tags, then C's tags.
		/// </summary>
		private void HandleStructDependencies(ConfigBase config, DevInst parent, string structName)
		{
			HandleDependentTags(config, parent, structName);

			foreach (StructDef sDef in parent.StructDefs)
			{
				foreach (StructMbr mbr in sDef.StructMbrs)
				{
					if(mbr.Type.StructName == structName)
					{
						// This deletedstructDef depended on structName, so also need to check tags that depend on it.
						HandleStructDependencies(config, parent, sDef.Name);
					}
				}
			}

		}

		/// <summary>
		/// Every stop entry goes to StopList, but only Endpoint entries go to UndoStopList. A fresh
		/// set is made for each matching tag, so GetTagDependencyStopEntries fills only that tag's
		/// entries.
		/// </summary>
		private void HandleDependentTags(ConfigBase config, DevInst parent, string structName)
		{
			foreach(TagInst tagInst in parent.TagInsts)
			{
				if (tagInst.Type.StructName == structName)
				{
					Set<StopEntry> stopEntries = new Set<StopEntry>();
					config.GetTagDependencyStopEntries(tagInst, stopEntries);
					foreach (StopEntry entry in stopEntries)
					{
						StopList.Add(entry);
						if (entry.Type == StopEntryType.Endpoint)
						{
							UndoStopList.Add(entry);
						}
					}
				}
			}
		}

		public DeleteStructDefCommand(IXmlElement elem)
			: base(elem)
		{
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement ret = base.Export(doc);
			ret.SetAttribute("Type", "DeleteStructDefCommand");
			return ret;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
		}

		protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
		{
			// At execution time the parent may have been removed or may be another type; either
			// case gives null here and returns ParentMissing.
			DevInst parent = cfg.ResolvePath(parentPath) as DevInst;
			if (parent == null)
			{
				systemLog.Warn("# DeleteStructDefCommand failed - parent " + parentPath + " is missing");
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
			}

			if (!parent.StructDefs.Contains(name))
			{
				systemLog.Warn("# DeleteStructDefCommand failed - " + name + " was not found");
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
			}

			// The definition is saved before Remove so UndoIt can hand the same object back to
			// AddStructDef.
			deletedStructDef = parent.StructDefs[name];
			parent.StructDefs.Remove(name);

			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}

		protected override CommandResponse UndoIt(string username, ConfigBase cfg)
		{
			// Undo casts directly and expects the parent to exist again at parentPath.
			DevInst parent = (DevInst)cfg.ResolvePath(parentPath);
			parent.AddStructDef(deletedStructDef);

			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
