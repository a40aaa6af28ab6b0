/*
 * Keeps the editable configuration of one trigger kind: target type, connection factory, target
 * name, message selector and polling rate, added to the base Trigger settings. Objects are created
 * either with placeholder values or from an XML element's attributes. Export writes those
 * attributes back under the same names, so a saved element reloads to the same values.
 * CopySettings transfers values between two triggers of this class, and IsSchemaTypeCompatible
 * restricts the schema types to three.
 */
using System;
using System.Xml;
using System.Globalization;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml.Serialization;

namespace SELLELIN.valreNo.EditModel
{
    public class JMSOWLTrigger : Trigger
    {
        /// <summary>
        /// The XML constructor falls back to the same 5000 when PollingRate is missing or empty.
        /// </summary>
        int pollingRate = 5000;

        string targetType;
        string connectionFactory;
        string targetName;
        string selectorExpression;

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Application;
        }

        public string TargetType
        {
            get { return targetType; }
            set { targetType = value; }
        }

        public string ConnectionFactory
        {
            get { return connectionFactory; }
            set { connectionFactory = value; }
        }

        public string TargetName
        { 
            get { return targetName; }
            set { targetName = value; }
        }

        public string SelectorExpression
        {
            get { return selectorExpression; }
            set { selectorExpression = value; }
        }

        public int PollingRate
        {
            get { return pollingRate; }
            set { pollingRate = value; }
        }

        public override string GetTriggerType()
        {
            return "JMSOWLTrigger";
        }

        /// <summary>
        /// Only three fields get placeholders; selectorExpression stays null.
        /// </summary>
        public JMSOWLTrigger(Adapter parent) : base(parent)
        {
            targetType = "Queue";
            connectionFactory = "myConnectionFactory";
            targetName = "myQueue";
        }

        /// <summary>
        /// Absent attributes come back from GetAttribute as "", so a sparse element yields empty
        /// strings rather than the placeholder names.
        /// </summary>
        public JMSOWLTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory) : base(parent, elem, factory)
        { 
            TargetType = elem.GetAttribute("TargetType");
            TargetName = elem.GetAttribute("TargetName");
            ConnectionFactory = elem.GetAttribute("ConnectionFactory");
            SelectorExpression = elem.GetAttribute("MsgSel");
            // An empty or missing value gives 5000; "750" gives 750, and text int.Parse rejects,
            // such as "fast" or a number beyond int range, throws.
            if (!String.IsNullOrEmpty(elem.GetAttribute("PollingRate")))
                PollingRate = int.Parse(elem.GetAttribute("PollingRate"), CultureInfo.InvariantCulture);
            else
                PollingRate = 5000;
        }

        public override XmlElement Export(string elemName, XmlDocument doc)
        {
            // Base attributes are written first; this class adds its own, with the selector stored
            // as MsgSel to match loading.
            XmlElement e = base.Export(elemName, doc);
            e.SetAttribute("Type", "JMSOWLTrigger");
            e.SetAttribute("TargetType", this.TargetType);
            e.SetAttribute("TargetName", this.TargetName);
            e.SetAttribute("ConnectionFactory", this.ConnectionFactory);
            e.SetAttribute("MsgSel", this.SelectorExpression);
            // Invariant digits such as "30000", without group separators, so the invariant
            // int.Parse reads them back.
            e.SetAttribute("PollingRate", PollingRate.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return e;
        }

        public override void CopySettings(Trigger t)
        {
            // Base settings copy for any trigger; the five fields below copy only when t is a
            // JMSOWLTrigger, otherwise they keep their current values.
            base.CopySettings(t);
            if (t as JMSOWLTrigger != null)
            {
                this.TargetType = ((JMSOWLTrigger)t).TargetType;
                this.TargetName = ((JMSOWLTrigger)t).TargetName;
                this.ConnectionFactory = ((JMSOWLTrigger)t).ConnectionFactory;
                this.PollingRate = ((JMSOWLTrigger)t).PollingRate;
                this.SelectorExpression = ((JMSOWLTrigger)t).SelectorExpression;
            }
        }

        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            // Returns true only for ASCII, XML and JSON; the default branch rejects all other
            // schema types.
            switch (schemaType)
            {
                case SchemaType.ASCII:
                case SchemaType.XML:
                case SchemaType.JSON:
                    return true;

                default:
                    return false;
            }
        }



    }
}
