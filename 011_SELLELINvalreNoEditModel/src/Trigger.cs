/*
 * Holds the configuration of one trigger that belongs to a parent adapter, and moves it between an
 * XML element and its fields. The XML constructor and Export use the same attribute names, so an
 * exported trigger loads back the same. Paths to message paths and tags are kept as strings, and
 * ResolveReferences turns them into objects from a Config while setting IsValid and ReasonInvalid.
 * IsLinkedMessagePathInvalid, DependsOn and CreateSchema read those resolved objects, so they give
 * useful results only after resolution. CreateSchema builds a runtime schema from the maps of the
 * linked message paths. Clone makes deep copies of the link list and log settings, but the schema
 * stays shared.
 */
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel
{
	using System;
	using System.Xml;
	using System.Globalization;
	using System.Linq;
	using SELLELIN.valreNo.EditModel.Adapters;
	using SELLELIN.valreNo.EditModel.Schemas;
	using SELLELIN.valreNo.EditModel.UISchemas;

	/// <summary>
	/// Summary description for Trigger.
	/// </summary>
	public class Trigger : ConfigObject, IVisitable
	{
		/// <summary>
		/// Each link keeps a message path string, a handshake mode and a status tag name; its
		/// MessagePath and StatusTag objects are set only by ResolveReferences. The field starts
		/// out non-null, but the setter accepts any value.
		/// </summary>
		protected CMessagePathLinks	messagePathLinks = new CMessagePathLinks();

		protected Schema			schema;
		/// <summary>
		/// Every constructor starts at Stopped. The XML constructor writes the parsed value
		/// straight into this field, so it skips the Faulted check in the StartupState setter.
		/// </summary>
		protected TriggerState		m_startState;
		private Adapter				adapter;
		private LogSettings			logSettings;
		/// <summary>
		/// Export writes this in milliseconds as _ExeTimer, and the XML constructor reads it back
		/// from that attribute.
		/// </summary>
		private TimeSpan			m_exeTimer = TimeSpan.FromSeconds(0.0);
		/// <summary>
		/// The path strings are what gets persisted; the matching TagInst fields are filled only by
		/// ResolveReferences and are never exported.
		/// </summary>
		private string				advStatusTagPath;
		private TagInst				advStatusTag;
		private string				resetStatsTagPath;
		private TagInst				resetStatsTag;

		#region Properties
		/// <summary>
		/// Default for the base class; derived triggers may override it.
		/// </summary>
		public virtual AdapterType GetAdapterType()
		{
			return AdapterType.None;
		}

		public CMessagePathLinks MessagePathLinks
		{
			get { return messagePathLinks; }
			set { messagePathLinks = value; }
		}

		/// <summary>
		/// Schema.
		/// </summary>
		public Schema Schema
		{
			get { return schema; }
			set { schema = value; }
		}

		public Adapter Adapter
		{
			get { return adapter; }
			set { adapter = value; }
		}

		public LogSettings LogSettings
		{
			get { return logSettings; }
			set
			{
				// LogSettings is compared by reference, so assigning a clone of the current
				// settings still raises the event.
				if (value != logSettings)
				{
					logSettings = value;
					OnPropertyChanged("LogSettings");
				}
			}
		}

		/// <summary>
		/// Name
		/// </summary>
		public override string Name
		{
			get { return base.Name; }
			set
			{
				base.Name = value;
				// Only "Path" is raised here, although ShortPath, CleanPath, LogPrefix and YFPath
				// also change with the name.
				OnPropertyChanged("Path");
			}
		}

		/// <summary>
		/// Path
		/// </summary>
		public string Path
		{
			// Reads the parent adapter, so a null adapter throws. Example: adapter path "A\B" and
			// name "T1" give "A\B\T1".
			get { return adapter.Path + "\\" + Name; }
		}

		/// <summary>
		/// ShortPath -- just adapter name and trigger name
		/// </summary>
		public string ShortPath
		{
			get { return adapter.Name + "\\" + Name; }
		}

		/// <summary>
		/// Clean path.
		/// </summary>
		public string CleanPath
		{
			// Joined with a dot, so adapter CleanPath "X" and name "T" give "X.T". LogPrefix then
			// adds "TxLog" with no separator: "X.TTxLog".
			get { return adapter.CleanPath + "." + Name; }
		}

		/// <summary>
		/// Log file prefix.
		/// </summary>
		public string LogPrefix
		{
			get { return CleanPath + "TxLog"; }
		}

		/// <summary>
		/// YankFile path for message path file tags.
		/// </summary>
		public string YFPath
		{
			// Uses the project name of the adapter, not the adapter name. Project "P" and trigger
			// "T" give "\P\T".
			get { return @"\" + adapter.Project.Name + @"\" + Name; }
		}

		public virtual string GetTriggerType()
		{
			return "";
		}

		public string AdvStatusTagPath
		{
			get { return advStatusTagPath; }
			set { advStatusTagPath = value; }
		}

		public TagInst AdvStatusTag
		{
			get { return advStatusTag; }
			set { advStatusTag = value; }
		}

		public string ResetStatsTagPath
		{
			get { return resetStatsTagPath; }
			set { resetStatsTagPath = value; }
		}

		public TagInst ResetStatsTag
		{
			get { return resetStatsTag; }
			set { resetStatsTag = value; }
		}

		public TimeSpan ExeTimer
		{
			get { return m_exeTimer; }
			set
			{
				// The event is raised only when the duration really changes.
				if (!TimeSpan.Equals(value, m_exeTimer))
				{
					m_exeTimer = value;
					OnPropertyChanged("ExeTimer");
				}
			}
		}
		#endregion

		public Trigger(Adapter parent)
		{
			adapter = parent;
			m_startState = TriggerState.Stopped;
		}

		public Trigger(Adapter parent, string name) : base(name)
		{
			adapter = parent;
			m_startState = TriggerState.Stopped;
		}

		/// <summary>
		/// Reads _TrigName instead of Name because Export replaces Name with _TrigName.
		/// GetAttribute gives an empty string when StartupState is missing, and Enum.Parse throws
		/// on that or on an unknown value.
		/// </summary>
		public Trigger(Adapter parent, XmlElement elem, IConfigObjectFactory configObjectFactory) : base(elem)
		{
			adapter = parent;
			m_name = elem.GetAttribute("_TrigName");
			m_startState = (TriggerState)Enum.Parse(typeof(TriggerState), elem.GetAttribute("StartupState"));

			// The Schema child is optional; the factory picks the concrete schema type.
			XmlElement schemaElem = (XmlElement)elem.SelectSingleNode("Schema");
			if( schemaElem != null )
			{
				schema = configObjectFactory.CreateSchema(schemaElem);
			}

			XmlElement elemLogSettings = (XmlElement)elem.SelectSingleNode("LogSettings");
			if( elemLogSettings != null )
				logSettings = new LogSettings(LogType.TX_TRIGGER, elemLogSettings);

			// A missing _ExeTimer means zero. The value is parsed with the invariant culture, so
			// "1500.5" means 1500.5 ms on any locale.
			string exeTimerMs = elem.GetAttribute("_ExeTimer");

			if( string.IsNullOrEmpty(exeTimerMs))
				{ m_exeTimer = TimeSpan.FromMilliseconds(0.0); }
			else
			{
				m_exeTimer = TimeSpan.FromMilliseconds(Double.Parse(exeTimerMs, CultureInfo.InvariantCulture));
			}

			// A missing HandshakeMode falls back to ReceivedFromSrc. A missing path or status tag
			// name becomes an empty string, which ResolveReferences treats as "not set".
			foreach (XmlElement elemMessagePathLink in elem.SelectNodes("MessagePathLink"))
			{
				string messagePathPath = elemMessagePathLink.GetAttribute("MessagePathPath");
				string strHandshakeMode = elemMessagePathLink.GetAttribute("HandshakeMode");
				EHandshakeMode handshakeMode;

				if(string.IsNullOrEmpty(strHandshakeMode))
					{ handshakeMode = EHandshakeMode.ReceivedFromSrc; }
				else	
					{ handshakeMode = (EHandshakeMode)Enum.Parse(typeof(EHandshakeMode),strHandshakeMode); }

				string statusTagName = elemMessagePathLink.GetAttribute("StatusTagName");
				messagePathLinks.Add(new CMessagePathLink(messagePathPath, handshakeMode, statusTagName));
			}
			// A missing attribute gives an empty string, which ResolveReferences reads as "no
			// tag".
			advStatusTagPath = elem.GetAttribute("AdvStatusTag");
			resetStatsTagPath = elem.GetAttribute("ResetStatsTag");
		}

		public override XmlElement Export(XmlDocument doc)
		{
			return Export("ETrigger", doc);
		}

		public override XmlElement Export(string elemName, XmlDocument doc)
		{
			// The base element is built first and then changed, so everything the base writes
			// stays, apart from Name.
			XmlElement elemTrig = base.Export(elemName, doc);

			elemTrig.RemoveAttribute("Name");
			elemTrig.SetAttribute("_TrigName", Name);
			elemTrig.SetAttribute("StartupState", m_startState.ToString());
			if( schema != null )
			{
				elemTrig.AppendChild(schema.Export(doc));
			}

			if( this.LogSettings != null )
			{
				elemTrig.AppendChild(this.LogSettings.Export(doc));
			}

			// Written in the same invariant format the constructor parses, so 2 seconds becomes
			// "2000".
			elemTrig.SetAttribute("_ExeTimer", m_exeTimer.TotalMilliseconds.ToString(CultureInfo.InvariantCulture.NumberFormat));

			// Links are written in list order, and only their path strings and names are written;
			// the resolved objects are not.
			foreach (CMessagePathLink messagePathLink in messagePathLinks)
			{
				XmlElement elemMessagePathLink = doc.CreateElement("MessagePathLink");

				elemMessagePathLink.SetAttribute("MessagePathPath", messagePathLink.MessagePathPath);
				elemMessagePathLink.SetAttribute("HandshakeMode", messagePathLink.HandshakeMode.ToString());
				elemMessagePathLink.SetAttribute("StatusTagName", messagePathLink.StatusTagName);
				elemTrig.AppendChild(elemMessagePathLink);
			}
			elemTrig.SetAttribute("AdvStatusTag", advStatusTagPath);
			elemTrig.SetAttribute("ResetStatsTag", resetStatsTagPath);

			return elemTrig;
		}

		/// <summary>
		/// Copies settings from source trigger object.
		/// </summary>
		/// <param name="t">Source trigger object.</param>
		public virtual void CopySettings(Trigger t)
		{
			// Goes through the property setters, so change events fire for values that differ, and
			// StartupState throws if the source holds Faulted. The adapter and the resolved tag
			// objects are not copied here.
			Name = t.Name;
			IsValid = t.IsValid;
			ReasonInvalid = t.ReasonInvalid;
			StartupState = t.m_startState;
			ExeTimer = t.ExeTimer;
			// If the source list is null, this object keeps its own list.
			if(t.messagePathLinks != null)
				{
				// Each link is cloned, so changing links on the copy does not touch the source.
				messagePathLinks = new CMessagePathLinks();
				for(int i = 0; i < t.messagePathLinks.Count; i++)
					{ messagePathLinks.Add((CMessagePathLink)t.messagePathLinks[i].Clone()); }
				}

			// The schema is shared by reference between source and copy.
			schema = t.schema;

			if( t.logSettings != null )
				LogSettings = (LogSettings)t.logSettings.Clone();
			else
				LogSettings = null;

			advStatusTagPath = t.advStatusTagPath;
			resetStatsTagPath = t.resetStatsTagPath;
		}

		/// <summary>
		/// Resolves references to base objects.
		/// </summary>
		/// <param name="config">Configuration.</param>
		/// <exception cref="ValidationException">Thrown if references are invalid.</exception>
		public virtual void ResolveReferences(Config config)
		{
			// Log settings are resolved before IsValid is reset, so their result does not count
			// toward this trigger's validity flags.
			if (logSettings != null)
			{
				logSettings.ResolveReferences(config);
			}

			// Every check below overwrites ReasonInvalid on failure, so the last failing check
			// supplies the reason. The schema check is the one exception: it fills the reason only
			// when no earlier check set one.
			IsValid = true;
			ReasonInvalid = null;

			// For each link, an empty path clears its MessagePath and an empty status tag name
			// clears its StatusTag, so stale objects from an earlier resolve do not stay behind.
			for(int i = 0; i < messagePathLinks.Count; i++)
				{
				if(!string.IsNullOrEmpty(messagePathLinks[i].MessagePathPath))
					{
						messagePathLinks[i].MessagePath = config.ResolveMessagePath(messagePathLinks[i].MessagePathPath);
						if(messagePathLinks[i].MessagePath == null)
						{
							IsValid = false;
							ReasonInvalid = "Couldn't find message path " + messagePathLinks[i].MessagePathPath;
						}
					}
				else
					{ messagePathLinks[i].MessagePath = null; }

				if(!string.IsNullOrEmpty(messagePathLinks[i].StatusTagName))
					{
					// The explicit cast throws InvalidCastException if the resolved object is not
					// a TagInst.
					messagePathLinks[i].StatusTag = (TagInst)config.ResolvePath(messagePathLinks[i].StatusTagName);
					if(messagePathLinks[i].StatusTag == null)
						{
						IsValid = false;
						ReasonInvalid = "Couldn't find status tag " + messagePathLinks[i].StatusTagName;
						}
					// check that the tag is an int32 or int16
					else if(messagePathLinks[i].StatusTag.Type.BaseType != Config.BaseType.INT32 && 
							messagePathLinks[i].StatusTag.Type.BaseType != Config.BaseType.INT16)
						{
						IsValid = false;
						ReasonInvalid = "Status tag " + messagePathLinks[i].StatusTagName + " does not have type INT32 or INT16";
						}
					}
					else
						{ messagePathLinks[i].StatusTag = null; }
				}

			// The schema's validity is ANDed in. Example: if the links resolve but the schema
			// reports reason "X", ReasonInvalid becomes "X"; if a link had already failed, the
			// link's reason is kept.
			if (schema != null)
			{
				schema.ResolveReferences(config);
				IsValid &= schema.IsValid;
				if (!IsValid && ReasonInvalid == null)
				{
					ReasonInvalid = schema.ReasonInvalid;
				}
			}

			// The tag must exist and have one of the two status struct layouts.
			// ValidateAdvStatusTag's message is prefixed with the path.
			if(!string.IsNullOrEmpty(advStatusTagPath))
				{
				advStatusTag = (TagInst)config.ResolvePath(advStatusTagPath);
				if(advStatusTag == null)
					{
					IsValid = false;
					ReasonInvalid = "Advanced status tag " + advStatusTagPath + " is missing";
					}
				else
					{
					string sErrMsg;
					if(!ValidateAdvStatusTag(advStatusTag, out sErrMsg))
						{
						IsValid = false;
						ReasonInvalid = advStatusTagPath + ": " + sErrMsg;
						}
					}
				}
			else
				advStatusTag = null;

			// The early returns below change nothing in practice, because this is the last check
			// in the method.
			if(!string.IsNullOrEmpty(resetStatsTagPath))
				{
				resetStatsTag = (TagInst)config.ResolvePath(resetStatsTagPath);
				if(resetStatsTag == null)
					{
					IsValid = false;
					ReasonInvalid = "Reset stats tag " + resetStatsTagPath + " is missing";
					return;
					}
				else
					{
					string sErrMsg;
					if(!ValidateResetStatsTag(resetStatsTag, out sErrMsg))
						{
						IsValid = false;
						ReasonInvalid = resetStatsTagPath + ": " + sErrMsg;
						return;
						}
					}
				}
			else
				resetStatsTag = null;
		}

		/// <summary>
		/// Needs ResolveReferences first. Returns at the first bad link, reporting its unresolved
		/// path string or the Name of its invalid message path. Links with an empty path are not
		/// counted.
		/// </summary>
		public bool IsLinkedMessagePathInvalid(out string pathName)
		{
			pathName = "";

			foreach(CMessagePathLink mpLink in messagePathLinks)
			{
				// A link with an empty path is skipped. A link whose path failed to resolve is
				// reported as invalid.
				if(mpLink.MessagePath == null)
				{
					if(string.IsNullOrEmpty(mpLink.MessagePathPath))
						continue;
					pathName = mpLink.MessagePathPath;
					return true;
				}
				if(!mpLink.MessagePath.IsValid)
				{
					pathName = mpLink.MessagePath.Name;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares by reference against the resolved status tags of the links only; the advanced
		/// status and reset stats tags are not checked. A null argument matches any link whose
		/// StatusTag is null.
		/// </summary>
		public virtual bool DependsOn(TagInst tagInst)
		{
			foreach(CMessagePathLink mpLink in MessagePathLinks)
			{
				if(mpLink.StatusTag == tagInst)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Changes only links that are already resolved and whose path string equals oldPath. The
		/// string and the object are replaced together, so the link stays consistent without
		/// another resolve.
		/// </summary>
		public void ReplaceMessagePathReference(string oldPath, MessagePath path)
		{
			for(int i = 0; i < messagePathLinks.Count; i++)
				{
				if(messagePathLinks[i].MessagePath != null && messagePathLinks[i].MessagePathPath == oldPath)
					{
					messagePathLinks[i].MessagePathPath = path.Path;
					messagePathLinks[i].MessagePath = path;
					}
				}
		}

		/// <summary>
		/// Changes only the path string; the resolved MessagePath stays as it is until the next
		/// ResolveReferences.
		/// </summary>
		public void ReplaceMessagePathName(string oldName, string newName)
		{
			for(int i = 0; i < messagePathLinks.Count; i++)
				{
				if(messagePathLinks[i].MessagePathPath == oldName)
					{ messagePathLinks[i].MessagePathPath = newName; }
				}
		}

		// Removes the message path name from the trigger: returns true if the message path name is found
		public bool RemoveMessagePathReference(string pathName)
		{
			bool foundMsgPath = false;

			// Walks backwards so that RemoveAt does not shift entries not yet visited; every
			// duplicate match is removed.
			for(int i = messagePathLinks.Count - 1; i >= 0 ; i--)
				{
				if(messagePathLinks[i].MessagePathPath == pathName)
					{
						foundMsgPath = true;
						messagePathLinks.RemoveAt(i);
					}
				}

			return foundMsgPath;
		}

		public CMessagePathLink GetMessagePathLink(string path)
		{
			// Searches from the end, so when there are duplicates the last matching link is
			// returned.
			for(int i = messagePathLinks.Count - 1; i >= 0; i--)
			{
				if(messagePathLinks[i].MessagePathPath == path)
				{
					return messagePathLinks[i];
				}
			}

			return null;
		}

		public virtual bool CheckForDeviceUsed(string devName)
		{
			return false;
		}

		/// <summary>
		/// The base class checks only the advanced status and reset stats paths; bExactMatch is
		/// passed through to Util.PathContainsTagName.
		/// </summary>
		public virtual bool CheckForTagUsed(string tagPath, bool bExactMatch)
		{
			return(Util.PathContainsTagName(tagPath, advStatusTagPath, bExactMatch) ||
				Util.PathContainsTagName(tagPath, resetStatsTagPath, bExactMatch));
		}

		public virtual bool checkForTagUsedAsOutput(string tagPath, Config config)
		{
			return false;
		}

		public virtual bool ChangeDeviceNameInCondition(string oldDevName, string newDevName)
		{
			return false;
		}

		public virtual bool ChangeDeviceNameInTags(string oldDevName, string newDevName)
		{
			return false;
		}

		public virtual bool ChangeDeviceNameInTagGroup(string oldDevName, string newDevName)
		{
			return false;
		}

		public virtual bool ChangeTagNameInCondition(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
		{
			return false;
		}

		/// <summary>
		/// Both paths are tried on their own, so one rename can change both. The resolved TagInst
		/// fields stay as they are until ResolveReferences runs again.
		/// </summary>
		public virtual bool ChangeTagName(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
		{
			bool changed = false;
			string tagPath;

			if(Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, advStatusTagPath, out tagPath))
			{
				advStatusTagPath = tagPath;
				changed = true;
			}

			if(Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, resetStatsTagPath, out tagPath))
			{
				resetStatsTagPath = tagPath;
				changed = true;
			}

			return changed;
		}

		/// <summary>
		/// First pass: takes the source schema path from the first link that has a resolved map,
		/// and throws if another map names a different source schema. If ResolveUISchema returns
		/// null, the existing schema is kept.
		/// </summary>
		public virtual void CreateSchema(UIConfig config)
		{
			string srcSchemaPath = "";

			foreach(CMessagePathLink mpLink in messagePathLinks)
			{
				if(string.IsNullOrEmpty(srcSchemaPath))
				{
					if(mpLink.MessagePath != null && mpLink.MessagePath.Map != null)	// skip over the null message path link
						{ srcSchemaPath = mpLink.MessagePath.Map.SrcSchemaPath; }
				}
				else
				{
					if(mpLink.MessagePath != null && mpLink.MessagePath.Map != null && mpLink.MessagePath.Map.SrcSchemaPath != srcSchemaPath)
						throw new ValidationException("Trigger is linked to message paths which contain maps with different source schemas.");
				}
			}

			UISchema uiSchema = config.ResolveUISchema(srcSchemaPath);

			if (uiSchema == null)	// can't resolve schema
				return;

			// StartBuildingSchema, ResolveMapTags for each link and FinishBuildingSchema must run
			// in this order, because entries are added between the start and the finish.
			uiSchema.StartBuildingSchema();		// start with an empty schema

			foreach(CMessagePathLink mpLink in messagePathLinks)
			{
				Map map = mpLink.MessagePath != null ? mpLink.MessagePath.Map : null;
				ResolveMapTags(uiSchema, config, map);
			}

			this.schema = uiSchema.FinishBuildingSchema();

			// EmptyDoc is built from the root UI schema. uiSchema may itself be the root, or a
			// child whose Root is used. Schema types other than XML and JSON get no EmptyDoc.
			switch(uiSchema.SchemaType)
			{
				case SchemaType.XML:
					UIRootXMLSchema rootXmlSchema = uiSchema as UIRootXMLSchema;
					if (rootXmlSchema != null)
					{
						(this.schema as XMLSchema).EmptyDoc = rootXmlSchema.CreateEmptyXMLDoc(this.schema);
					}
					else
					{
						UIXMLSchema uiXmlSchema = uiSchema as UIXMLSchema;
						if (uiXmlSchema != null)
						{
							UIRootXMLSchema uiRootXmlSchema = uiXmlSchema.Root;
							(this.schema as XMLSchema).EmptyDoc = uiRootXmlSchema.CreateEmptyXMLDoc(this.schema);
						}
					}
					break;

				case SchemaType.JSON:
					UIRootJSONSchema rootJsonSchema = uiSchema as UIRootJSONSchema;
						if (rootJsonSchema != null)
					{
						(this.schema as JSONSchema).EmptyDoc = rootJsonSchema.CreateEmptyJsonDoc(this.schema);
					}
					else
					{
						UIJSONSchema uiJsonSchema = uiSchema as UIJSONSchema;
						if (uiJsonSchema != null)
						{
							UIRootJSONSchema uiRootJsonSchema = uiJsonSchema.Root;
							(this.schema as JSONSchema).EmptyDoc = uiRootJsonSchema.CreateEmptyJsonDoc(this.schema);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Handles each map entry in turn. SEQUENCENO and TIMESTAMP are added as macros. Null names
		/// and names starting with "F#" are skipped, as are entries already in the runtime schema.
		/// Any other entry must parse to a child schema, or a ValidationException is thrown.
		/// </summary>
		private void ResolveMapTags(UISchema uiSchema, UIConfig config, Map map)
		{
			if (map == null)
			{
				return;
			}

			foreach(MapEntry srcMapEntry in map.Entries)
			{
				MacroEntry macroEntry = GetMacroEntry(srcMapEntry.SrcName);
				if (macroEntry != null)
				{
					uiSchema.AddMacroToSchema(macroEntry);
					continue;
				}

				if ((srcMapEntry.SrcName == null) || srcMapEntry.SrcName.StartsWith("F#"))
				{
					continue;
				}

				if (uiSchema.IsInRuntimeSchema(srcMapEntry.SrcName))
				{
					continue;
				}

				UISchema tempUiSchema = uiSchema.ParseChild(srcMapEntry.SrcName);
				if ((tempUiSchema == null) || (tempUiSchema.Data == null))
				{
					throw new ValidationException("Schema entry '" + srcMapEntry.SrcName + "' not found.");
				}

				// Checked again under the parsed data name, because a source name can differ from
				// the name of the data it resolves to; this stops the same entry from being added
				// twice.
				if (uiSchema.IsInRuntimeSchema(tempUiSchema.Data.Name))
				{
					continue;
				}
				else
				{
					uiSchema.AddEntryToSchema(tempUiSchema);
				}
			}
		}

		/// <summary>
		/// The match is case-sensitive. SEQUENCENO maps to INT32, TIMESTAMP maps to DATETIME, and
		/// any other name returns null.
		/// </summary>
		private MacroEntry GetMacroEntry(string name)
		{
			MacroEntry macroEntry;

			switch(name)
			{
			case "SEQUENCENO":
				macroEntry = new MacroEntry();
				macroEntry.Type = new DataType(Config.BaseType.INT32);
				break;
			case "TIMESTAMP":
				macroEntry = new MacroEntry();
				macroEntry.Type = new DataType(Config.BaseType.DATETIME);
				break;
			default:
				return null;
			}

			macroEntry.Name = name;
			return macroEntry;
		}

		public virtual void validateTriggerTag(TagInst tag)
		{
			// validate the tag used by the trigger
		}

		public virtual bool IsSchemaTypeCompatible(SchemaType schemaType)
		{
			return false;
		}

		#region Properties

		/// <summary>
		/// StartupState.
		/// </summary>
		public TriggerState StartupState
		{
			get { return m_startState; }
			set
			{
				if (value != m_startState)
				{
					// The check runs only when the value differs, so assigning Faulted when the
					// state is already Faulted does nothing.
					if (value == TriggerState.Faulted)
					{
						throw new ArgumentException("Can't set trigger to startup in faulted mode.");
					}
					m_startState = value;
					OnPropertyChanged("StartupState");
				}
			}
		}

		#endregion

		/// <summary>
		/// Clones this object and root node.
		/// </summary>
		/// <returns>New object.</returns>
		public override object Clone()
		{
			// MemberwiseClone shares every reference. CopySettings then swaps in a new link list
			// and cloned log settings, while the schema, adapter and resolved tags stay shared
			// with the source.
			Trigger trigger = (Trigger)this.MemberwiseClone();
			trigger.CopySettings(this);
			return trigger;
		}

		/// <summary>
		/// Matches links by path string and changes only the tag name; StatusTag is updated at the
		/// next ResolveReferences.
		/// </summary>
		public void RenameHandshakeTagPath(string newTagPath, string messagePathPath)
		{
			foreach(CMessagePathLink mpLink in MessagePathLinks)
			{
				if(mpLink.MessagePathPath == messagePathPath)
				{
					mpLink.StatusTagName = newTagPath;
				}
			}
		}

		public virtual void RenameVarTagPath(string newTagPath)
		{
		}

		public virtual void RenameRefTagPath(string newTagPath)
		{
		}

		/// <summary>
		/// These change only the stored path; the resolved tag is refreshed by ResolveReferences.
		/// </summary>
		public void RenameAdvStatusTag(string newPath)
		{
			advStatusTagPath = newPath;
		}

		public void RenameResetStatsTag(string newPath)
		{
			resetStatsTagPath = newPath;
		}

		#region Visitor pattern
		/// <summary>
		/// accept is not virtual and passes this with static type Trigger, so the visitor's
		/// overload for Trigger is chosen at compile time.
		/// </summary>
		public void accept(Visitor visitor)
		{
			visitor.visit(this);
		}
		#endregion 

		public virtual string ValidateConnection(Adapter parent)
		{
			return "This trigger does not support connection validation.";
		}

		/// <summary>
		/// helpTip is appended to each member error. The array check runs last, so member errors
		/// are reported first.
		/// </summary>
		private static bool Validate_tMgrTriggerStatus(BinaryDataType type, out string msg, string helpTip)
		{
			// Members are checked by position, not by name lookup, so the UDT member order must be
			// Count, Errors, ScanOverruns, ExeOverruns. A struct with fewer than four members
			// makes ElementAt throw, which the caller reports as an incorrect definition.
			StructMbr mbr = type.StructDef.StructMbrs.ElementAt(0);

			if((mbr.Name != "Count") || (mbr.Type.BaseType != Config.BaseType.INT32))
			{
				msg = "The first member of the advanced status tag UDT must be 'Count' of type DINT." + helpTip;
				return false;
			}
			mbr = type.StructDef.StructMbrs.ElementAt(1);
			if((mbr.Name != "Errors") || (mbr.Type.BaseType != Config.BaseType.INT32))
			{
				msg = "The second member of the advanced status tag UDT must be 'Errors' of type DINT." + helpTip;
				return false;
			}
			mbr = type.StructDef.StructMbrs.ElementAt(2);
			if((mbr.Name != "ScanOverruns") || (mbr.Type.BaseType != Config.BaseType.INT32))
			{
				msg = "The third member of the advanced status tag UDT must be 'ScanOverruns' of type DINT." + helpTip;
				return false;
			}
			mbr = type.StructDef.StructMbrs.ElementAt(3);
			if((mbr.Name != "ExeOverruns") || (mbr.Type.BaseType != Config.BaseType.INT32))
			{
				msg = "The fourth member of the advanced status tag UDT must be 'ExeOverruns' of type DINT." + helpTip;
				return false;
			}
			if(type.ArrayDims != null)
			{
				msg = "The advanced status tag cannot be an array.";
				return false;
			}

			msg = "Validation successful";
			return true;
		}

		/// <summary>
		/// Checks, in order: the tag exists, its layout, then whether it can be written. A members
		/// list that is too short makes ElementAt throw ArgumentOutOfRangeException, and a missing
		/// definition throws NullReferenceException; both become the "definition incorrect"
		/// message.
		/// </summary>
		public static bool ValidateAdvStatusTag(TagInst tag, out string msg)
		{
			string helpTip;

			helpTip =  "\n\nTo monitor advanced status for a trigger you must create a UDT tag of either tMgrTriggerStatus or tMgrFullTriggerStatus type. ";
			helpTip += "Under your Documents folder there is a folder named: My eATM tManager Files/Examples/AdvancedStatus. ";
			helpTip += "There you will find the tMgrTriggerStatus.L5X and tMgrFullTriggerStatus.L5X files which you can import into RSLogix 5000";
			helpTip += " or Studio 5000 to create the tMgrTriggerStatus and tMgrFullTriggerStatus UDT definitions.";
			try
			{
				if(tag == null)
				{
					msg = "The specified advanced status tag does not exist.";
					return false;
				}

				// && binds tighter than ||, so this fails when the type is not STRUCT, or when its
				// struct name is neither of the two accepted names.
				if(tag.Type.BaseType != Config.BaseType.STRUCT ||
					tag.Type.StructName != "tMgrTriggerStatus" && tag.Type.StructName != "tMgrFullTriggerStatus")
				{
					msg = "The advanced status tag must be a UDT of either 'tMgrTriggerStatus' or 'tMgrFullTriggerStatus' type." + helpTip;
					return false;
				}

				if(tag.Type.StructName.Equals("tMgrTriggerStatus"))
				{
					if(!Validate_tMgrTriggerStatus(tag.Type, out msg, helpTip))
						{ return false; }
				}
				else if(tag.Type.StructName.Equals("tMgrFullTriggerStatus"))
				{
					// In the full type, member 0 must be a struct that passes the same four-member
					// check. The nine FLOAT32 members and LastError follow at positions 1 to 10.
					StructMbr mbr = tag.Type.StructDef.StructMbrs.ElementAt(0);
					if((mbr.Name != "tMgrTrigStat") || (mbr.Type.BaseType != Config.BaseType.STRUCT))
					{
						msg = "The first member of the full advanced status tag UDT must be 'tMgrTrigStat' of type 'tMgrTriggerStatus' UDT." + helpTip;
						return false;
					}
					if(!Validate_tMgrTriggerStatus(mbr.Type, out msg, helpTip))
						{ return false; }

					mbr = tag.Type.StructDef.StructMbrs.ElementAt(1);
					if((mbr.Name != "ExeAvg") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The second member of the full advanced status tag UDT must be 'ExeAvg' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(2);
					if((mbr.Name != "ExeMin") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The third member of the full advanced status tag UDT must be 'ExeMin' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(3);
					if((mbr.Name != "ExeMax") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The fourth member of the full advanced status tag UDT must be 'ExeMax' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(4);
					if((mbr.Name != "ScanAvg") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The fifth member of the full advanced status tag UDT must be 'ScanAvg' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(5);
					if((mbr.Name != "ScanMin") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The sixth member of the full advanced status tag UDT must be 'ScanMin' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(6);
					if((mbr.Name != "ScanMax") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The seventh member of the full advanced status tag UDT must be 'ScanMax' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(7);
					if((mbr.Name != "IOAvg") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The eighth member of the full advanced status tag UDT must be 'IOAvg' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(8);
					if((mbr.Name != "IOMin") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The ninth member of the full advanced status tag UDT must be 'IOMin' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(9);
					if((mbr.Name != "IOMax") || (mbr.Type.BaseType != Config.BaseType.FLOAT32))
					{
						msg = "The tenth member of the full advanced status tag UDT must be 'IOMax' of type REAL." + helpTip;
						return false;
					}
					mbr = tag.Type.StructDef.StructMbrs.ElementAt(10);
					// LastError must be a STRING with an element size of exactly 83.
					if((mbr.Name != "LastError") || (mbr.Type.BaseType != Config.BaseType.STRING || 
						mbr.Type.ElementSize != 83))
					{
						msg = "The eleventh member of the full advanced status tag UDT must be 'LastError' of type STRING." + helpTip;
						return false;
					}
					if(tag.Type.ArrayDims != null)
					{
						msg = "The full advanced status tag cannot be an array.";
						return false;
					}
				}

				// Applies to both layouts and runs only after the layout has passed.
				if(!tag.Writeable)
				{
					msg = "The advanced status tag specified has not been configured as a writeable tag." +
						"\nTo make it writeable, go to the Tag List, right-click on the tag and select \"Make tag writeable\".";
					return false;
				}
			}
			catch(ValidationException vex)
			{
				msg = vex.Message;
				return false;
			}
			catch(NullReferenceException)
			{
				msg = "The advanced status tag definition is incorrect." + helpTip;
				return false;
			}
			catch(ArgumentOutOfRangeException)
			{
				msg = "The advanced status tag definition is incorrect." + helpTip;
				return false;
			}

			msg = "Validation successful";
			return true;
		}

		/// <summary>
		/// The tag must exist, be INT32 and not be an array; unlike the advanced status tag, it is
		/// not checked for being writeable. A NullReferenceException while reading its type is
		/// reported the same as a missing tag.
		/// </summary>
		public static bool ValidateResetStatsTag(TagInst tag, out string msg)
		{
			try
			{
				if(tag == null)
				{
					msg = "The specified reset stats tag does not exist.";
					return false;
				}

				if(tag.Type.BaseType != Config.BaseType.INT32)
				{
					msg = "The reset stats tag must be of type DINT.";
					return false;
				}
				if(tag.Type.ArrayDims != null)
				{
					msg = "The reset stats tag cannot be an array.";
					return false;
				}
			}

			catch(ValidationException vex)
			{
				msg = vex.Message;
				return false;
			}
			catch(NullReferenceException)
			{
				msg = "The specified reset stats tag does not exist.";
				return false;
			}

			msg = "Validation successful";
			return true;
		}
	}
}
