/*
 * Holds configuration building blocks: StopEntry and ClearEntry value objects that round-trip
 * through XML elements and compare by content, a command that adds a struct definition to a device
 * and can undo it, a validation exception carrying an extra flag, and a process-wide handler that
 * periodically sets the clock from SNTP servers. CreateStructDefCommand takes a lock on its target
 * path when created and checks the edit-device-tree permission. Its DoIt then resolves the parent
 * device from the config and refuses a missing parent or a duplicate name. TimeSyncHandler's timer
 * runs from first access but does nothing until settings are supplied; after that, each tick tries
 * the configured servers in order until one succeeds.
 */
namespace SELLELIN.valreNo.CommBase
{
    #region Using section
    using log4net;
    using SELLELIN.Tools;
    using SELLELIN.valreNo.CommBase.DeviceModel;
    using SELLELIN.valreNo.CommBase.Security;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Mail;
    using System.Threading;
    using System.Xml.Linq;
    using Win32Utils;
    #endregion Using section

    /// <summary>
    /// A value object of type, name and restart name; the XML constructor reads back the three
    /// attributes that Export writes, so an exported entry can be rebuilt with the same content.
    /// </summary>
    public class StopEntry
    {
        public StopEntryType Type;
        public string Name;
        public string RestartName;

        public StopEntry(StopEntryType type, string name, string restartName)
        {
            this.Type = type;
            this.Name = name;
            this.RestartName = restartName;
        }

        public StopEntry(IXmlElement elem)
        {
            // Enum.Parse throws when the Type attribute names no StopEntryType member, so a
            // malformed element aborts construction instead of yielding a default type.
            this.Type = (StopEntryType)Enum.Parse(typeof(StopEntryType), elem.GetAttribute("Type"));
            this.Name = elem.GetAttribute("Name");
            this.RestartName = elem.GetAttribute("RestartName");
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("StopEntry");
            elem.SetAttribute("Type", this.Type.ToString());
            elem.SetAttribute("Name", this.Name);
            elem.SetAttribute("RestartName", this.RestartName);
            return elem;
        }

        /// <summary>
        /// Equal only when all three fields match; GetHashCode below uses just Type and Name, which
        /// still agrees with this because equal entries share those two.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = (StopEntry)obj;
            return this.Type == other.Type && this.Name == other.Name && this.RestartName == other.RestartName;
        }

