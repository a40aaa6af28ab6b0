/*
 * Turns dependent trigger schema changes into edit commands after a schema reconfigure pass.
 * postVisit runs the base pass first. It then asks the config to fill modifiedTriggers from the
 * message paths collected in modifiedPaths, and queues one EditTriggerCommand per entry onto
 * compositeCmd.
 */
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Security.Cryptography;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// A bidirectional schema visitor BiDirectionalSchemaReconfigureVisitor class
    /// </summary>
    public class BiDirectionalSchemaReconfigureVisitor : SchemaReconfigureVisitor
    {
        private Dictionary<string, Trigger> modifiedTriggers = new Dictionary<string, Trigger>();

        public BiDirectionalSchemaReconfigureVisitor(UIConfig config, UISchema schema)
            : base(config, schema)
        {
        }

        public override void postVisit(Config config)
        {
            base.postVisit(config);

            //
            // If any WMQ triggers are constructed based off this Schema, then
            // they should be reconfigured with the updated schema.
            //
            this.config.GenerateDependentTriggerSchemas(this.modifiedPaths, this.modifiedTriggers);

            // Each command pairs the trigger that the visited config currently resolves at that
            // path with its modified copy. When reached through the Automation subclass, these
            // edits are queued after that subclass's struct and tag commands.
            foreach (KeyValuePair<string, Trigger> pair in this.modifiedTriggers)
            {
                Trigger modTrigger = pair.Value;
                Trigger curTrigger = config.ResolveTrigger(modTrigger.Path);

                EditTriggerCommand modCmd = new EditTriggerCommand(this.config.ConfigVersion, modTrigger.Adapter.Path, curTrigger, modTrigger);

                this.compositeCmd.AddCommand(modCmd);
            }

        }


    }
}
