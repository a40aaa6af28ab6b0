/*
 * Represents the automation tag source as a UI schema named Automation that carries no data of its
 * own and adds no items to maps. During a runtime build, StartBuildingSchema resets a running
 * offset, AddEntryToSchema places each cloned MbrTag at the current offset and advances it by the
 * tag's data size, and FinishBuildingSchema stores the total as the TagGroup's DataSize. Static
 * helpers define the TIMESTAMP, TRIGGERPATH, VARIABLE and REFERENCE macros on top of the general
 * macros. GetSchemaUpdateEdits runs a reconfigure visitor over the config after optionally
 * starting a progress bar.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    public class UIAutomationSchema : UISchema
    {
        public UIAutomationSchema()
            : base()
        {
            Init();
        }

        /// <summary>
        /// Import runs after Init, so any value it reads replaces the fixed name, separator and
        /// type set there.
        /// </summary>
        public UIAutomationSchema(ConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            Import(factory, elem);
        }

        void Init()
        {
            Name = "Automation";
            PathSeparator = ":";
            SchemaType = SchemaType.Automation;
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);

            elem.SetAttribute("SchemaType", "UIAutomationSchema");
            return elem;
        }

        public override SchemaEntry Data
        {
            get
            {
                return base.Data;
            }
            set
            {
                // Any assignment throws, including null, so Data stays whatever the base class
                // holds.
                throw new NotSupportedException("No data should be used for UIAutomationSchema.");
            }
        }

        //********** Iteration methods
        public override IEnumerable<UISchema> GetItemsForMap()
        {
            // The result is an empty sequence rather than null, so callers can enumerate it
            // directly.
            return Enumerable.Empty<UISchema>();
        }

        //********** IncomingData methods

        protected override Schema GenerateRuntimeSchema()
        {
            return new TagGroup(Name);
        }

        public override void StartBuildingSchema()
        {
            // The offset is reset before the base starts a new build, so each build lays tags out
            // from zero again.
            m_curOffset = 0;
            base.StartBuildingSchema();
        }

        public override void AddEntryToSchema(UISchema entry)
        {
            // The offset is written to the clone, not to the tag held by the UI entry.
            MbrTag tag = entry.Data.Clone() as MbrTag;
            if (tag != null)
            {
                // Tags are packed back to back: with data sizes 4, 8 and 2 they get offsets 0, 4
                // and 12, and m_curOffset ends at 14.
                tag.DataOffset = m_curOffset;
                m_curOffset += tag.TagInst.Type.DataSize;
                AddDataEntryToSchema(entry, tag);
            }
            else
            {
                // An entry whose cloned Data is not an MbrTag stops the build with a
                // ConfigException.
                throw new ConfigException("Attempted to add an entry of an incorrect type to schema.");
            }
        }

        public override Schema FinishBuildingSchema()
        {
            // The running total from AddEntryToSchema, 14 in the example above, becomes the
            // group's DataSize before the base completes the build.
            if (m_schema is TagGroup)
            {
                (m_schema as TagGroup).DataSize = m_curOffset;
            }
            return base.FinishBuildingSchema();
        }

        protected override UISchema GenerateChild()
        {
            // Children are UIDrvSchema nodes, not UIAutomationSchema nodes.
            return new UIDrvSchema();
        }

        protected override UISchema GenerateChild(UISchema other)
        {
            return new UIDrvSchema(other);
        }

        //********** Macro Methods

        /// <summary>
        /// Gets the automation input macros.
        /// </summary>
        /// <returns>Returns the input macros for the automation sytem.</returns>
        public static ObsConfigObjCollection<MacroEntry> GetAutomationInputMacros()
        {
            // Starts from the general input macros, then appends the four automation names, all
            // with direction Output.
            ObsConfigObjCollection<MacroEntry> macros = Macro.GetInputMacros();

            MacroEntry macro = new MacroEntry();
            macro.Name = "TIMESTAMP";
            macro.Direction = System.Data.ParameterDirection.Output;
            macro.Type = new DataType(Config.BaseType.DATETIME);
            macro.Description = "The time that the trigger fired.";
            macros.Add(macro);

            macro = new MacroEntry();
            macro.Name = "TRIGGERPATH";
            macro.Direction = System.Data.ParameterDirection.Output;
            macro.Type = new DataType(Config.BaseType.STRING);
            macro.Description = "The full path of the trigger that fired.";
            macros.Add(macro);

            macro = new MacroEntry();
            macro.Name = "VARIABLE";
            macro.Direction = System.Data.ParameterDirection.Output;
            macro.Type = new DataType(Config.BaseType.ANY_NUM);
            macro.Description = "The variable tag that was evaluated for the trigger.";
            macros.Add(macro);

            macro = new MacroEntry();
            macro.Name = "REFERENCE";
            macro.Direction = System.Data.ParameterDirection.Output;
            macro.Type = new DataType(Config.BaseType.ANY_NUM);
            macro.Description = "The reference tag that was evaluated for the trigger.";
            macros.Add(macro);

            return (macros);
        }

        /// <summary>
        /// Get the automation macros of direction input output. Inputs are from the datasource and are outputs used by the automation engine
        /// </summary>
        /// <returns>Returns the input and output macros for the automation sytem.</returns>
        public static ObsConfigObjCollection<MacroEntry> GetAutomationInputOutputMacros()
        {
            // Output macros are merged into the input set, and any macro the collection already
            // contains is skipped. GetAutomationOutputMacros returns an empty collection, so the
            // result equals the input macros.
            ObsConfigObjCollection<MacroEntry> macros = GetAutomationInputMacros();
            foreach (MacroEntry macro in GetAutomationOutputMacros())
            {
                if (!macros.Contains(macro))
                {
                    macros.Add(macro);
                }
            }
            return (macros);
        }

        /// <summary>
        /// Get the automation output macros of direction output. Outputs are from the datasource and are used by the automation engine
        /// </summary>
        /// <returns>Returns the output macros for the automation sytem.</returns>
        public static ObsConfigObjCollection<MacroEntry> GetAutomationOutputMacros()
        {
            // The collection is always returned empty.
            ObsConfigObjCollection<MacroEntry> macros = new ObsConfigObjCollection<MacroEntry>();

            return (macros);
        }

        /// <summary>
        /// Get the input macros.
        /// </summary>
        public override ObsConfigObjCollection<MacroEntry> GetInputMacros()
        {
            return (GetAutomationInputMacros());
        }

        /// <summary>
        /// Get the input & output macros.
        /// </summary>
        public override ObsConfigObjCollection<MacroEntry> GetInputOutputMacros()
        {
            return (GetAutomationInputOutputMacros());
        }

        /// <summary>
        /// Get the output macros.
        /// </summary>
        public override ObsConfigObjCollection<MacroEntry> GetOutputMacros()
        {
            return (GetAutomationOutputMacros());
        }

        /// <summary>
        /// Check if a macro name is a valid specified name.
        /// </summary>
        /// <param name="macroName">Macro to be checked.</param>
        /// <returns>Returns true if the macro name is one of TIMESTAMP, TRIGGERPATH, VARIABLE or REFERENCE, or a general macro.</returns>
        public override bool IsMacro(string macroName)
        {
            // Returns true whenever the lookup yields an entry. The four automation names always
            // do, and any other name depends on Macro.GetMacroEntry.
            return (GetAutomationMacroEntry(macroName) != null);
        }

        static MacroEntry GetAutomationMacroEntry(string macroName)
        {
            MacroEntry macroEntry = null;
            // Automation names get binary types with fixed sizes: DATETIME 8, STRING 80, and
            // ANY_NUM 0 for both VARIABLE and REFERENCE.
            switch (macroName)
            {
                case "TIMESTAMP":
                    macroEntry = new MacroEntry();
                    macroEntry.Type = new BinaryDataType(BinaryDataType.BinaryBaseType.DATETIME, null, 8);
                    macroEntry.Name = macroName;
                    break;
                case "TRIGGERPATH":
                    macroEntry = new MacroEntry();
                    macroEntry.Type = new BinaryDataType(BinaryDataType.BinaryBaseType.STRING, null, 80);
                    macroEntry.Name = macroName;
                    break;

                case "VARIABLE":
                case "REFERENCE":
                    macroEntry = new MacroEntry();
                    macroEntry.Name = macroName;
                    macroEntry.Type = new BinaryDataType(BinaryDataType.BinaryBaseType.ANY_NUM, null, 0);
                    break;

                default:
                    // Any other name falls through to the general macro lookup, and its result,
                    // including null, is returned unchanged.
                    macroEntry = Macro.GetMacroEntry(macroName);
                    break;
            }
            return macroEntry;
        }

        public static MacroEntry GetTagMacroEntry(string macroName)
        {
            MacroEntry refMacro = GetAutomationMacroEntry(macroName);
            if (refMacro == null)
            {
                return null;
            }
            // A fresh entry carries only the name and the looked-up type, and null is returned
            // earlier when the name is not a macro.
            MacroEntry tagMacro = new MacroEntry(macroName, refMacro.Type);
            return tagMacro;
        }

        //********** Built-In Schema Methods

        public CompositeEditCommand GetSchemaUpdateEdits(UIConfig config, Dictionary<String, TagInst> ChangedTags, UIConfig.UpdateProgressBarData updateProgressBarData)
        {
            // Progress setup is skipped when no progress data is given, but the visitor below
            // still receives that null value.
            if (updateProgressBarData != null)
            {
                var countVisitor = new ConfigObjectCountVisitor();
                config.accept(countVisitor);
                // The total number of steps is the sum of four counts: for example, 3 endpoints, 5
                // triggers, 10 maps and 2 paths give 20.
                double maxCount = countVisitor.EndpointCount + countVisitor.TriggerCount + countVisitor.MapCount + countVisitor.PathCount;
                // BeginInvoke queues the initialization at Background priority and returns at
                // once, so the visitor below can start before the progress bar is initialized.
                updateProgressBarData.dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                                             new UIConfig.InitProgressBarDelegate(updateProgressBarData.initProgressBarDelegate), maxCount);
            }
            // The visitor receives the changed tags and the progress data, and the compositeCmd it
            // gathers is the result.
            AutomationSchemaReconfigureVisitor visitor = new AutomationSchemaReconfigureVisitor(config, this, ChangedTags, updateProgressBarData);
            config.accept(visitor);
            return (visitor.compositeCmd);
        }

        int m_curOffset = 0;
    }
}
