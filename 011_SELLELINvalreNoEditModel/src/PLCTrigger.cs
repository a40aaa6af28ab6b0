/*
 * Models a PLC trigger for an automation configuration. It loads its settings from XML, exports
 * them back, checks them against the configuration's tags and devices, and builds the tag group
 * that message path maps read. The trigger type decides which timing fields are used: a period and
 * scan timer, a schedule list, or a source device and instance id. The condition decides which of
 * the variable, reference and tolerance paths are exported, searched, renamed and validated.
 * CreateTagGroupAndResolveTagReferences runs GenerateTagInsts before CreateSchema, so tags are
 * created and checked before schema offsets are laid out.
 */
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// Represents a PLC trigger
    /// </summary>
    public class PLCTrigger : Trigger
    {
        #region Private Members
        /// <summary>
        /// The condition controls most of this class. Comparison and BAND conditions use both the
        /// variable and the reference paths, CHANGE uses only the variable, and any other condition
        /// uses neither of them.
        /// </summary>
        private TriggerCondition m_condition;
        /// <summary>
        /// The type decides which fields the XML constructor reads and Export writes. Fields that
        /// belong to the other types keep their values but are not saved.
        /// </summary>
        private TriggerType m_type = TriggerType.Periodic;
        private string m_variable = null;
        private string m_reference = null;
        /// <summary>
        /// Tolerance is kept as text. It is exported only when non-empty and only for the
        /// comparison and CHANGE conditions, and BAND never writes it.
        /// </summary>
        private string m_tolerance = null;
        /// <summary>
        /// Only Event triggers load or export the source device. ResolveReferences still checks any
        /// non-empty value against config.GlobalDevs, whatever the type.
        /// </summary>
        private string srcDev = null;

#endregion

        #region Public Properties

        /// <summary>
        /// Matches IsSchemaTypeCompatible, which accepts only the Automation schema type.
        /// </summary>
        public override Adapters.AdapterType GetAdapterType() { return AdapterType.Automation; }
        /// <summary>
        /// This is the same string that Export writes into the element's Type attribute.
        /// </summary>
        public override string GetTriggerType() { return "PLCTrigger"; }

        /// <summary>
        /// The starting value is one second. An Event or Scheduled trigger loaded from XML never
        /// touches the period, so it keeps this value.
        /// </summary>
        private TimeSpan m_period = new TimeSpan(0, 0, 0, 1, 0); // each second
        /// <summary>
        /// Defaults to zero. The ScanTimer setter accepts any value, including zero.
        /// </summary>
        private TimeSpan m_scanTimer = new TimeSpan(0, 0, 0, 0, 0);
        /// <summary>
        /// Init and the full constructor add a default entry. The XML constructor fills this list
        /// from the _Schedule attribute instead.
        /// </summary>
        private ObservableCollection<ScheduledPeriod> m_scheduledTimes = new ObservableCollection<ScheduledPeriod>();

        /// <summary>
        /// 1024 is the lowest value the MsgInstID setter accepts, so a new trigger starts inside
        /// the allowed range.
        /// </summary>
        private int msgInstID = 1024;

        #region Constructors
        public PLCTrigger(Adapter parent)
            : base(parent)
        {
            // Both short constructors share Init, so they start with identical defaults: the
            // CHANGE condition, a Periodic type, a 1000 ms period and one schedule entry.
            Init();
        }

        public PLCTrigger(Adapter parent, string name)
            : base(parent, name)
        {
            Init();
        }

        /// <summary>
        /// Writes the fields directly and bypasses the property setters. A zero period is therefore
        /// accepted here and no PropertyChanged is raised. Reference and tolerance always start
        /// null.
        /// </summary>
        public PLCTrigger(Adapter parent, string name, TriggerType type, TimeSpan period, string variable, TriggerCondition condition, Schema schema)
            : base(parent, name)
        {
            m_condition = condition;
            m_variable = variable;
            m_reference = null;
            m_tolerance = null;
            m_type = type;
            m_period = period;
            m_startState = TriggerState.Stopped;

            // The schema is stored exactly as passed in, and may be null. CreateSchema later
            // replaces it.
            this.schema = schema;

            //Add the default schedule @ midnight
            m_scheduledTimes.Add(new ScheduledPeriod("Sun:0:0:0"));
        }

        /// <summary>
        /// Common initialization
        /// </summary>
        private void Init()
        {
            // CHANGE needs only a variable path. Export and the tag scans therefore ignore the
            // reference for a default trigger.
            m_condition = TriggerCondition.CHANGE;
            m_variable = null;
            m_reference = null;
            m_tolerance = null;
            m_type = TriggerType.Periodic;
            // This is the same one second as the field initializer. The Period setter is not used,
            // so no change notification is raised.
            m_period = TimeSpan.FromMilliseconds(1000);
            m_startState = TriggerState.Stopped;

            //Add the default schedule @ midnight
            m_scheduledTimes.Add(new ScheduledPeriod("Sun:0:0:0"));
        }
        #endregion

        /// <summary>
        /// Constructor that imports a trigger from an XML element
        /// </summary>
        public PLCTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory configObjectFactory)
            : base(parent, elem, configObjectFactory)
        {
            //Retrieve the type
            string sType = elem.GetAttribute("_Type");

            // An empty value or the name "Poll" both load as Periodic. Any other value must match
            // a TriggerType name exactly, otherwise Enum.Parse throws and the trigger fails to
            // load.
            if (string.IsNullOrEmpty(sType))
                m_type = TriggerType.Periodic;
            else if (sType == "Poll")
                m_type = TriggerType.Periodic;
            else
                m_type = (TriggerType)Enum.Parse(typeof(TriggerType), sType);

            //Retrieve the period depending on the type
            switch (m_type)
            {
                // Both timing attributes are read as invariant-culture milliseconds. For example,
                // "250" becomes 250 ms and "1.5" becomes 1.5 ms. A missing attribute gives zero,
                // which is stored directly even though the Period setter would reject zero.
                case TriggerType.Periodic:
                    //Retrieve the period
                    string sPeriod = elem.GetAttribute("_Period");

                    if (string.IsNullOrEmpty(sPeriod))
					{
						m_period = new TimeSpan(0, 0, 0, 0, 0);
                    }
					else
					{
						m_period = TimeSpan.FromMilliseconds((double.Parse(sPeriod, CultureInfo.InvariantCulture)));
					}

					// The scan timer follows the same rule as the period: invariant-culture
					// milliseconds, and zero when the attribute is absent.
					string sScanTimer = elem.GetAttribute("_ScanTimer");

					if (string.IsNullOrEmpty(sScanTimer))
					{
						m_scanTimer = new TimeSpan(0, 0, 0, 0, 0);
					}
					else
					{
						m_scanTimer = TimeSpan.FromMilliseconds((double.Parse(sScanTimer, CultureInfo.InvariantCulture)));
					}

					break;

                // The schedule is a comma-separated list, and each piece is passed as-is to the
                // ScheduledPeriod string constructor. Export writes it back with the same
                // separator.
                case TriggerType.Scheduled:
                    m_scheduledTimes.Clear();

                    string[] times = elem.GetAttribute("_Schedule").Split(',');
                    if (times != null)
                    {
                        foreach (string time in times)
                        {
                            m_scheduledTimes.Add(new ScheduledPeriod(time));
                        }
                    }
                    else
                    {
                        //Default the schedule to MIDNIGHT if empty
                        m_scheduledTimes.Add(new ScheduledPeriod());
                    }
                    break;

                case TriggerType.Event:
                    // The device path is stored without any lookup. ResolveReferences later checks
                    // it against the configuration's global devices.
                    srcDev = elem.GetAttribute("_DevPath");
                    // InstId is required for event triggers; a missing or non-numeric attribute
                    // makes Int32.Parse throw and the trigger fails to load. The value goes
                    // straight into the field, so a stored id outside the setter's 1024-4095
                    // (event streams use 4096-65535) still loads.
                    msgInstID = Int32.Parse(elem.GetAttribute("InstId"), CultureInfo.InvariantCulture);
                    break;
            }

            // A missing condition loads as NEVER. Otherwise the text is upper-cased before
            // parsing, so "change" and "CHANGE" both load as CHANGE. An unknown name throws.
            string sCond = elem.GetAttribute("_Condition");

            if (string.IsNullOrEmpty(sCond))
                m_condition = TriggerCondition.NEVER;
            else
                m_condition = (TriggerCondition)Enum.Parse(typeof(TriggerCondition), sCond.ToUpper());

            // XmlElement.GetAttribute returns an empty string for a missing attribute, so these
            // fields become "" rather than null after loading.
            m_variable = elem.GetAttribute("_Variable");
            m_reference = elem.GetAttribute("_Reference");
            m_tolerance = elem.GetAttribute("_Tolerance");

			//Create the schema
			XmlElement schemaElem = (XmlElement)elem.SelectSingleNode("TagGroup");
            // The TagGroup child is optional. Without it, the schema is left as it stood after the
            // base constructor ran.
            if (schemaElem != null)
            {
                schema = configObjectFactory.CreateSchema(schemaElem);
            }
        }

        /// <summary>
        /// Exports the trigger settings.
        /// </summary>
        /// <returns>XmlElement representing the export</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            // The base class creates the Trigger element. This class then adds its type marker and
            // only the attributes that its type and condition use, which mirrors what the XML
            // constructor reads back.
            XmlElement trigElem = base.Export("Trigger", doc);
            trigElem.SetAttribute("Type", "PLCTrigger");
            // The enum name is written, so a trigger loaded from "Poll" is saved again as
            // "Periodic".
            trigElem.SetAttribute("_Type", m_type.ToString());
			switch (m_type)
			{
				case TriggerType.Periodic:  
					// Times are written as invariant-culture milliseconds, matching the
					// double.Parse in the constructor. For example, a one-second period is written
					// as "1000".
					trigElem.SetAttribute("_Period", m_period.TotalMilliseconds.ToString(CultureInfo.InvariantCulture.NumberFormat));
					trigElem.SetAttribute("_ScanTimer", m_scanTimer.TotalMilliseconds.ToString(CultureInfo.InvariantCulture.NumberFormat));
					break;

				case TriggerType.Scheduled:
                    // Each period is turned into text and joined with commas. The schedule reads
                    // back the same way only if no ScheduledPeriod text contains a comma, because
                    // the constructor splits on commas.
                    IEnumerable<string> times = from time in m_scheduledTimes
                                                select time.ToString();

                    trigElem.SetAttribute("_Schedule", string.Join(",", times.ToArray()));
                    break;

                case TriggerType.Event:
                    trigElem.SetAttribute("_DevPath", SrcDev);
                    // The id is written in invariant-culture form, and the constructor reads it
                    // back with Int32.Parse.
                    trigElem.SetAttribute("InstId", MsgInstID.ToString(CultureInfo.InvariantCulture.NumberFormat));
                    break;
			}

              // The condition name is always written. A condition that matches none of the cases
              // below, such as NEVER, gets no path attributes at all.
              trigElem.SetAttribute("_Condition", m_condition.ToString());

			switch (m_condition)
			{
				case TriggerCondition.EQ:
				case TriggerCondition.NEQ:
				case TriggerCondition.LT:
				case TriggerCondition.LTE:
				case TriggerCondition.GT:
				case TriggerCondition.GTE:
				case TriggerCondition.EEQ:
				case TriggerCondition.ENEQ:
				case TriggerCondition.ELT:
				case TriggerCondition.ELTE:
				case TriggerCondition.EGT:
				case TriggerCondition.EGTE:
					trigElem.SetAttribute("_Variable", m_variable);
					trigElem.SetAttribute("_Reference", m_reference);
					if(!string.IsNullOrEmpty(m_tolerance))
					{
						trigElem.SetAttribute("_Tolerance", m_tolerance);
					}
					break;

				// BAND conditions write the variable and reference but never the tolerance, even
				// when a tolerance is set.
				case TriggerCondition.BAND:
				case TriggerCondition.EBAND:
					trigElem.SetAttribute("_Variable", m_variable);
					trigElem.SetAttribute("_Reference", m_reference);
					break;

				// CHANGE writes only the variable, plus the tolerance when it is non-empty. Any
				// stored reference is dropped from the export.
				case TriggerCondition.CHANGE:
					trigElem.SetAttribute("_Variable", m_variable);
					if(!string.IsNullOrEmpty(m_tolerance))
					{
						trigElem.SetAttribute("_Tolerance", m_tolerance);
					}
					break;
			}

			return trigElem;
        }
        #endregion

        /// <summary>
        /// Reports problems by setting IsValid and ReasonInvalid instead of throwing. Each failing
        /// check overwrites ReasonInvalid, so only the last failure's message remains. Nothing here
        /// sets IsValid back to true.
        /// </summary>
        public override void ResolveReferences(SELLELIN.valreNo.EditModel.Config config)
        {
            base.ResolveReferences(config);

            //If the variable isn't empty
            if (!string.IsNullOrEmpty(Variable))
            {
                // try to get the tag instance with the variable name
                TagInst tagInst = (TagInst)config.ResolvePath(Variable);

                // ResolvePath returning null means the variable path names no tag in this
                // configuration.
                if (tagInst == null)
                {
                    IsValid = false;
                    ReasonInvalid = "Couldn't find the variable tag " + Variable + " in taglist";
                }
                else
                {
                    try 
                    {
                        // validateTriggerTag signals problems with exceptions. They are caught
                        // here and turned into the invalid state, so resolving a configuration
                        // does not stop at the first bad trigger.
                        validateTriggerTag(tagInst);
                    }
                    catch (Exception e)
                    {
                        IsValid = false;
                        ReasonInvalid = e.Message;
                    }
                }
            }

            if (!string.IsNullOrEmpty(Reference))
            {
                // try to get the tag instance with the reference name
                var tagInst = (TagInst)config.ResolvePath(Reference);

                // A reference that is not a tag may be a literal constant. Util.checkConst is
                // expected to throw when the text is neither, and only then is the trigger marked
                // invalid.
                if (tagInst == null)
                {
                    // reference could also be a constant, test for this here
                    try
                    {
                        SELLELIN.valreNo.EditModel.DataType returnType;
                        Util.checkConst(Reference, false, out returnType);
                    }
                    catch (Exception)
                    {
                        IsValid = false;
                        ReasonInvalid = "Couldn't find reference tag " + Reference + " in taglist";
                    }
                }
                else
                {
                    try
                    {
                        validateTriggerTag(tagInst);
                    }
                    catch (Exception e)
                    {
                        IsValid = false;
                        ReasonInvalid = e.Message;
                    }
                }
            }

            //If the source device is invalid, mark the trigger as invalid
            if (!string.IsNullOrEmpty(SrcDev) && !config.GlobalDevs.ContainsKey(SrcDev))
            {
                IsValid = false;
                ReasonInvalid = "Couldn't find device " + SrcDev;
            }

            // Message path stuff here
            foreach (CMessagePathLink link in messagePathLinks)
            {
                // A status tag must resolve to a scalar INT32 or INT16. GenerateTagInsts enforces
                // the same rule, but by throwing instead.
                if (!string.IsNullOrEmpty(link.StatusTagName))
                {
                    // try to get the tag instance with the variable name
                    var tagInst = (TagInst)config.ResolvePath(link.StatusTagName);

                    if (tagInst == null)
                    {
                        IsValid = false;
                        ReasonInvalid = "Couldn't find the variable tag " + link.StatusTagName;
                    }
                    else
                    {
                        if (tagInst.Type.BaseType != Config.BaseType.INT32 &&
                            tagInst.Type.BaseType != Config.BaseType.INT16)
                        {
                            IsValid = false;
                            ReasonInvalid = "The status tag " + link.StatusTagName +
                                " for the message path link is not of type INT32 or INT16!";
                        }
                        else if (tagInst.Type.ArrayDims != null)
                        {
                            IsValid = false;
                            ReasonInvalid = "The status tag " + link.StatusTagName +
                                " for the message path link is an array and should not be!";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies another PLC trigger's settings into this one. Passing any other Trigger subclass
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public override void CopySettings(Trigger trig)
        {
            base.CopySettings(trig);
            var trigger = (PLCTrigger)trig;

            // These setters raise PropertyChanged only for values that differ. Assigning Period
            // through its setter means a zero period is rejected with FormatException.
            Condition = trigger.m_condition;
            Type = trigger.m_type;
            Period = trigger.m_period;
            Variable = trigger.m_variable;
            Reference = trigger.m_reference;
            Tolerance = trigger.m_tolerance;
            // Copied past the MsgInstID setter's range check, as loading does.
            if (msgInstID != trigger.msgInstID)
            {
                // The event id is copied straight into the field, with the change notification
                // raised by hand.
                msgInstID = trigger.msgInstID;
                OnPropertyChanged("MsgInstID");
            }
            SrcDev = trigger.SrcDev;
            ScanTimer = trigger.ScanTimer;
            
            // Copy the scheduled time collection
            m_scheduledTimes = new ObservableCollection<ScheduledPeriod>();

            // Each period is cloned, so the two triggers never share ScheduledPeriod objects. The
            // collection itself is replaced, so a reference obtained earlier from Schedules keeps
            // the old entries.
            foreach (ScheduledPeriod per in trigger.m_scheduledTimes)
                m_scheduledTimes.Add(per.Clone() as ScheduledPeriod);
        }

        /// <summary>
        /// Returns true when the tag is the variable or the reference, or when a schema entry names
        /// it by full or short path. Otherwise the base class decides.
        /// </summary>
        public override bool DependsOn(TagInst tagInst)
        {
            if (Variable == tagInst.Path || Reference == tagInst.Path)
            {
                return true;
            }

            // The cast allows a null schema but throws when the schema is some other Schema type.
            TagGroup tagGroup = (TagGroup)schema;
            if (tagGroup != null)
            {
                foreach (MbrTag mbrTag in tagGroup.Entries)
                {
                    // Entries may be stored by full path or short path, so both forms are
                    // compared.
                    if (mbrTag.TagPath == tagInst.Path ||
                        mbrTag.TagPath == tagInst.ShortPath)
                    {
                        return true;
                    }
                }
            }

            return base.DependsOn(tagInst);
        }

        #region SubObject Handling

        /// <summary>
        /// Reports whether a device appears in any path this trigger uses. Which paths are checked
        /// depends on the condition, and the source device counts only for Event triggers.
        /// </summary>
        public override bool CheckForDeviceUsed(String devName)
        {
            switch (Condition)
            {
                case TriggerCondition.EQ:
                case TriggerCondition.NEQ:
                case TriggerCondition.LT:
                case TriggerCondition.LTE:
                case TriggerCondition.GT:
                case TriggerCondition.GTE:
				case TriggerCondition.EEQ:
				case TriggerCondition.ENEQ:
				case TriggerCondition.ELT:
				case TriggerCondition.ELTE:
				case TriggerCondition.EGT:
				case TriggerCondition.EGTE:
				case TriggerCondition.BAND:
				case TriggerCondition.EBAND:
					// Comparison and BAND conditions use both operands, so both paths are
					// searched. The variable is searched first, and the first match returns true.
					if (Util.PathContainsDeviceName(devName, m_variable))
                    {
                        return true;
                    }

                    if (Util.PathContainsDeviceName(devName, m_reference))
                    {
                        return true;
                    }
                    break;

                case TriggerCondition.CHANGE:
                    if (Util.PathContainsDeviceName(devName, m_variable))
                    {
                        return true;
                    }
                    break;
            }

            // Message path status tags are checked regardless of the condition.
            foreach (CMessagePathLink link in messagePathLinks)
            {
                if (!string.IsNullOrEmpty(link.StatusTagName))
                {
                    if (Util.PathContainsDeviceName(devName, link.StatusTagName))
                    {
                        return true;
                    }
                }
            }

            // if this is a message trigger, check the source device
            if (Type == TriggerType.Event && SrcDev == devName)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds a tag in the condition's paths, the message path status tags, and the
        /// advanced-status and reset-stats tag paths. bExactMatch is passed unchanged to each
        /// Util.PathContainsTagName call.
        /// </summary>
        public override bool CheckForTagUsed(string tagPath, bool bExactMatch)
        {
            switch (Condition)
            {
                case TriggerCondition.EQ:
                case TriggerCondition.NEQ:
                case TriggerCondition.LT:
                case TriggerCondition.LTE:
                case TriggerCondition.GT:
                case TriggerCondition.GTE:
				case TriggerCondition.EEQ:
				case TriggerCondition.ENEQ:
				case TriggerCondition.ELT:
				case TriggerCondition.ELTE:
				case TriggerCondition.EGT:
				case TriggerCondition.EGTE:
				case TriggerCondition.BAND:
				case TriggerCondition.EBAND:
					if (Util.PathContainsTagName(tagPath, m_variable, bExactMatch))
                    {
                        return true;
                    }

                    if (Util.PathContainsTagName(tagPath, m_reference, bExactMatch))
                    {
                        return true;
                    }
                    break;

                case TriggerCondition.CHANGE:
                    if (Util.PathContainsTagName(tagPath, m_variable, bExactMatch))
                    {
                        return true;
                    }
                    break;
            }

            foreach (CMessagePathLink link in messagePathLinks)
            {
                if (!string.IsNullOrEmpty(link.StatusTagName))
                {
                    if (Util.PathContainsTagName(tagPath, link.StatusTagName, bExactMatch))
                    {
                        return true;
                    }
                }
            }

            // The advanced-status and reset-stats paths are checked for every condition, after the
            // condition's own paths and the status tags.
            if(Util.PathContainsTagName(tagPath, AdvStatusTagPath, bExactMatch))
            {
                return true;
            }

            if(Util.PathContainsTagName(tagPath, ResetStatsTagPath, bExactMatch))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only message path status tags count as tags this trigger writes. Matching always uses
        /// the exact form, whatever the caller wants elsewhere.
        /// </summary>
        public override bool checkForTagUsedAsOutput(String tagPath, SELLELIN.valreNo.EditModel.Config config)
        {
            foreach (CMessagePathLink link in messagePathLinks)
            {
                if (!string.IsNullOrEmpty(link.StatusTagName))
                {
                    if (Util.PathContainsTagName(tagPath, link.StatusTagName, true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Renames a device inside the condition's paths by writing the fields directly, so no
        /// PropertyChanged is raised. Both paths are always tried, and the result is true if either
        /// one changed.
        /// </summary>
        public override bool ChangeDeviceNameInCondition(string oldDevName, string newDevName)
        {
            bool bChanged = false;

            switch (Condition)
            {
                case TriggerCondition.EQ:
                case TriggerCondition.NEQ:
                case TriggerCondition.LT:
                case TriggerCondition.LTE:
                case TriggerCondition.GT:
                case TriggerCondition.GTE:
				case TriggerCondition.EEQ:
				case TriggerCondition.ENEQ:
				case TriggerCondition.ELT:
				case TriggerCondition.ELTE:
				case TriggerCondition.EGT:
				case TriggerCondition.EGTE:
				case TriggerCondition.BAND:
				case TriggerCondition.EBAND:
					string sNewVarPath;

                    if (Util.ChangePathDeviceName(oldDevName, newDevName, m_variable, out sNewVarPath))
                    {
                        m_variable = sNewVarPath;
                        bChanged = true;
                    }

                    string sNewRefPath;

                    if (Util.ChangePathDeviceName(oldDevName, newDevName, m_reference, out sNewRefPath))
                    {
                        m_reference = sNewRefPath;
                        bChanged = true;
                    }
                    break;

                case TriggerCondition.CHANGE:
                    string sNewNewPath;

                    if (Util.ChangePathDeviceName(oldDevName, newDevName, m_variable, out sNewNewPath))
                    {
                        m_variable = sNewNewPath;
                        bChanged = true;
                    }
                    break;
            }

            return bChanged;
        }

        /// <summary>
        /// Renames a device inside every non-empty status tag path. The result is true if at least
        /// one link was updated.
        /// </summary>
        public override bool ChangeDeviceNameInTags(string oldDevName, string newDevName)
        {
            bool bChanged = false;
            foreach (CMessagePathLink link in messagePathLinks)
            {
                string sNewPath;

                if (!string.IsNullOrEmpty(link.StatusTagName))
                {
                    if (Util.ChangePathDeviceName(oldDevName, newDevName, link.StatusTagName, out sNewPath))
                    {
                        link.StatusTagName = sNewPath;
                        bChanged = true;
                    }
                }
            }

            return bChanged;
        }


        /// <summary>
        /// Same pattern as ChangeDeviceNameInCondition, but for a tag rename. isArray and isStruct
        /// are passed to Util.ChangePathTagName. For CHANGE only the variable is rewritten.
        /// </summary>
        public override bool ChangeTagNameInCondition(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
        {
            bool bChanged = false;

            switch (Condition)
            {
                case TriggerCondition.EQ:
                case TriggerCondition.NEQ:
                case TriggerCondition.LT:
                case TriggerCondition.LTE:
                case TriggerCondition.GT:
                case TriggerCondition.GTE:
				case TriggerCondition.EEQ:
				case TriggerCondition.ENEQ:
				case TriggerCondition.ELT:
				case TriggerCondition.ELTE:
				case TriggerCondition.EGT:
				case TriggerCondition.EGTE:
				case TriggerCondition.BAND:
				case TriggerCondition.EBAND:
					string sNewVarPath;

                    if (Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, m_variable, out sNewVarPath))
                    {
                        m_variable = sNewVarPath;
                        bChanged = true;
                    }

                    string sNewRefPath;

                    if (Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, m_reference, out sNewRefPath))
                    {
                        m_reference = sNewRefPath;
                        bChanged = true;
                    }
                    break;

                case TriggerCondition.CHANGE:
                    string sNewVarPath2;

                    if (Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, m_variable, out sNewVarPath2))
                    {
                        m_variable = sNewVarPath2;
                        bChanged = true;
                    }
                    break;
            }

            return bChanged;
        }

        /// <summary>
        /// Rewrites status tag paths for a tag rename. The condition paths are handled separately
        /// by ChangeTagNameInCondition.
        /// </summary>
        public override bool ChangeTagName(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
        {
            bool bChanged = false;

            foreach (CMessagePathLink link in messagePathLinks)
            {
                string sNewPath;

                if (!string.IsNullOrEmpty(link.StatusTagName))
                {
                    if (Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, link.StatusTagName, out sNewPath))
                    {
                        link.StatusTagName = sNewPath;
                        bChanged = true;
                    }
                }
            }

            return bChanged;
        }

        /// <summary>
        /// The order matters. Tags must be created and validated before CreateSchema resolves map
        /// entries against them. Status tags are not forced writable here.
        /// </summary>
        public void CreateTagGroupAndResolveTagReferences(
            UIConfig config,
            Dictionary<string, TagInst> newTags,
            Dictionary<string, StructDef> newStructs)
        {
            GenerateTagInsts(config, newTags, newStructs, false);
            CreateSchema(config);
        }

        /// <summary>
        /// Creates or looks up device tags for the condition operands and the status tags, then
        /// checks them. Problems are thrown as ValidationException, unlike ResolveReferences, which
        /// only marks the trigger invalid.
        /// </summary>
        public void GenerateTagInsts(
            UIConfig config,
            Dictionary<string, TagInst> newTags,
            Dictionary<string, StructDef> newStructs,
            bool bForceWritable)
        {
            TagInst refTag = null;
            TagInst varTag = null;
            bool bNew;

            switch (Condition)
            {
                case TriggerCondition.EQ:
                case TriggerCondition.NEQ:
                case TriggerCondition.LT:
                case TriggerCondition.LTE:
                case TriggerCondition.GT:
                case TriggerCondition.GTE:
				case TriggerCondition.EEQ:
				case TriggerCondition.ENEQ:
				case TriggerCondition.ELT:
				case TriggerCondition.ELTE:
				case TriggerCondition.EGT:
				case TriggerCondition.EGTE:
					// The variable and the reference pass different values for the fourth argument
					// of CreateDeviceTagInst. The BAND branch below makes the same two calls.
					varTag = config.CreateDeviceTagInst(newStructs, newTags, m_variable, false, false, out bNew);
                    refTag = config.CreateDeviceTagInst(newStructs, newTags, m_reference, true, false, out bNew);
                    break;

				case TriggerCondition.BAND:
				case TriggerCondition.EBAND:
					varTag = config.CreateDeviceTagInst(newStructs, newTags, m_variable, false, false, out bNew);
					refTag = config.CreateDeviceTagInst(newStructs, newTags, m_reference, true, false, out bNew);
					break;

				case TriggerCondition.CHANGE:
                    varTag = config.CreateDeviceTagInst(newStructs, newTags, m_variable, false, false, out bNew);
                    break;
            }

            // The variable is validated before the reference, so when both are bad, the variable's
            // error is the one reported.
            if (varTag != null)
            {
                validateTriggerTag(varTag);
            }

            if (refTag != null)
            {
                validateTriggerTag(refTag);
            }

            foreach (CMessagePathLink link in messagePathLinks)
            {
                if (!string.IsNullOrEmpty(link.StatusTagName))
                {
                    TagInst statusTag = config.CreateDeviceTagInst(newStructs, newTags,
                        link.StatusTagName, false, false, out bNew);

                    // A status tag must be INT32 or INT16 and must not be an array. The first bad
                    // link stops the whole call.
                    if (statusTag.Type.BaseType != Config.BaseType.INT32 &&
                        statusTag.Type.BaseType != Config.BaseType.INT16)
                    {
                        throw new ValidationException("The status tag " + statusTag.Path +
                            " for the message path link is invalid.\n A status tag must be of type INT32 or INT16!");
                    }
                    else if (statusTag.Type.ArrayDims != null)
                    {
                        throw new ValidationException("The status tag " + statusTag.Path +
                            " for the message path link is invalid.\n A status tag cannot be an array!");
                    }

                    // When the caller asks for it, the status tags, which checkForTagUsedAsOutput
                    // treats as outputs, are made writable.
                    if (bForceWritable)
                    {
                        statusTag.Writeable = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the schema as a new TagGroup named after the trigger, throwing away any earlier
        /// entries. Offsets run on across every link's Map and WhereMap, and the final total
        /// becomes the group's DataSize.
        /// </summary>
        public override void CreateSchema(UIConfig config)
        {
            int offset = 0;
            this.schema = new TagGroup(Name);

            foreach (CMessagePathLink link in messagePathLinks)
            {
                if (link.MessagePath != null)
                {
                    // Map is laid out before WhereMap, and the offset carries over between them. A
                    // source already placed by an earlier map is skipped, so it takes no extra
                    // space.
                    var map = link.MessagePath.Map;
                    offset = ResolveMapTags(config, map, offset);
                    offset = ResolveMapTags(config, link.MessagePath.WhereMap, offset);
                }
            }

            ((TagGroup)schema).DataSize = offset;
        }
        #endregion

        /// <summary>
        /// Rejects tags that this condition cannot compare. Checks run in a fixed order: arrays,
        /// CHAR or STRING, the rules for the variable only, then STRUCT. Arrays, text and structs
        /// are allowed only with CHANGE.
        /// </summary>
        public override void validateTriggerTag(TagInst tag)
        {
            // can't handle arrays
			if (tag.Type.ArrayDims != null && tag.Type.ArrayDims.Length > 0 && Condition != TriggerCondition.CHANGE)
			{
				// If the parent holds a same-named tag whose array dimensions differ from this
				// one, InvalidObjectException is thrown instead of the ValidationException below.
				if (tag.Parent.TagInsts.Contains(tag.Name) && 
					!ArrayUtility<int>.isEqual(tag.Parent.TagInsts[tag.Name].Type.ArrayDims, tag.Type.ArrayDims))
				{
					throw new SELLELIN.valreNo.EditModel.Exceptions.InvalidObjectException();
				}

				throw new ValidationException("The tag " + tag.Path + " is an array and may not be used as a trigger variable unless the trigger condition is change!");
			}

			// The same parent-mismatch rule applies to text types. Here a different base type on
			// the parent's same-named tag gives InvalidObjectException.
			if (Condition != TriggerCondition.CHANGE && 
				(tag.Type.BaseType == Config.BaseType.CHAR || tag.Type.BaseType == Config.BaseType.STRING))
            {
				if (tag.Parent.TagInsts.Contains(tag.Name) &&
					tag.Parent.TagInsts[tag.Name].Type.BaseType != tag.Type.BaseType)
				{
					throw new SELLELIN.valreNo.EditModel.Exceptions.InvalidObjectException();
				}
                throw new ValidationException("The tag "+tag.Path+" is of type "+tag.Type.BaseType.ToString()+". Only numeric types are allowed in the trigger!");
            }

			// The BOOL and BAND rules apply only when this tag is the trigger's own variable,
			// compared by short path. A reference tag is never checked by them.
			if (tag.ShortPath == this.Variable)
			{
				switch (this.Condition)
				{
					case TriggerCondition.EQ:
					case TriggerCondition.NEQ:
					case TriggerCondition.LT:
					case TriggerCondition.LTE:
					case TriggerCondition.GT:
					case TriggerCondition.GTE:
					case TriggerCondition.EEQ:
					case TriggerCondition.ENEQ:
					case TriggerCondition.ELT:
					case TriggerCondition.ELTE:
					case TriggerCondition.EGT:
					case TriggerCondition.EGTE:
						// A BOOL variable with any non-empty tolerance is rejected for every
						// comparison condition.
						if (tag.Type.BaseType == Config.BaseType.BOOL && !string.IsNullOrEmpty(Tolerance))
						{
							throw new ValidationException("The Variable tag "
								+ tag.ShortPath
								+ " is of type " + tag.Type.BaseType.ToString()
								+ ". The Tolerance field must be left blank (empty) when using the EQ, NEQ, LT, LTE, GT, GTE, EEQ, ENEQ, ELT, ELTE, EGT, or EGTE conditions to compare the BOOL Variable with the Reference.");
						}
						break;

					// BAND and EBAND accept only signed and unsigned integers of 8 to 64 bits. For
					// example, a BOOL or a floating-point variable falls through to the error
					// branch.
					case TriggerCondition.BAND:
					case TriggerCondition.EBAND:
						if (tag.Type.BaseType == Config.BaseType.UINT8)
						{
							//okay!
						}
						else if (tag.Type.BaseType == Config.BaseType.UINT16)
						{
							//okay!
						}
						else if (tag.Type.BaseType == Config.BaseType.UINT32)
						{
							//okay!
						}
						else if (tag.Type.BaseType == Config.BaseType.UINT64)
						{
							//okay!
						}
						else if (tag.Type.BaseType == Config.BaseType.INT8)
						{
							//okay!
						}
						else if (tag.Type.BaseType == Config.BaseType.INT16)
						{
							//okay!
						}
						else if (tag.Type.BaseType == Config.BaseType.INT32)
						{
							//okay!
						}
						else if (tag.Type.BaseType == Config.BaseType.INT64)
						{
							//okay!
						}
						else
						{
							//not okay!
							if (tag.Parent.TagInsts.Contains(tag.Name) &&
								tag.Parent.TagInsts[tag.Name].Type.BaseType != tag.Type.BaseType)
							{
								throw new SELLELIN.valreNo.EditModel.Exceptions.InvalidObjectException();
							}
							throw new ValidationException("Only int or uint is allowed with the BAND and EBAND trigger conditions!");
						}
						break;					
				}
			}



			// STRUCT tags are allowed only with CHANGE, and the parent-mismatch rule applies here
			// too.
			if (tag.Type.BaseType == Config.BaseType.STRUCT && Condition != TriggerCondition.CHANGE)
			{
				if (tag.Parent.TagInsts.Contains(tag.Name) &&
					tag.Parent.TagInsts[tag.Name].Type.BaseType != tag.Type.BaseType)
				{
					throw new SELLELIN.valreNo.EditModel.Exceptions.InvalidObjectException();
				}

				throw new ValidationException("The tag " + tag.Path + " is of type STRUCT, which is only allowed with trigger condition change!");
			}
		}

		/// <summary>
		/// Adds each map entry's source to the schema and returns the next free offset. A null map
		/// returns the offset unchanged. Tags get MbrTag entries at increasing offsets, while
		/// macros go to MacroEntries and use no space.
		/// </summary>
		private int ResolveMapTags(UIConfig config, Map map, int offset)
        {
            if (map != null)
            {
                foreach (MapEntry entry in map.Entries)
                {
                    if (entry.SrcName != null)
                    {
                        // A source already listed in either collection is skipped. For example, if
                        // Map holds A (size 4) and B (size 8) and WhereMap holds A again, then A
                        // is placed at 0, B at 4, and the returned offset is 12.
                        if (!schema.Entries.Contains(entry.SrcName) &&
                            !schema.MacroEntries.Contains(entry.SrcName))
                        {
                            var macroEntry = SELLELIN.valreNo.EditModel.UISchemas.UIAutomationSchema.
															GetTagMacroEntry(entry.SrcName);

                            if (macroEntry != null)
                            {
                                // Need to set type for macro entries.
                                // Macro entries with basetype UNKNOWN and id CUSTOM cannot have datatype set here and must be set by calling method.
                                if (macroEntry.Name == "VARIABLE")
                                {
                                    // A map that uses the VARIABLE macro needs the trigger to have
                                    // a variable, otherwise the schema cannot be built.
                                    if (string.IsNullOrEmpty(Variable))
                                    {
                                        throw new ValidationException("The trigger linked to this map does not " +
                                            "have a variable tag!");
                                    }

                                    // If the variable does not resolve, the macro is dropped
                                    // rather than reported as an error.
                                    var varTag = config.ResolveTagReference(Variable, false, false);
                                    if (varTag == null)
                                    {
                                        macroEntry = null;
                                    }
                                    else
                                    {
                                        string sConversionError;
                                        // The variable's type must be convertible to the map
                                        // destination's type. Any result other than Illegal is
                                        // accepted, and the macro then takes the variable's type.
                                        if (Util.CanConvert(varTag.Type, entry.DestType, out sConversionError) ==
                                            ConversionType.Illegal)
                                        {
                                            throw new ValidationException("Trigger '" + Name + "' is linked to map '" + map.Name +
                                                "'.\nThe VARIABLE macro in this map is mapped to a type that is not " +
                                                "compatible with the VARIABLE type.");
                                        }

                                        macroEntry.Type = varTag.Type;
                                    }
                                }
                                else if (macroEntry.Name == "REFERENCE")
                                {
                                    // Like VARIABLE, the REFERENCE macro needs a non-empty
                                    // reference on the trigger.
                                    if (string.IsNullOrEmpty(Reference))
                                    {
                                        throw new ValidationException("The trigger linked to this map does not " +
                                            "have a reference tag!");
                                    }

                                    var refTag = config.ResolveTagReference(Reference, true, false);
                                    // An unresolved reference may be a constant. In that case the
                                    // macro takes the constant's binary type. If it is not a
                                    // constant either, the macro is dropped.
                                    if (refTag == null)
                                    {
                                        // we may have a const instead, so let's check this
                                        SELLELIN.valreNo.EditModel.DataType constDataType;
                                        try 
                                        { 
                                            Util.checkConst(Reference, false, out constDataType);
                                            macroEntry.Type = constDataType.ConvertToBinaryDataType();
                                        }
                                        catch (Exception)
                                        {
                                            // It is not a const, so this macro entry is invalid
                                            macroEntry = null;
                                        }
                                    }
                                    else
                                    {
                                        string sConversionError;
                                        if (Util.CanConvert(refTag.Type, entry.DestType, out sConversionError) ==
                                            ConversionType.Illegal)
                                        {
                                            throw new ValidationException("Trigger '" + Name + "' is linked to map '" + map.Name +
                                                "'.\nThe REFERENCE macro in this map is mapped to a type that is not " +
                                                "compatible with the REFERENCE type.");
                                        }

                                        macroEntry.Type = refTag.Type;
                                    }
                                }
                                
                                // Macros dropped above are not added. Other macros found by name
                                // are added with the type they already have.
                                if (macroEntry != null)
                                {
                                    schema.MacroEntries.Add(macroEntry);
                                }
                            }
                            else
                            {
                                TagInst srcTag = null;
                                try
                                {
                                    // A resolution error is thrown again with the trigger and map
                                    // names in front of it, so the message shows where the bad
                                    // entry is.
                                    srcTag = config.ResolveTagReference(entry.SrcName, true, true);
                                }
                                catch (ValidationException e)
                                {
                                    throw new ValidationException("Trigger '" + Name + "' is linked to map '" +
                                        map.VisibleName + "'.\nError in map: " + e.Message);
                                }

                                if (srcTag != null)
                                {
                                    // The tag takes the current offset, and the offset then moves
                                    // on by the tag's DataSize. Sources that do not resolve to a
                                    // tag add nothing.
                                    MbrTag mbrTag = new MbrTag(entry.SrcName, offset);
                                    schema.Entries.Add(mbrTag);
                                    offset += srcTag.Type.DataSize;
                                }
                            }
                        }
                    }
                }
            }

            return offset;
        }

        /// <summary>
        /// Goes through the Variable setter, so PropertyChanged fires when the path changes. This
        /// differs from the rename methods above, which write the field directly.
        /// </summary>
        public override void RenameVarTagPath(string newTagPath)
        {
            Variable = newTagPath;
        }

        public override void RenameRefTagPath(string newTagPath)
        {
            // Goes through the Reference setter, so PropertyChanged fires when the path changes.
            Reference = newTagPath;
        }

        /// <summary>
        /// The device rename is handed to the schema. Without a schema nothing changes and the
        /// result is false.
        /// </summary>
        public override bool ChangeDeviceNameInTagGroup(string oldDevName, string newDevName)
        {
            bool bChanged = false;

            if (schema != null)
                bChanged = schema.ChangeDeviceName(oldDevName, newDevName);

            return bChanged;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the condition type
        /// </summary>
        public TriggerCondition Condition
        {
            get { return m_condition; }

            // This setter and the ones that follow raise PropertyChanged only when the new value
            // differs from the stored one.
            set
            {
                if (value != m_condition)
                {
                    m_condition = value;
                    OnPropertyChanged("Condition");
                }
            }
        }

        /// <summary>
        /// Gets or sets the type
        /// </summary>
        public TriggerType Type
        {
            get { return m_type; }

            set
            {
                if (value != m_type)
                {
                    m_type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Gets or sets the variable path
        /// </summary>
        public string Variable
        {
            get { return m_variable; }

            set
            {
                if (value != m_variable)
                {
                    m_variable = value;
                    OnPropertyChanged("Variable");
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference path
        /// </summary>
        public string Reference
        {
            get { return m_reference; }

            set
            {
                if (value != m_reference)
                {
                    m_reference = value;
                    OnPropertyChanged("Reference");
                }
            }
        }

        /// <summary>
        /// Gets or sets the tolerance path
        /// </summary>
        public string Tolerance
        {
            get { return m_tolerance; }

            set
            {
                if (value != m_tolerance)
                {
                    m_tolerance = value;
                    OnPropertyChanged("Tolerance");
                }
            }
        }

        /// <summary>
        /// Gets or sets the poll time
        /// </summary>
        public TimeSpan Period
        {
            get { return m_period; }

            set
            {
                // A zero span throws FormatException before anything is stored. Constructors write
                // m_period directly, so they are not subject to this check.
                if (value.Equals(TimeSpan.Zero))
                {
                    throw new FormatException("Period value must be greater than zero.");
                }

                if (!TimeSpan.Equals(value, m_period))
                {
                    m_period = value;
                    OnPropertyChanged("Period");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ScanTimer time
        /// </summary>
        public TimeSpan ScanTimer
        {
            get { return m_scanTimer; }

            set
            {
                // No range check. Export writes this value only for Periodic triggers.
                if (!TimeSpan.Equals(value, m_scanTimer))
                {
                    m_scanTimer = value;
                    OnPropertyChanged("ScanTimer");
                }
            }
        }

		/// <summary>
		/// Gets the scheduled times.
		/// </summary>
		public ObservableCollection<ScheduledPeriod> Schedules
        {
            // Returns the live collection, so callers edit the schedule in place. CopySettings
            // swaps in a new instance, which earlier callers do not see.
            get { return m_scheduledTimes; }
        }

        /// <summary>
        /// Gets or sets the Source Device supplying message-based triggers
        /// </summary>
        public string SrcDev
        {
            // Export writes this value only for Event triggers. CheckForDeviceUsed compares it to
            // a device name, also only for Event triggers.
            get { return srcDev; }

            set
            {
                if (srcDev != value)
                {
                    srcDev = value;
                    OnPropertyChanged("SrcDev");
                }
            }
        }

        /// <summary>
        /// The setter accepts 1024 to 4095 inclusive. For example, 4096 or 1023 throws
        /// FormatException and leaves the stored id as it was.
        /// </summary>
        public int MsgInstID
        {
            get { return msgInstID; }

            set
            {
                if (value < 1024 || value > 4095)
                {
                     throw new FormatException("Invalid message instruction format.");
                }

                if (msgInstID != value)
                {
                    msgInstID = value;
                    OnPropertyChanged("MsgInstID");
                }
            }
        }
        #endregion

        /// <summary>
        /// This trigger can be used only in Automation schemas, matching the adapter type it
        /// reports.
        /// </summary>
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            // Only Automation configurations are compatible
            if (schemaType == SchemaType.Automation)
            {
                return true;
            }
            return false;
        }
    }

}
