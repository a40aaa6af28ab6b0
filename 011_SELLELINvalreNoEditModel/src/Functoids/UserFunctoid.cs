/*
 * A functoid defined by the user, whose outputs are computed by a nested parameter map. It can be
 * built empty from a name or loaded from an XML element, written back to XML, and deep-cloned.
 * Execute looks up each declared output in the map and evaluates it against the schema built from
 * this instance. The input schema is not kept in step automatically, so UpdateSchema rebuilds it.
 */
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Schemas;
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class UserFunctoid : IFunctoidType, IXMLExportable, ICloneable
    {
        private string name;
        private string desc = "A custom functoid defined by the user.";
        private List<FunctoidParm> inputs = new List<FunctoidParm>();
        private List<FunctoidParm> outputs = new List<FunctoidParm>();
        public Map map;

        /// <summary>
        /// Null after the name-only constructor, and Clone only rebuilds the schema when it is
        /// non-null.
        /// </summary>
        public SELLELIN.valreNo.EditModel.Schemas.UserFunctoidSchema inputSchema; 

        public UserFunctoid(string name)
        {
            this.name = name;
            this.map = new Map(null);
            this.map.Name = "ParameterMap";
        }

        public UserFunctoid(IConfigObjectFactory factory, XmlElement elem)
        {
            name = elem.GetAttribute("Name");
            desc = elem.GetAttribute("Desc");
            foreach (XmlElement input in elem.SelectNodes("Inputs/FunctoidParm"))
            {
                inputs.Add(new FunctoidParm(input));
            }

            foreach (XmlElement output in elem.SelectNodes("Outputs/FunctoidParm"))
            {
                outputs.Add(new FunctoidParm(output));
            }

            map = new Map(factory, null, (XmlElement)elem.SelectSingleNode("Map"));
            // Built after inputs, outputs and map are loaded, because the schema is constructed
            // from this instance.
            inputSchema = new UserFunctoidSchema(this);

            if (elem.HasAttribute("Password"))
            {
                Password = Util.PasswordFromBase64(elem.GetAttribute("Password"));
                // A password that decodes to empty is stored as null, so Export later writes no
                // Password attribute.
                if (Password == string.Empty)
                    Password = null;
            }
            else
            {
                Password = null;
            }

        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement ret = doc.CreateElement("UserFunctoid");
            ret.SetAttribute("Name", name);
            ret.SetAttribute("Desc", desc);

            XmlElement inputelem = doc.CreateElement("Inputs");
            ret.AppendChild(inputelem);
            foreach (FunctoidParm input in inputs)
            {
                inputelem.AppendChild(input.Export(doc));
            }

            XmlElement outputelem = doc.CreateElement("Outputs");
            ret.AppendChild(outputelem);
            foreach (FunctoidParm output in outputs)
            {
                outputelem.AppendChild(output.Export(doc));
            }
            ret.AppendChild(map.Export(doc));

            // Only a non-empty password is written, which matches the constructor turning an empty
            // one into null.
            if (!String.IsNullOrEmpty(Password))
            {
                ret.SetAttribute("Password", Util.PasswordToBase64(Password));
            }

            return ret;
        }

        public Object Clone()
        {
            // MemberwiseClone leaves the lists and the map shared with the original, so each is
            // replaced with a copy below.
            UserFunctoid ret = (UserFunctoid)this.MemberwiseClone();

            ret.inputs = new List<FunctoidParm>();
            foreach (FunctoidParm p in inputs) 
            {
                ret.inputs.Add((FunctoidParm)p.Clone());
            }

            ret.outputs = new List<FunctoidParm>();
            foreach (FunctoidParm p in outputs)
            {
                ret.outputs.Add((FunctoidParm)p.Clone());
            }

            ret.map = (Map)map.Clone();
            if (inputSchema != null)
            {
                // The copied inputSchema still points at the original, so a new one is built for
                // the clone.
                ret.UpdateSchema();
            }

            return ret;
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            BFDocument bfDoc = new BFDocument(parms);
            Dictionary<string, object> inputData = new Dictionary<string, object>();
            Dictionary<string, object> outputData = new Dictionary<string, object>();

            // One frame stack is shared by every output evaluation in this call.
            Stack<ForeachFrame> frames = new Stack<ForeachFrame>();
            
            // Outputs are evaluated in list order, and each is keyed by its own name in the
            // result.
            foreach (FunctoidParm outputParm in this.outputs)
            {
                MapEntry me = this.map.GetEntry(outputParm.Name);
                // inputData starts empty and is passed to every GetData call, so entries added
                // while evaluating one output are still there for the next.
                outputData[outputParm.Name] = me.GetData(inputData, frames, this.inputSchema, bfDoc);
            }

            foreach (var kv in inputData)
            {
                // Whatever entries inputData holds after evaluation are also returned under an
                // "I#" prefix, so key "x" comes back as "I#x" and cannot collide with an output
                // named "x".
                outputData["I#" + kv.Key] = kv.Value;
            }

            return outputData;
        }

        public void UpdateSchema()
        {
            this.inputSchema = new UserFunctoidSchema(this);
        } 


        public override string Name
        {
            get { return name; }
        }

        public void SetName(string val)
        {
            this.name = val;
        }

        public override string Description
        {
            get { return desc; }
        }

        public void SetDescription(string val)
        {
            this.desc = val;
        }

        override public List<FunctoidParm> Inputs
        {
            get { return inputs; }
        }
        override public List<FunctoidParm> Outputs
        {
            get { return outputs; }
        }

        /// <summary>
        /// Null means no password, both after loading and when exporting.
        /// </summary>
        public String Password { get; set; }

    }
}