        public override int GetHashCode()
        {
            return this.Type.GetHashCode() + this.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Identified solely by MessagePath: Equals and GetHashCode both use it, so two entries with
    /// the same path count as duplicates in hashed collections.
    /// </summary>
    public class ClearEntry
    {
        public string MessagePath;

        public ClearEntry(string messagePath)
        {
            this.MessagePath = messagePath;
        }

        public ClearEntry(IXmlElement elem)
        {
            this.MessagePath = elem.GetAttribute("MessagePath");
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("ClearEntry");
            elem.SetAttribute("MessagePath", this.MessagePath);
            return elem;
        }

        public override bool Equals(object obj)
        {
            var other = (ClearEntry)obj;
            return this.MessagePath == other.MessagePath;
        }

        public override int GetHashCode()
        {
            return this.MessagePath.GetHashCode();
        }
    }

    public class CreateStructDefCommand : EditChildCommand
    {
        private StructDef structDef;
        public StructDef StructDef => this.structDef;

        public CreateStructDefCommand(int configVersion, string parentPath, StructDef structDef)
            : base(configVersion, parentPath)
        {
            this.structDef = structDef;
            // The lock key joins the parent path and the struct name with a backslash, e.g.
            // parentPath "Dev1" and name "S" give "Dev1\S"; the XML constructor below adds no
            // lock.
            locks.Add(new Lock(LockType.STRUCTDEF, parentPath + '\\' + structDef.Name));
        }
        public CreateStructDefCommand(IDeviceConfigObjectFactory factory, IXmlElement elem)
       : base(elem)
        {
            // The serialized struct definition is the StructDef child element that Export appends
            // after the base attributes.
            IXmlElement structDefElem = elem.SelectSingleNode("StructDef") as IXmlElement;
            this.structDef = new StructDef(structDefElem, factory);
        }
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateStructDefCommand");
            elem.AppendChild(this.structDef.Export(doc));
            return elem;
        }
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // The as-cast yields null both when the path resolves to nothing and when it resolves
            // to something other than a DevInst, and both cases report ParentMissing.
            var parentDevice = cfg.ResolvePath(parentPath) as DevInst;

            if (parentDevice == null)
            {
                Command.systemLog.Warn("# CreateStructDefCommand failed - parent " + this.parentPath + " is missing");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ParentMissing);
            }
            // Struct names are unique within a device, so an existing definition of the same name
            // is left untouched and the command fails.
            if (parentDevice.StructDefs.Contains(this.structDef.Name))
            {
                Command.systemLog.Warn("# CreateStructDefCommand failed - " + this.structDef.Name + " already exists");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }
            parentDevice.AddStructDef(this.structDef);
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            DevInst parentDevice = cfg.ResolvePath(this.ParentPath) as DevInst;
            // Removes by name, reversing the AddStructDef done in DoIt.
            parentDevice.StructDefs.Remove(this.structDef.Name);
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
    }

    public class ValidationException : ConfigException
    {
        public ValidationException()
            : base()
        {
        }

        public ValidationException(string message)
            : base(message)
        {
        }

        public ValidationException(string message, Exception ex)
            : base(message, ex)
        {
        }

        public ValidationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// An extra flag carried with the exception; false unless set after construction.
        /// </summary>
        public bool WarningFailed { get; set; }
    }

    public class TimeSyncHandler
    {
        /// <summary>
        /// Timer period in milliseconds, used until settings supply a positive SyncPeriod.
        /// </summary>
        private const int SYNC_PERIOD = 1000 * 60 * 60 * 24; // 60 sec * 60 min * 24 h = 1 day
        private static TimeSyncHandler instance;
        private Timer timer;
        private TimeSyncSettings settings;
        /// <summary>
        /// Created lazily on first read; the setter lets the shared instance be replaced.
        /// </summary>
        public static TimeSyncHandler Instance
        {
            get
            {
                if (TimeSyncHandler.instance == null)
                {
                    TimeSyncHandler.instance = new TimeSyncHandler();
                }
                return TimeSyncHandler.instance;
            }
            set
            {
                TimeSyncHandler.instance = value;
            }
        }

        public TimeSyncSettings Settings
        {
            get
            {
                return settings;
            }
            // Assigning here changes what the next tick reads but leaves the timer period as it
            // was, unlike ConfigureTimeSync.
            set
            {
                settings = value;
            }
        }

        private TimeSyncHandler()
        {
            // Due time 0 fires the callback at once; with no settings yet it returns without doing
            // anything.
            this.timer = new Timer(this.TimeSyncCallback, null, 0, TimeSyncHandler.SYNC_PERIOD);
        }

        public void ConfigureTimeSync(TimeSyncSettings settings)
        {
            // Stores the result of Clone() instead of the caller's object.
            this.settings = (TimeSyncSettings)settings.Clone();
            // A SyncPeriod of zero or less falls back to one day; Change with due time 0 triggers
            // an immediate sync under the new period.
            int period = this.settings.SyncPeriod > 0 ? this.settings.SyncPeriod : TimeSyncHandler.SYNC_PERIOD;
            timer.Change(0, period);
        }

        private void TimeSyncCallback(object state)
        {
            SyncSource syncSource = null;
            try
            {
                // Reading settings once into a local keeps the whole pass on one settings object
                // even if ConfigureTimeSync replaces the field mid-run.
                TimeSyncSettings config = this.settings;
                if (config == null)
                {// no time source configured; return.
                    return;
                }
                for (int i = 0; i < config.Sources.Count; i++)
                {
                    syncSource = config.Sources[i];
                    if (syncSource != null)
                    {
                        // Addresses that Uri.CheckHostName cannot classify as a DNS name or IP
                        // address are logged and skipped, so the next source is tried.
                        if (Uri.CheckHostName(syncSource.SNTPServer) == UriHostNameType.Unknown)
                        {
                            systemLog.Error("Invalid time server address: " + syncSource.SNTPServer);
                            continue;
                        }
                        systemLog.Info("Starting time sync with " + syncSource.SNTPServer);
                        List<string> list = new List<string>();
                        // Timeout is divided by 1000 in integer arithmetic, so 2500 becomes "-t 2"
                        // and anything below 1000 becomes "-t 0".
                        string args = "-b -p 2 -t " + syncSource.Timeout / 1000 + " " + syncSource.SNTPServer;
                        Win32Utility.ExecuteCommand("ntpdate", args, list);

                        // Out:
                        // "[server-ip]: stratum [level], offset [offset], frequency [frequency], request failed:Connection refused"
                        // "[server-ip]: stratum [level], offset [offset], frequency [frequency], sync distance"
                        if (list.Count == 0)
                        {
                            systemLog.Error("Unknown error while executing time sync with " + syncSource.SNTPServer);
                        }
                        else
                        {
                            systemLog.Info("Time sync result with " + syncSource.SNTPServer + ": " + list[0]);
                            // time sync with time server ok.
                            if (!list[0].Contains("failure") && !list[0].Contains("failed"))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // syncSource holds the last entry reached, so the log names the server in progress
                // when the exception was thrown; null means no entry had been picked yet or the
                // current entry was null.
                if (syncSource == null)
                {
                    systemLog.Error("Exception during time sync. ", ex);
                }
                else
                {
                    systemLog.Error("Exception during time sync with " + syncSource.SNTPServer + ". ", ex);
                }
            }
        }

        static readonly ILog systemLog = LogManager.GetLogger("SystemLog");
    }
}
