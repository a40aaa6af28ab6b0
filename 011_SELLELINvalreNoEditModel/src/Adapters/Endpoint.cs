/*
 * Models one endpoint of an adapter in an editable configuration: it loads from and saves to XML,
 * derives its path strings from its parent adapter and its name, and checks and renames the tags
 * it refers to by path. The status, advanced status and reset stats tags are kept as path strings.
 * ResolveReferences looks those paths up in a Config, stores the tags it finds and sets IsValid
 * and ReasonInvalid, so it must run again after a path changes before the tag properties are
 * current. Log, SFQ and failover settings are optional child objects, copied through their Clone
 * methods and exported as child elements only when present.
 */
using System.IO;
using System.Text; using System.Linq;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Visitors;
using System.Globalization;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class Endpoint : ConfigObject, IVisitable
    {
        /// <summary>
        /// Init runs only in the two constructors without XML, so a new endpoint starts with an
        /// SFQSettings object.
        /// </summary>
        protected Endpoint(Adapter adapter)
        {
            this.Adapter = adapter;
            Init();
        }

        protected Endpoint(Adapter adapter, string name)
            : base(name)
        {
            this.Adapter = adapter;
            Init();
        }

        /// <summary>
        /// Init is not called here, so an endpoint loaded from an element without an SFQSettings
        /// child has null SFQSettings and exports none. Absent attributes keep the defaults; for
        /// RetryDelay that is the 30000 from its initializer.
        /// </summary>
        protected Endpoint(Adapter adapter, XmlElement elem)
            : base(elem)
        {
            Adapter = adapter;
            StatusTagPath = elem.GetAttribute("StatusTag");
            AdvStatusTagPath = elem.GetAttribute("AdvStatusTag");
            ResetStatsTagPath = elem.GetAttribute("ResetStatsTag");

            XmlElement logSettingsElem = (XmlElement)elem.SelectSingleNode("LogSettings");
            if (logSettingsElem != null)
            {
                _logSettings = new LogSettings(LogType.TX_ENDPOINT, logSettingsElem);
            }

            XmlElement sfqSettingsElem = (XmlElement)elem.SelectSingleNode("SFQSettings");
            if (sfqSettingsElem != null)
            {
                _sfqSettings = new SFQSettings(sfqSettingsElem);
            }

            XmlElement failoverSettingsElem = (XmlElement)elem.SelectSingleNode("FailoverSettings");
            if (failoverSettingsElem != null)
            {
                _failoverSettings = new FailoverSettings(failoverSettingsElem);
            }

            // Enum.Parse throws for text that names no EndpointState member; an empty or missing
            // attribute leaves StartupState at its default.
            string startupStateStr = elem.GetAttribute("StartupState");
            if (!string.IsNullOrEmpty(startupStateStr))
            {
                StartupState = (EndpointState) Enum.Parse(typeof (EndpointState), startupStateStr);
            }

            var retryDelayStr = elem.GetAttribute("RetryDelay");
            if (!string.IsNullOrEmpty(retryDelayStr))
            {
                RetryDelay = int.Parse(retryDelayStr, NumberFormatInfo.InvariantInfo);
            }

            // ExeTimer is stored as milliseconds in invariant format, matching Export, which
            // writes TotalMilliseconds. "1500" reads back as 1.5 seconds, and a missing attribute
            // gives zero.
            var exeTimerStr = elem.GetAttribute("ExeTimer");
            if (!string.IsNullOrEmpty(exeTimerStr))
            {
                _mExeTimer = TimeSpan.FromMilliseconds(double.Parse(exeTimerStr, NumberFormatInfo.InvariantInfo));
            }
            else
            {
                _mExeTimer = TimeSpan.FromMilliseconds(0);
            }

        }

        public Adapter Adapter { get; set; }

        /// <summary>
        /// Joins the adapter's full path and the endpoint name with a backslash;
        /// GetEndpointMessagePaths compares message paths against this value, and SMTPProfileInUse
        /// puts it in its messages.
        /// </summary>
        public string Path
        {
            get { return Adapter.Path + "\\" + Name; }
        }

        // return e.g. <AdapterName>\<EndpointName>
        public string ShortPath
        {
            get { return Adapter.Name + "\\" + Name; }
        }

        /// <summary>
        /// Uses a dot where Path uses a backslash. If Adapter.CleanPath were "P.A" and Name "E",
        /// this gives "P.A.E", and LogPrefix gives "P.A.ETxLog".
        /// </summary>
        public string CleanPath
        {
            get { return Adapter.CleanPath + "." + Name; }
        }

        public string LogPrefix
        {
            get { return CleanPath + "TxLog"; }
        }
        /// <summary>
        /// The path strings are what XML holds and what the rename methods change; the matching
        /// TagInst properties are filled only by ResolveReferences and are not exported.
        /// </summary>
        public string StatusTagPath { get; set; }
        public TagInst StatusTag { get; set; }
        public string AdvStatusTagPath { get; set; }
        public TagInst AdvStatusTag { get; set; }
        public string ResetStatsTagPath { get; set; }
        public TagInst ResetStatsTag { get; set; }

        private LogSettings _logSettings;

        /// <summary>
        /// Raises a change notification only when a different object is assigned; SFQSettings and
        /// ExeTimer follow the same rule.
        /// </summary>
        public LogSettings LogSettings
        {
            get { return _logSettings; }
            set
            {
                if (value != _logSettings)
                {
                    _logSettings = value;
                    OnPropertyChanged("LogSettings");
                }
            }
        }

        private SFQSettings _sfqSettings;
        public SFQSettings SFQSettings
        {
            get { return _sfqSettings; }
            set
            {
                if (_sfqSettings != value)
                {
                    _sfqSettings = value;
                    OnPropertyChanged("SFQSettings");
                }
            }
        }
        private FailoverSettings _failoverSettings;

        /// <summary>
        /// Unlike the other settings properties, this raises the notification on every assignment,
        /// even of the same object.
        /// </summary>
        public FailoverSettings FailoverSettings
        {
            get { return _failoverSettings; }
            set
            {
                _failoverSettings = value;
                OnPropertyChanged("FailoverSettings");
            }
        }

        /// <summary>
        /// Written with ToString and read with Enum.Parse, so the XML holds the member name.
        /// </summary>
        public EndpointState StartupState { get; set; }

        private TimeSpan _mExeTimer = TimeSpan.FromSeconds(0);
        /// <summary>
        /// How long the endpoint has been in command execution
        /// </summary>
        public TimeSpan ExeTimer
        {
            get { return _mExeTimer; }
            set
            {
                if (!TimeSpan.Equals(value, _mExeTimer))
                {
                    _mExeTimer = value;
                    OnPropertyChanged("ExeTimer");
                }
            }
        }

        /// <summary>
        /// The 30000 default stays when the XML has no RetryDelay attribute; the value is written
        /// and read in invariant number format.
        /// </summary>
        public int RetryDelay { get; set; } = 30000;

        public virtual bool IsNoSQLDB
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base accept rather than overriding it; a call through
        /// a reference typed as the base class does not reach this method.
        /// </summary>
        public new void accept(Visitor visitor)
        {
            visitor.visit(this);
        }

        /// <summary>
        /// The base endpoint reports None; FtpEndpoint, for example, returns Application.
        /// </summary>
        public virtual AdapterType GetAdapterType()
        {
            return AdapterType.None;
        }

        protected virtual void Init()
        {
            _sfqSettings = new SFQSettings();
        }

        /// <summary>
        /// Starts from the base element named "Endpoint"; subclasses call this and then add their
        /// own attributes, as FtpEndpoint does with Type, Dir and Prefix.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export("Endpoint", doc);
            elem.SetAttribute("StartupState", StartupState.ToString());
            elem.SetAttribute("RetryDelay", RetryDelay.ToString(NumberFormatInfo.InvariantInfo));
            elem.SetAttribute("StatusTag", StatusTagPath);
            elem.SetAttribute("AdvStatusTag", AdvStatusTagPath);
            elem.SetAttribute("ResetStatsTag", ResetStatsTagPath);
            elem.SetAttribute("ExeTimer", _mExeTimer.TotalMilliseconds.ToString(NumberFormatInfo.InvariantInfo));

            if (_logSettings != null)
            {
                elem.AppendChild(_logSettings.Export(doc));
            }

            if (_sfqSettings != null)
            {
                elem.AppendChild(_sfqSettings.Export(doc));
            }

            if (_failoverSettings != null)
            {
                elem.AppendChild(_failoverSettings.Export(doc));
            }

            return elem;
        }

        /// <summary>
        /// MemberwiseClone first copies every field, including Adapter and the resolved tag
        /// objects. CopySettings then replaces the three settings objects with the results of their
        /// Clone methods, so the copy gets new settings objects.
        /// </summary>
        public override object Clone()
        {
            Endpoint endpoint = MemberwiseClone() as Endpoint;
            endpoint.CopySettings(this);
            return endpoint;
        }

        /// <summary>
        /// Copies through the property setters, so LogSettings, SFQSettings, FailoverSettings and
        /// ExeTimer raise their change notifications on this object. StatusTag, AdvStatusTag and
        /// ResetStatsTag are not copied; they stay as they were until ResolveReferences runs.
        /// </summary>
        public virtual void CopySettings(Endpoint endpoint)
        {
            Name = endpoint.Name;
            IsValid = endpoint.IsValid;
            ReasonInvalid = endpoint.ReasonInvalid;
            StartupState = endpoint.StartupState;
            RetryDelay = endpoint.RetryDelay;
            StatusTagPath = endpoint.StatusTagPath;
            AdvStatusTagPath = endpoint.AdvStatusTagPath;
            ResetStatsTagPath = endpoint.ResetStatsTagPath;
            ExeTimer = endpoint.ExeTimer;

            if (endpoint._logSettings != null)
            {
                LogSettings = (LogSettings)endpoint._logSettings.Clone();
            }
            else
            {
                LogSettings = null;
            }

            if (endpoint._sfqSettings != null)
            {
                SFQSettings = (SFQSettings)endpoint._sfqSettings.Clone();
            }
            else
            {
                SFQSettings = null;
            }

            if (endpoint._failoverSettings != null)
            {
                FailoverSettings = (FailoverSettings)endpoint._failoverSettings.Clone();
            }
            else
            {
                FailoverSettings = null;
            }
        }

        /// <summary>
        /// Scans every message path of every project and keeps those whose return or destination
        /// endpoint path equals this endpoint's Path, using a case-sensitive string comparison.
        /// </summary>
        public IList<MessagePath> GetEndpointMessagePaths(Config config)
        {
            List<MessagePath> retVal = new List<MessagePath>();
            foreach (Project project in config.Projects)
            {
                foreach (MessagePath messagePath in project.MessagePaths)
                {
                    if (Path.Equals(messagePath.ReturnEndpointPath))
                    {
                        retVal.Add(messagePath);
                    }
                    if (Path.Equals(messagePath.DestEndpointPath))
                    {
                        retVal.Add(messagePath);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns true if the status tag of this endpoint is the specified tag.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public virtual bool DependsOn(TagInst tag)
        {
            // Compares only StatusTagPath, against both the tag's full and short path; the
            // advanced status and reset stats tags do not count.
            return (StatusTagPath == tag.Path || StatusTagPath == tag.ShortPath);
        }

        /// <summary>
        /// Resets IsValid to true, then checks the three tag paths in order. Each failed check sets
        /// IsValid false and overwrites ReasonInvalid, so when several fail, the reason from the
        /// last one remains. An empty path clears the matching tag property and counts as valid.
        /// The result of ResolvePath is cast to TagInst, which throws if the path resolves to
        /// another kind of object.
        /// </summary>
        public virtual void ResolveReferences(Config config)
        {
            if (_logSettings != null)
            {
                _logSettings.ResolveReferences(config);
            }

            if (_sfqSettings != null)
            {
                _sfqSettings.ResolveReferences(config);
            }

            IsValid = true;
            ReasonInvalid = null;
            // The status tag must be a non-array INT32 or INT16. The checks run as an else-if
            // chain, so a missing tag is reported before a wrong type, and a wrong type before an
            // array.
            if (!string.IsNullOrEmpty(StatusTagPath))
            {
                StatusTag = (TagInst)config.ResolvePath(StatusTagPath);
                if (StatusTag == null)
                {
                    IsValid = false;
                    ReasonInvalid = "Status tag " + StatusTagPath + " is missing";
                }
                else if ((StatusTag.Type.BaseType != Config.BaseType.INT32) && (StatusTag.Type.BaseType != Config.BaseType.INT16))
                {
                    IsValid = false;
                    ReasonInvalid = "Status tag " + StatusTagPath + " does not have type INT32 or INT16";
                }
                else if (StatusTag.Type.ArrayDims != null)
                {
                    IsValid = false;
                    ReasonInvalid = "Status tag " + StatusTagPath + " is an array and should not be!";
                }
            }
            else
            {
                StatusTag = null;
            }

            if (!string.IsNullOrEmpty(AdvStatusTagPath))
            {
                AdvStatusTag = (TagInst)config.ResolvePath(AdvStatusTagPath);
                if (AdvStatusTag == null)
                {
                    IsValid = false;
                    ReasonInvalid = "Advanced status tag " + AdvStatusTagPath + " is missing";
                }
                else
                {
                    // ValidateAdvStatusTag also requires the tag to be writeable, so a well-formed
                    // but read-only tag still makes the endpoint invalid.
                    string msg;
                    if (!ValidateAdvStatusTag(AdvStatusTag, out msg))
                    {
                        IsValid = false;
                        ReasonInvalid = AdvStatusTagPath + ": " + msg;
                    }
                }
            }
            else
            {
                AdvStatusTag = null;
            }

            if (!string.IsNullOrEmpty(ResetStatsTagPath))
            {
                ResetStatsTag = (TagInst)config.ResolvePath(ResetStatsTagPath);
                if (ResetStatsTag == null)
                {
                    IsValid = false;
                    ReasonInvalid = "Reset stats tag " + ResetStatsTagPath + " is missing";
                }
                else
                {
                    // ValidateResetStatsTag requires a non-array INT32 tag and, unlike the
                    // advanced status check, does not look at whether the tag is writeable.
                    string msg;
                    if (!ValidateResetStatsTag(ResetStatsTag, out msg))
                    {
                        IsValid = false;
                        ReasonInvalid = ResetStatsTagPath + ": " + msg;
                    }
                }
            }
            else
            {
                ResetStatsTag = null;
            }
        }

        /// <summary>
        /// Implement this in subclasses to create tags that are associated
        /// with specific devices.
        /// </summary>
        public virtual void GenerateTagInsts(UIConfig config,
                                             Dictionary<string, TagInst> newTags,
                                             Dictionary<string, StructDef> newStructs,
                                             bool bForceWritable)
        {
            // Only the status tag is created here; CreateDeviceTagInst fills the new-tag and
            // new-struct dictionaries. A status tag of any type other than INT32 or INT16 stops
            // generation with a ValidationException, and bForceWritable marks the created tag
            // writeable.
            if (!string.IsNullOrEmpty(StatusTagPath))
            {
                bool newStructInst;
                TagInst statusTag = config.CreateDeviceTagInst(newStructs, newTags, StatusTagPath, false, false, out newStructInst);
                if ((statusTag.Type.BaseType != Config.BaseType.INT32) && (statusTag.Type.BaseType != Config.BaseType.INT16))
                {
                    throw new ValidationException("Status tag type must be INT32 or INT16.");
                }
                if (bForceWritable)
                {
                    statusTag.Writeable = true;
                }
            }
        }

        /// <summary>
        /// Returns true if any tags are in use, eg there is a status tag
        /// </summary>
        /// <returns></returns>
        public virtual bool tagsInUse()
        {
            // Looks only at the status tag path.
            return !string.IsNullOrEmpty(StatusTagPath);
        }

        public virtual bool compareTagPaths(string tagPath, Config configInfo)
        {
            bool bRetVal = false;
            // Uses the lookup that ignores errors and returns false when no device is found.
            // Otherwise tagPath must exactly equal the device path, a backslash and the tag name.
            if (!string.IsNullOrEmpty(StatusTagPath))
            {
                DevInst inputDev;
                var tagName = configInfo.GetDevInstFromTagPathIgnoreError(StatusTagPath, out inputDev);
                if (inputDev != null)
                {
                    bRetVal = tagPath == inputDev.Path + "\\" + tagName;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Check for a tag that is used as output, that should not be,
        /// i.e. InputEndpoint is the status tag
        /// eg: /Device<MyDevice>/Tag<MyTag> appears at end of tagPath
        /// </summary>
        /// <param name="tagPath"></param>
        /// <returns></returns>
        public virtual bool checkForTagUsedAsOutput(string tagPath, Config configInfo)
        {
            // Makes the same comparison as compareTagPaths but with the lookup that can throw. Any
            // exception, including one from a null device, is swallowed, and the result stays
            // false.
            bool bRetVal = false;
            try
            {
                if (!string.IsNullOrEmpty(StatusTagPath))
                {
                    DevInst inputDev;
                    var tagName = configInfo.GetDevInstFromTagPath(StatusTagPath, out inputDev);
                    bRetVal = tagPath == inputDev.Path + "\\" + tagName;
                }
            }
            catch (Exception)
            {
                // do nothing
            }
            return bRetVal;
        }

        public virtual bool ChangeDeviceNameInTags(string oldDevName, string newDevName)
        {
            string newTagPath;
            // Only StatusTagPath is rewritten, unlike ChangeTagName and CheckForTagUsed, which
            // cover all three tag paths.
            if (Util.ChangePathDeviceName(oldDevName, newDevName, StatusTagPath, out newTagPath))
            {
                StatusTagPath = newTagPath;
                return true;
            }
            return false;
        }

        public virtual bool CheckForDeviceUsed(string devName)
        {
            return Util.PathContainsDeviceName(devName, StatusTagPath);
        }

        public virtual bool CheckForTagUsed(string tagPath, bool bExactMatch)
        {
            // Stops at the first of the three paths that contains the tag.
            return Util.PathContainsTagName(tagPath, StatusTagPath, bExactMatch) ||
                Util.PathContainsTagName(tagPath, AdvStatusTagPath, bExactMatch) ||
                Util.PathContainsTagName(tagPath, ResetStatsTagPath, bExactMatch);
        }

        public virtual bool ChangeTagName(string oldTagName, string newTagName, bool isArray, bool isStruct)
        {
            // All three paths are tried without stopping at the first change, so a tag used in
            // several of them is renamed in each; the result is true if any path changed.
            bool bRetVal = false;
            string newTagPath;
            if (Util.ChangePathTagName(oldTagName, newTagName, isArray, isStruct, StatusTagPath, out newTagPath))
            {
                StatusTagPath = newTagPath;
                bRetVal = true;
            }
            if (Util.ChangePathTagName(oldTagName, newTagName, isArray, isStruct, AdvStatusTagPath, out newTagPath))
            {
                AdvStatusTagPath = newTagPath;
                bRetVal = true;
            }
            if (Util.ChangePathTagName(oldTagName, newTagName, isArray, isStruct, ResetStatsTagPath, out newTagPath))
            {
                ResetStatsTagPath = newTagPath;
                bRetVal = true;
            }
            return bRetVal;
        }

        public virtual bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            return false;
        }

        /// <summary>
        /// Make whatever checks are necessary for the endpoint configuration,
        /// and attempt to make a connection.
        /// This is virtual to be specifically overridden in the subclass.
        /// </summary>
        public virtual string ValidateConnection(Adapter parent)
        {
            // The base endpoint returns a message instead of performing any check.
            return "This endpoint does not support connection validation.";
        }

        /// <summary>
        /// Check whether a particular SMTP profile is in use
        /// </summary>
        /// <returns></returns>
        public bool SMTPProfileInUse(string profileName, List<string> usedByList)
        {
            // Both checks run, and each may add an entry to usedByList, so one endpoint can report
            // the profile more than once; the result is true if either check finds it. The
            // null-conditional skips the SFQ check when SFQSettings or its SMTPSettings is null.
            bool bRetVal = LogSettings != null && LogSettings.SMTPProfileInUse(profileName, usedByList, Path + " tx log");

            if (SFQSettings?.SMTPSettings != null)
            {
                if (SFQSettings.SMTPSettings.ProfileName == profileName)
                {
                    var s = "The SMTP Profile '" + profileName + "' is used by '" + Path + "' S&F for SMTP export.";
                    usedByList.Add(s);
                    bRetVal = true;
                }
            }

            return bRetVal;
        }

        public void RenameStatusTag(string newPath)
        {
            // Sets only the path; StatusTag keeps the old object until ResolveReferences runs
            // again.
            StatusTagPath = newPath;
        }

        public void RenameAdvStatusTag(string newPath)
        {
            AdvStatusTagPath = newPath;
        }

        public void RenameResetStatsTag(string newPath)
        {
            ResetStatsTagPath = newPath;
        }

        /// <summary>
        /// Empty in the base endpoint, which keeps no request or response tag of its own.
        /// </summary>
        public virtual void RenameRequestTag(string newPath)
        {

        }

        public virtual void RenameResponseTag(string newPath)
        {

        }

        /// <summary>
        /// Checks the first nine members of the basic status structure by position, name and type:
        /// eight INT32 counters followed by one FLOAT32 value, where the messages call these DINT
        /// and REAL. Members after the ninth are not examined. ElementAt throws
        /// ArgumentOutOfRangeException when the structure has fewer members, and a missing
        /// StructDef raises NullReferenceException; the caller turns both into its generic message.
        /// The array check runs only after every member passes.
        /// </summary>
        private static bool Validate_tMgrEndpointStatus(BinaryDataType type, out string msg, string helpTip)
        {
            StructMbr mbr = type.StructDef.StructMbrs.ElementAt(0);
            if (mbr.Name != "SuccessfulMsgs" ||
                (mbr.Type.BaseType != Config.BaseType.INT32))
            {
                msg = "The first member of the advanced status tag UDT must be 'SuccessfulMsgs' of type DINT." + helpTip;
                return false;
            }
            mbr = type.StructDef.StructMbrs.ElementAt(1);
            if (mbr.Name != "Errors" ||
                (mbr.Type.BaseType != Config.BaseType.INT32))
            {
                msg = "The second member of the advanced status tag UDT must be 'Errors' of type DINT." + helpTip;
                return false;
            }
            mbr = type.StructDef.StructMbrs.ElementAt(2);
            if (mbr.Name != "Timeouts" ||
                (mbr.Type.BaseType != Config.BaseType.INT32))
            {
                msg = "The third member of the advanced status tag UDT must be 'Timeouts' of type DINT." + helpTip;
                return false;
            }
            mbr = type.StructDef.StructMbrs.ElementAt(3);
            if (mbr.Name != "Overruns" ||
                (mbr.Type.BaseType != Config.BaseType.INT32))
            {
                msg = "The fourth member of the advanced status tag UDT must be 'Overruns' of type DINT." + helpTip;
                return false;
            }
            mbr = type.StructDef.StructMbrs.ElementAt(4);
            if (mbr.Name != "MsgsActive" ||
                (mbr.Type.BaseType != Config.BaseType.INT32))
            {
                msg = "The fifth member of the advanced status tag UDT must be 'MsgsActive' of type DINT." + helpTip;
                return false;
            }
            mbr = type.StructDef.StructMbrs.ElementAt(5);
            if (mbr.Name != "MsgsInQ" ||
                (mbr.Type.BaseType != Config.BaseType.INT32))
            {
                msg = "The sixth member of the advanced status tag UDT must be 'MsgsInQ' of type DINT." + helpTip;
                return false;
            }
            mbr = type.StructDef.StructMbrs.ElementAt(6);
            if (mbr.Name != "MsgsDropped" ||
                (mbr.Type.BaseType != Config.BaseType.INT32))
            {
                msg = "The seventh member of the advanced status tag UDT must be 'MsgsDropped' of type DINT." + helpTip;
                return false;
            }
            mbr = type.StructDef.StructMbrs.ElementAt(7);
            if (mbr.Name != "MsgsExpired" ||
                (mbr.Type.BaseType != Config.BaseType.INT32))
            {
                msg = "The eighth member of the advanced status tag UDT must be 'MsgsExpired' of type DINT." + helpTip;
                return false;
            }
            mbr = type.StructDef.StructMbrs.ElementAt(8);
            if (mbr.Name != "QPercentFull" ||
                (mbr.Type.BaseType != Config.BaseType.FLOAT32))
            {
                msg = "The ninth member of the advanced status tag UDT must be 'QPercentFull' of type REAL." + helpTip;
                return false;
            }


            if (type.ArrayDims != null)
            {
                msg = "The advanced status tag cannot be an array.";
                return false;
            }

            msg = "Validation successful";
            return true;
        }

        /// <summary>
        /// Accepts only a writeable tag whose type is a structure named tMgrEndpointStatus or
        /// tMgrFullEndpointStatus. For the full type, the first member must itself be a structure
        /// that passes the basic layout check, followed by six more members in fixed order. Checks
        /// stop at the first failure, so msg describes one problem; a passing tag gets "Validation
        /// successful".
        /// </summary>
        public static bool ValidateAdvStatusTag(TagInst tag, out string msg)
        {
            // Appended to most layout failure messages, but not to the missing-tag, array or
            // writeability messages.
            const string helpTip =
                "\n\nTo monitor advanced status for an endpoint you must create a UDT tag of either tMgrEndpointStatus or tMgrFullEndpointStatus type. " +
                "Under your Documents folder there is a folder named: My eATM tManager Files/Examples/AdvancedStatus. " +
                "There you will find the tMgrEndpointStatus.L5X and tMgrFullEndpointStatus.L5X files which you can import into RSLogix 5000 or Studio 5000 to create the tMgrEndpointStatus and tMgrFullEndpointStatus UDT definitions.";
            try
            {
                if (tag == null)
                {
                    msg = "The specified advanced status tag does not exist.";
                    return false;
                }
                if ((tag.Type.BaseType != Config.BaseType.STRUCT) ||
                    ((tag.Type.StructName != "tMgrEndpointStatus") && (tag.Type.StructName != "tMgrFullEndpointStatus")))
                {
                    msg = "The advanced status tag must be a UDT of either 'tMgrEndpointStatus' or 'tMgrFullEndpointStatus' type." + helpTip;
                    return false;
                }

                if (tag.Type.StructName.Equals("tMgrEndpointStatus"))
                {
                    if (!Validate_tMgrEndpointStatus(tag.Type, out msg, helpTip))
                    {
                        return false;
                    }
                }
                else if (tag.Type.StructName.Equals("tMgrFullEndpointStatus"))
                {
                    StructMbr mbr = tag.Type.StructDef.StructMbrs.ElementAt(0);
                    if (mbr.Name != "tMgrEndpStat" ||
                        (mbr.Type.BaseType != Config.BaseType.STRUCT))
                    {
                        msg = "The first member of the full advanced status tag UDT must be 'tMgrEndpStat' of type 'tMgrEndpointStatus' UDT." + helpTip;
                        return false;
                    }

                    if (!Validate_tMgrEndpointStatus(mbr.Type, out msg, helpTip))
                    {
                        return false;
                    }

                    mbr = tag.Type.StructDef.StructMbrs.ElementAt(1);
                    if (mbr.Name != "LastXact" ||
                        (mbr.Type.BaseType != Config.BaseType.FLOAT32))
                    {
                        msg = "The second member of the full advanced status tag UDT must be 'LastXact' of type REAL." + helpTip;
                        return false;
                    }
                    mbr = tag.Type.StructDef.StructMbrs.ElementAt(2);
                    if (mbr.Name != "AvgXact" ||
                        (mbr.Type.BaseType != Config.BaseType.FLOAT32))
                    {
                        msg = "The third member of the full advanced status tag UDT must be 'AvgXact' of type REAL." + helpTip;
                        return false;
                    }
                    mbr = tag.Type.StructDef.StructMbrs.ElementAt(3);
                    if (mbr.Name != "MinXact" ||
                        (mbr.Type.BaseType != Config.BaseType.FLOAT32))
                    {
                        msg = "The fourth member of the full advanced status tag UDT must be 'MinXact' of type REAL." + helpTip;
                        return false;
                    }
                    mbr = tag.Type.StructDef.StructMbrs.ElementAt(4);
                    if (mbr.Name != "MaxXact" ||
                        (mbr.Type.BaseType != Config.BaseType.FLOAT32))
                    {
                        msg = "The fifth member of the full advanced status tag UDT must be 'MaxXact' of type REAL." + helpTip;
                        return false;
                    }
                    mbr = tag.Type.StructDef.StructMbrs.ElementAt(5);
                    if (mbr.Name != "FailedOver" ||
                        (mbr.Type.BaseType != Config.BaseType.INT32))
                    {
                        msg = "The sixth member of the full advanced status tag UDT must be 'FailedOver' of type DINT." + helpTip;
                        return false;
                    }
                    mbr = tag.Type.StructDef.StructMbrs.ElementAt(6);
                    // LastError must be a STRING whose ElementSize is 83; a string member of any
                    // other size is rejected with the same message.
                    if (mbr.Name != "LastError" ||
                        (mbr.Type.BaseType != Config.BaseType.STRING) ||
                        (mbr.Type.ElementSize != 83))
                    {
                        msg = "The seventh member of the full advanced status tag UDT must be 'LastError' of type STRING." + helpTip;
                        return false;
                    }

                    // This checks the outer tag itself; the nested member's own array check
                    // already ran in Validate_tMgrEndpointStatus.
                    if (tag.Type.ArrayDims != null)
                    {
                        msg = "The full advanced status tag cannot be an array.";
                        return false;
                    }
                }
                // Applied to both structure types once their layout checks pass.
                if (!tag.Writeable)
                {
                    msg = "The advanced status tag specified has not been configured as a writeable tag.\n" +
                           "To make it writeable, go to the Tag List, right-click on the tag and select " +
                           "\"Make tag writeable\".";
                    return false;
                }
                msg = "Validation successful";
                return true;
            }
            catch (ValidationException ex)
            {
                msg = ex.Message;
                return false;
            }
            catch (NullReferenceException)
            {
                // Reached when the type has no structure definition or a member type is missing;
                // the out-of-range case below covers structures with too few members.
                msg = "The advanced status tag definition is incorrect." + helpTip;
                return false;
            }
            catch (ArgumentOutOfRangeException)
            {
                msg = "The advanced status tag definition is incorrect." + helpTip;
                return false;
            }
        }

        /// <summary>
        /// Requires a non-array INT32 tag. A NullReferenceException, for example from a tag whose
        /// Type is null, is reported as a missing tag.
        /// </summary>
        public static bool ValidateResetStatsTag(TagInst tag, out string msg)
        {
            try
            {
                if (tag == null)
                {
                    msg = "The specified reset stats tag does not exist.";
                    return false;
                }
                if (tag.Type.BaseType != Config.BaseType.INT32)
                {
                    msg = "The reset stats tag must of type DINT.";
                    return false;
                }
                if (tag.Type.ArrayDims != null)
                {
                    msg = "The reset stats tag cannot be an array.";
                    return false;
                }
                msg = "Validation successful";
                return true;
            }
            catch (ValidationException ex)
            {
                msg = ex.Message;
                return false;
            }
            catch (NullReferenceException)
            {
                msg = "The specified reset stats tag does not exist.";
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string by default; the method is virtual so subclasses can replace it.
        /// </summary>
        public virtual string ImportSchemaFromEndpoint()
        {
            {
                return "";
            }
        }
    }
}
