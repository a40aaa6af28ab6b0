/*
 * Records an edit of an endpoint inside an adapter, which may also rename it, and decides at
 * construction whether the change forces the endpoint's SFQ to be rebuilt. The first constructor
 * locks the old path, plus the new path on a rename, and queues stop entries for both directions.
 * It sets restartSFQ when the name, the presence or FileSize of SFQ settings, or the failover
 * settings differ; when it is set, every trigger on the endpoint's message paths is also stopped
 * and each path cleared, for both do and undo. DoIt and UndoIt call UpdateState with the snapshots
 * swapped, and UpdateState drives the BF-prefixed virtual hooks, all of which do nothing in this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
	public class EditEndpointCommand : EditCommand
	{
		protected string adapterPath;
		protected Adapters.Endpoint oldSettings;
		protected Adapters.Endpoint newSettings;
		private bool restartSFQ;

		public override bool ExportLogConfig { get { return true; } }

		public string AdapterPath { get { return adapterPath; } }
		public Adapters.Endpoint OldSettings { get { return oldSettings; } }
		public Adapters.Endpoint NewSettings { get { return newSettings; } }
		public bool RestartSFQ { get { return restartSFQ; } }

		public EditEndpointCommand(Config config, string adapterPath, Adapters.Endpoint oldSettings, Adapters.Endpoint newSettings)
			: base(config.ConfigVersion)
		{
			this.adapterPath = adapterPath;
			this.oldSettings = oldSettings;
			this.newSettings = newSettings;

			string srcPath = adapterPath + "\\" + oldSettings.Name;
			string dstPath = adapterPath + "\\" + newSettings.Name;

			locks.Add(new Lock(LockType.Endpoint, srcPath));
			if (newSettings.Name != oldSettings.Name)
			{
				locks.Add(new Lock(LockType.Endpoint, dstPath));
			}

			// The stop entry pairs the path before the change with the path after it, and the undo
			// entry reverses the pair, so each direction starts from the name the endpoint has at
			// that moment.
			StopList.Add(new StopEntry(StopEntryType.Endpoint, srcPath, dstPath));
			UndoStopList.Add(new StopEntry(StopEntryType.Endpoint, dstPath, srcPath));

			// A rename alone forces the rebuild; with SFQ present on both sides at FileSize 100,
			// and equal failover settings, the flag stays false unless the name changed.
			restartSFQ = newSettings.Name != oldSettings.Name;
			// Adding or removing SFQ settings counts as a change, found by comparing whether each
			// side is null.
			if ((newSettings.SFQSettings == null) != (oldSettings.SFQSettings == null))
			{
				restartSFQ = true;
			}
			if (newSettings.SFQSettings != null && oldSettings.SFQSettings != null
				&& newSettings.SFQSettings.FileSize != oldSettings.SFQSettings.FileSize)
			{
				restartSFQ = true;
			}
			if ((newSettings.FailoverSettings == null) != (oldSettings.FailoverSettings == null))
			{
				restartSFQ = true;
			}
			if (newSettings.FailoverSettings != null && oldSettings.FailoverSettings != null &&
				!newSettings.FailoverSettings.Equals(oldSettings.FailoverSettings))
			{
				restartSFQ = true;
			}

			// Entries are added once per trigger, so a message path with three triggers adds three
			// identical clear entries for that path.
			if (restartSFQ)
			{
				IList<MessagePath> paths = oldSettings.GetEndpointMessagePaths(config);
				foreach (MessagePath path in paths)
				{
					Dictionary<string, Trigger> triggers = config.GetMessagePathTriggers(
						new UIConfigObjectFactory(), "", path.Path, path);
					foreach (KeyValuePair<string, Trigger> kvp in triggers)
					{
						StopList.Add(new StopEntry(StopEntryType.Trigger, kvp.Key, kvp.Key));
						ClearList.Add(new ClearEntry(path.Path));
						UndoStopList.Add(new StopEntry(StopEntryType.Trigger, kvp.Key, kvp.Key));
						UndoClearList.Add(new ClearEntry(path.Path));
					}
				}
			}
		}

		public EditEndpointCommand(IConfigObjectFactory factory, XmlElement elem)
			: base(elem)
		{
			adapterPath = elem.GetAttribute("AdapterPath");
			// The flag is restored from the XML rather than recomputed; Boolean.Parse throws if
			// the attribute is missing or is not a True or False value.
			restartSFQ = Boolean.Parse(elem.GetAttribute("RestartSFQ"));

			XmlNodeList settingsList = elem.SelectNodes("Endpoint");
			// Endpoints are built with a null first argument; the first Endpoint child is the old
			// snapshot and the second is the new one, as Export writes them.
			oldSettings = factory.CreateEndpoint(null, (XmlElement)settingsList[0]);
			newSettings = factory.CreateEndpoint(null, (XmlElement)settingsList[1]);
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "EditEndpointCommand");
			elem.SetAttribute("AdapterPath", adapterPath);
			elem.SetAttribute("RestartSFQ", restartSFQ.ToString());

			XmlElement elem_oldSettings = oldSettings.Export(doc);
			elem.AppendChild(elem_oldSettings);
			XmlElement elem_newSettings = newSettings.Export(doc);
			elem.AppendChild(elem_newSettings);

			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			// The global EDIT permission is enough; otherwise an EDIT permission scoped to this
			// adapter's path is checked.
			if (provider.CheckPermission(username, Security.Permission.EDIT.Name))
			{
				return true;
			}

			return provider.CheckPermission(username,
				Security.Permission.BuildName(adapterPath, Security.Permission.EDIT.Name));
		}

		protected override Comm.CommandResponse DoIt(string username, Config config, bool redo)
		{
			return UpdateState(username, config, oldSettings, newSettings);
		}

		protected override Comm.CommandResponse UndoIt(string username, Config config)
		{
			return UpdateState(username, config, newSettings, oldSettings);
		}

		private Comm.CommandResponse UpdateState(string username, Config config, Adapters.Endpoint prevSettings, Adapters.Endpoint updatedSettings)
		{
			Adapters.Adapter parent = config.ResolveAdapter(adapterPath);
			if (parent == null)
			{
				SystemLog.Warn("# EditEndpointCommand failed - parent " + adapterPath + " is missing");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ParentMissing);
			}
			Adapters.Endpoint updatedEndpoint;
			// The live endpoint is found by the name it has before this call, which is the new
			// name when undoing.
			if (!parent.Endpoints.TryGetValue(prevSettings.Name, out updatedEndpoint))
			{
				SystemLog.Warn("# EditEndpointCommand failed - " + prevSettings.Name + " was not found");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectNotFound);
			}

			if (updatedSettings.Name != prevSettings.Name && parent.Endpoints.Contains(updatedSettings.Name))
			{
				SystemLog.Warn("# EditEndpointCommand failed - " + updatedSettings.Name + " already exists");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectAlreadyExists);
			}

			if (restartSFQ)
			{
				// A missing SFQ counts as size 0; going from 100 to 250 asks BFCheckSpace for 150,
				// while going from 250 to 100 gives -150 and skips the check.
				long newFileSize = updatedSettings.SFQSettings != null ? updatedSettings.SFQSettings.FileSize : 0;
				long oldFileSize = prevSettings.SFQSettings != null ? prevSettings.SFQSettings.FileSize : 0;
				long increase = newFileSize - oldFileSize;
				if (increase > 0 && !BFCheckSpace(increase))
				{
					SystemLog.Warn("# EditEndpointCommand failed - insufficient disk space for SFQ");
					return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Failure,
                        "Insufficient disk space");
				}
			}

			if (restartSFQ)
			{
				// The SFQ is removed under the endpoint's current name before any rename, and it
				// is created again only after the settings are copied, so the new queue takes the
				// new name and size.
				BFRemoveSFQ(adapterPath + "\\" + updatedEndpoint.Name);
			}

			// The path is read before CopySettings runs, so the audit line names the endpoint as
			// it was.
			string logMessage = username + " edited endpoint " + updatedEndpoint.Path;

			if (updatedSettings.Name == prevSettings.Name)
			{
				// Unchanged name
				if (prevSettings.LogSettings != null)
				{
					if (updatedSettings.LogSettings == null)
					{
						BFStopWatchingLogFiles(updatedEndpoint, true);
					}
					else if (updatedSettings.LogSettings.SmtpSettings == null && updatedSettings.LogSettings.FTPSettings == null)
					{
						BFStopWatchingLogFiles(updatedEndpoint, false);
					}
				}

				updatedEndpoint.CopySettings(updatedSettings);
				if (updatedSettings.LogSettings != null)
				{
					BFStartWatchingLogFile(config, updatedEndpoint);
				}
			}
			else
			{
				// Add with new name
				if (prevSettings.LogSettings != null)
				{
					// On a rename, watching of the old endpoint's log files stops with deletion
					// whenever logging was on, and it starts again under the new name if logging
					// is still configured.
					BFStopWatchingLogFiles(updatedEndpoint, true);
				}

				// Removal uses the previous name before CopySettings renames the object;
				// AddEndpoint then files it under the new name.
				parent.Endpoints.Remove(prevSettings.Name);

				updatedEndpoint.CopySettings(updatedSettings);
				parent.AddEndpoint(updatedEndpoint);
				if (updatedSettings.LogSettings != null)
				{
					BFStartWatchingLogFile(config, updatedEndpoint);
				}
				logMessage = logMessage + " and renamed to " + updatedSettings.Name;
			}

			if (restartSFQ)
			{
				BFCreateSFQ(updatedEndpoint);
			}

			BFUpdateAdvancedStatus(config, prevSettings, updatedSettings);

			SysAuditLog(logMessage + "\n" +
				EditCommand.GenerateAuditLogChanges(prevSettings, updatedSettings));

			return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Success);
		}

		/// <summary>
		/// In this class the space check always passes, so only an override can fail an edit for
		/// lack of disk space; the BF methods below are empty virtual hooks that a subclass can
		/// override.
		/// </summary>
		protected virtual bool BFCheckSpace(long increase)
		{
			return true;
		}

		protected virtual void BFRemoveSFQ(string endpointPath)
		{
		}

		protected virtual void BFCreateSFQ(Adapters.Endpoint endpoint)
		{
		}

		protected virtual void BFStartWatchingLogFile(Config config, Adapters.Endpoint endpoint)
		{
		}

		protected virtual void BFStopWatchingLogFiles(Adapters.Endpoint endpoint, bool deleteFiles)
		{
		}

		protected virtual void BFUpdateAdvancedStatus(Config config,
			Adapters.Endpoint prevSettings, Adapters.Endpoint updatedSettings)
		{
		}
	}
}
