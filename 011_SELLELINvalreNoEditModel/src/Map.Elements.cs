
/*
 * Defines the pieces of a data map and how a mapping run evaluates them. A MapEntry links one
 * destination name to one of three sources: a schema entry read from the document, a functoid
 * output named "F#instance.output", or a constant literal converted to the destination type.
 * FunctoidEntry.GetValue pulls its inputs through the parent Map's entries named "instance.parm",
 * so evaluation runs backwards from a destination through a chain of functoids to the schema data.
 * Along the way it shares one mappingContext dictionary as a cache and one stack of ForeachFrame
 * objects as loop state. Foreach end and begin functoids cooperate through that stack to build an
 * array one element at a time. MapElement describes one named input or output of a map; the three
 * entry classes read and write XML and recheck their names against the configuration in
 * ResolveReferences.
 */
using SELLELIN.Tools;namespace SELLELIN.valreNo.EditModel {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using SELLELIN.valreNo.EditModel.Exceptions;
    using SELLELIN.valreNo.EditModel.Functoids;
    using SELLELIN.valreNo.EditModel.EvriRoUtils;
    using SELLELIN.valreNo.EditModel.Schemas;
    using SELLELIN.valreNo.EditModel.UISchemas;

    /// <summary>
    /// One link of a map from a source or a constant to a destination name, raising property
    /// changes for listeners whenever its values or its validity verdict change.
    /// </summary>
    public class MapEntry : INotifyPropertyChanged {
        private string reasonInvalid;
        private int destInd;
        private string destName;
        private DataType destType;
        private int srcInd;
        private string srcName;
        private DataType srcType;
        /// <summary>
        /// Holds the constant already converted to DestType. A non-null value is what marks the
        /// entry as a constant, both in Export and in GetData, while constStr keeps the literal as
        /// it was typed.
        /// </summary>
        private object constVal;
        private string constStr;
        /// <summary>
        /// Entries start valid; only ResolveReferences or a stored IsValid attribute clears this.
        /// </summary>
        private bool isValid = true;
        /// <summary>
        /// Map searched by GetData for the functoid instance named in an "F#" source.
        /// </summary>
        private Map parent;


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null) {
            if(PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        public bool IsValid {
            get { return isValid; }
            set {
                if(isValid != value) {
                    isValid = value;
                    OnPropertyChanged();
                }
            }
        }
        public string ReasonInvalid {
            get { return reasonInvalid; }
            set {
                if(reasonInvalid != value) {
                    reasonInvalid = value;
                    OnPropertyChanged();
                }
            }
        }
        public int DestIndex {
            get { return destInd; }
            set {
                if(destInd != value) {
                    destInd = value;
                    OnPropertyChanged();
                }
            }
        }
        public string DestName {
            get { return destName; }
            set {
                if(destName != value) {
                    destName = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Unlike most setters here, this one has no equality check, so it always raises a change
        /// event.
        /// </summary>
        public DataType DestType {
            get { return destType; }
            set {
                destType = value;
                // Reconverts a pending constant, so a ConstString assigned while DestType was
                // still null gets its value once the type arrives.
                if(destType != null && ConstString != null) InitConstVal(ConstString);
                OnPropertyChanged();
            }
        }
        public int SrcIndex {
            get { return srcInd; }
            set {
                if(srcInd != value) {
                    srcInd = value;
                    OnPropertyChanged();
                }
            }
        }
        public string SrcName {
            get { return srcName; }
            set {
                if(srcName != value) {
                    srcName = value;
                    OnPropertyChanged();
                }
            }
        }
        public DataType SrcType {
            get { return srcType; }
            set {
                srcType = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Read-only; it changes only through ConstString or DestType.
        /// </summary>
        public object ConstVal {
            get { return constVal; }
        }
        public string ConstString {
            get { return constStr; }
            set {
                if(constStr != value) {
                    // Conversion needs the destination type. With DestType still null the literal
                    // is only stored here, and the DestType setter converts it later.
                    if(value != null && DestType != null) InitConstVal(value);
                    else if(value == null) constVal = null;
                    constStr = value;
                    OnPropertyChanged();
                    // ConstVal has no setter of its own, so its change is announced here.
                    OnPropertyChanged("ConstVal");
                }
            }
        }
        /// <summary>
        /// Only the XML constructor sets this; the other constructors leave it null.
        /// </summary>
        public Map Parent {
            get { return parent; }
            set { parent = value; }
        }


        public MapEntry() {
        }
        public MapEntry(string destName, DataType destType, string srcName, DataType srcType) {
            this.destName = destName;
            this.DestType = destType;
            this.srcName = srcName;
            this.SrcType = srcType;
        }
        /// <summary>
        /// DestType is assigned before ConstString so that the literal is converted straight away.
        /// </summary>
        public MapEntry(string destName, DataType destType, string constStr) {
            this.destName = destName;
            this.DestType = destType;
            this.ConstString = constStr;
        }
        /// <summary>
        /// An index attribute that is absent reads as 0, matching the 0 that Export leaves out.
        /// </summary>
        public MapEntry(Map map, IConfigObjectFactory factory, XmlElement elem) {
            this.parent = map;
            // Indexes are parsed with the invariant culture, matching how Export writes them.
            if(elem.HasAttribute("DestIndex")) this.destInd = int.Parse(elem.GetAttribute("DestIndex"), CultureInfo.InvariantCulture.NumberFormat);
            else this.destInd = 0;
            this.destName = elem.GetAttribute("DestName");
            // An empty or absent DestName rejects the whole element.
            if(this.destName.Length == 0) throw new ConfigException("DestName is required");
            XmlElement destTypeElem = (XmlElement)elem.SelectSingleNode("DestType/DataType");
            // DestType is set before ConstVal is read, so a constant below is converted as soon as
            // it is assigned.
            this.DestType = factory.CreateDataType(destTypeElem);
            if(elem.HasAttribute("SrcIndex")) this.srcInd = int.Parse(elem.GetAttribute("SrcIndex"), CultureInfo.InvariantCulture.NumberFormat);
            else this.srcInd = 0;
            string constStr = elem.GetAttribute("ConstVal");
            // A non-empty ConstVal attribute makes this a constant entry, and SrcName and SrcType
            // are then not read. An empty attribute counts as absent.
            if(!String.IsNullOrEmpty(constStr)) this.ConstString = constStr;
            else {
                this.srcName = elem.GetAttribute("SrcName");
                XmlElement srcTypeElem = (XmlElement)elem.SelectSingleNode("SrcType/DataType");
                this.SrcType = factory.CreateDataType(srcTypeElem);
            }
            string isValid = elem.GetAttribute("IsValid");
            // Export writes IsValid only when it is false, so an absent attribute means valid.
            if(!String.IsNullOrEmpty(isValid)) this.IsValid = bool.Parse(isValid);
            else this.IsValid = true;
            this.ReasonInvalid = elem.GetAttribute("ReasonInvalid");
        }
        /// <summary>
        /// Copies either the constant or the source, never both, choosing by ConstString. Parent is
        /// not copied. DestType is assigned before ConstString so that the constant is converted.
        /// </summary>
        public MapEntry(MapEntry entry) {
            this.destName = entry.DestName;
            this.DestType = entry.DestType;
            this.DestIndex = entry.DestIndex;
            this.SrcIndex = entry.SrcIndex;
            if(String.IsNullOrEmpty(entry.ConstString)) {
                this.SrcName = entry.SrcName;
                this.SrcType = entry.SrcType;
            } else {
                this.ConstString = entry.ConstString;
            }
            this.IsValid = entry.IsValid;
            this.ReasonInvalid = entry.ReasonInvalid;
        }

        public override String ToString() {
            // A constant "5" going to "Out" at index 2 prints as "5[0]:Out[2]". A source prints
            // its SrcName in the same place.
            if(String.IsNullOrEmpty(SrcName)) return String.Format("{0}[{1}]:{2}[{3}]", ConstString, SrcIndex, DestName, DestIndex);
            else return String.Format("{0}[{1}]:{2}[{3}]", SrcName, SrcIndex, DestName, DestIndex);
        }

        public XmlElement Export(XmlDocument doc) {
            XmlElement e = doc.CreateElement("MapEntry");
            // Zero indexes are left out; the reading constructor turns a missing attribute back
            // into 0.
            if(srcInd != 0) e.SetAttribute("SrcIndex", srcInd.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if(destInd != 0) e.SetAttribute("DestIndex", destInd.ToString(CultureInfo.InvariantCulture.NumberFormat));
            e.SetAttribute("DestName", destName);
            XmlElement destTypeElem = doc.CreateElement("DestType");
            destTypeElem.AppendChild(DestType.Export(doc));
            e.AppendChild(destTypeElem);
            // The entry is written as a constant when a converted value exists, and otherwise as a
            // source together with its type.
            if(constVal != null) {
                e.SetAttribute("ConstVal", ConstString); // Don't prefix, since back-mapping cannot handle converted constants
            } else {
                e.SetAttribute("SrcName", srcName);
                XmlElement srcTypeElem = doc.CreateElement("SrcType");
                srcTypeElem.AppendChild(SrcType.Export(doc));
                e.AppendChild(srcTypeElem);
            }
            // bool.ToString gives "False", which bool.Parse reads back.
            if(!this.IsValid) e.SetAttribute("IsValid", this.IsValid.ToString());
            if(!String.IsNullOrEmpty(this.ReasonInvalid)) e.SetAttribute("ReasonInvalid", this.ReasonInvalid);
            return e;
        }

        /// <summary>
        /// Rechecks names and types against the configuration after clearing the previous verdict.
        /// Each failing check overwrites ReasonInvalid, so when several fail, the reason that
        /// remains is from the last one, on the destination side if that side fails.
        /// </summary>
        public bool ResolveReferences(Config config, SchemaType srcSchemaType, SchemaType destSchemaType, string schemaPath, out string reasonInvalid) {
            ObsConfigObjCollection<StructDef> structDefs = null;
            this.IsValid = true;
            string str;
            String reason = null;
            reasonInvalid = null;
            this.ReasonInvalid = reason;
            // Constants have no SrcType, and functoid outputs start with "F#", so only schema
            // sources are checked here.
            if(this.SrcType != null && this.SrcName != null && !this.SrcName.StartsWith("F#")) {
                if(srcSchemaType == SchemaType.Automation) {
                    // In an Automation schema the source name is a tag path; the struct
                    // definitions of the tag's owner are handed to the type check below.
                    TagInst tagInst = config.ResolvePath(this.SrcName) as TagInst;
                    if(tagInst != null) {
                        structDefs = tagInst.Parent.StructDefs;
                    } else {
                        UIConfig uiconfig = config as UIConfig;
                        UISchema schema = null;
                        if(uiconfig != null) {
                            schema = uiconfig.ResolveUISchema(schemaPath, srcSchemaType);
                        }
                        // A name that is not a tag is still accepted when Macro, or the UI schema
                        // found for schemaPath, recognises it as a macro.
                        if((schema == null) || (!schema.IsMacro(this.srcName) && !Macro.IsMacro(this.srcName))) {
                            this.IsValid = false;
                            this.ReasonInvalid = reasonInvalid = "Couldn't find tag " + this.srcName + " in taglist";
                        }
                    }
                }
                // The type check runs even after a failed tag lookup, with structDefs null in that
                // case.
                if(!this.SrcType.ResolveReferences(config, structDefs, out str)) {
                    this.IsValid = false;
                    this.ReasonInvalid = reasonInvalid = str;
                }
            }
            // Reset so that the destination type is not checked against the source tag's struct
            // definitions.
            structDefs = null;
            if(this.DestType != null && this.DestName != null && !this.DestName.StartsWith("F#")) {
                if(destSchemaType == SchemaType.Automation) {
                    // Unlike the source side, a destination that is not a tag has no macro
                    // fallback.
                    TagInst inst2 = config.ResolvePath(this.DestName) as TagInst;
                    if(inst2 != null) {
                        structDefs = inst2.Parent.StructDefs;
                    } else {
                        this.IsValid = false;
                        this.ReasonInvalid = reasonInvalid = "Couldn't find tag " + this.DestName + " in taglist";
                    }
                }
                if(!this.DestType.ResolveReferences(config, structDefs, out str)) {
                    this.IsValid = false;
                    this.ReasonInvalid = reasonInvalid = str;
                }
            }
            // The returned value matches IsValid, and reasonInvalid holds the last failure message
            // or null.
            return this.IsValid;
        }

        /// <summary>
        /// Util.checkConst parses the literal and reports the type it has, and the value is then
        /// converted from that type to DestType.
        /// </summary>
        private void InitConstVal(string valStr) {
            DataType constType;
            object val = Util.checkConst(ref valStr, true, out constType);
            constVal = Util.Convert(val, constType, DestType);
        }

        /// <summary>
        /// Produces the value for this entry's destination in one mapping pass. Constants return at
        /// once without touching the document or the context.
        /// </summary>
        public object GetData(Dictionary<string, object> mappingContext, Stack<ForeachFrame> frames, Schema schema, BFDocument doc) {
            if(constVal != null) return constVal;
            try {
                if(this.srcName.StartsWith("F#")) {
                    string functoidInstName;
                    string functoidOutputName;
                    // For example, "F#Add.Result" gives the instance "F#Add" and the output
                    // "Result", and the instance is then found through parent.
                    FunctoidEntry.SplitName(srcName, out functoidInstName, out functoidOutputName);
                    // A functoid output is converted from this entry's declared SrcType, while a
                    // schema value below is converted from the schema entry's own type.
                    return Util.Convert(parent.GetFunctoidEntry(functoidInstName).GetValue(mappingContext, frames, schema, doc, functoidOutputName), this.srcType, this.destType);
                } else {
                    SchemaEntry entry = schema.GetEntry(srcName);
                    object val = entry.GetData(doc);
                    // The raw source value is recorded in mappingContext under the source name,
                    // before conversion.
                    mappingContext[this.srcName] = val;
                    return Util.Convert(val, entry.Type, this.DestType);
                }
            } catch(Exception ex) {
                // Every failure, including a MappingException from a nested entry, is rethrown as
                // a MappingException naming this entry. That is the exception type the foreach
                // loop in FunctoidEntry.GetValue filters on.
                throw new MappingException("Exception while mapping entry " + this.srcName + " to " + this.destName + ": " + ex.Message);
            }
        }
    }

    /// <summary>
    /// One instance of a functoid type in a map. Its inputs are the map entries whose destination
    /// is "Name.parm", and its outputs are read by entries whose source is "Name.output".
    /// </summary>
    public class FunctoidEntry : IXMLExportable, INotifyPropertyChanged, ICloneable {
        private string m_desc;
        private string reasonInvalid;
        private double m_x;
        private int m_index;
        /// <summary>
        /// Fixed name and value settings handed to the functoid type's Execute alongside the
        /// evaluated inputs.
        /// </summary>
        public Dictionary<string, string> StaticParms = new Dictionary<string, string>();
        private bool isValid = true;

        /// <summary>
        /// Splits at the first dot, and the instance part keeps any "F#" prefix. For a name without
        /// a dot, IndexOf returns -1 and Substring throws.
        /// </summary>
        public static void SplitName(string name, out string instName, out string parmName) {
            int index = name.IndexOf('.');
            instName = name.Substring(0, index);
            parmName = name.Substring(index + 1);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null) {
            if(PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public string Name { get; set; }
        /// <summary>
        /// Fixed at construction; it is the key used to find the functoid type.
        /// </summary>
        public String TypeName { get; private set; }
        public Map Parent { get; set; }
        public String Description {
            get { return m_desc; }
            set {
                if(m_desc != value) {
                    m_desc = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsValid {
            get { return isValid; }
            set {
                if(isValid != value) {
                    isValid = value;
                    OnPropertyChanged();
                }
            }
        }
        public string ReasonInvalid {
            get { return reasonInvalid; }
            set {
                if(reasonInvalid != value) {
                    reasonInvalid = value;
                    OnPropertyChanged();
                }
            }
        }
        public double X {
            get { return m_x; }
            set {
                if(m_x != value) {
                    m_x = value;
                    OnPropertyChanged();
                }
            }
        }
        public int Index {
            get { return m_index; }
            set {
                if(m_index != value) {
                    m_index = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A new instance is named after its type, with the "F#" prefix that MapEntry uses to
        /// recognise functoid sources.
        /// </summary>
        public FunctoidEntry(String type) {
            Name = "F#" + type;
            TypeName = type;
        }
        public FunctoidEntry(Map parent, string name, String type) {
            this.Parent = parent;
            Name = name;
            TypeName = type;
        }
        public FunctoidEntry(Map parent, XmlElement elem) {
            this.Parent = parent;
            Name = elem.GetAttribute("Name");
            TypeName = elem.GetAttribute("TypeName");
            // X is required, since an absent attribute makes double.Parse throw; Index is optional
            // and otherwise stays 0.
            X = double.Parse(elem.GetAttribute("X"), CultureInfo.InvariantCulture.NumberFormat);
            if(elem.HasAttribute("Index")) Index = int.Parse(elem.GetAttribute("Index"), CultureInfo.InvariantCulture.NumberFormat);
            foreach(XmlElement staticElem in elem.SelectNodes("StaticParm")) {
                // When a StaticParm name repeats, the last value wins.
                StaticParms[staticElem.GetAttribute("Name")] = staticElem.GetAttribute("Value");
            }
        }

        public XmlElement Export(XmlDocument doc) {
            XmlElement elem = doc.CreateElement("FunctoidEntry");
            elem.SetAttribute("Name", this.Name);
            elem.SetAttribute("TypeName", this.TypeName);
            elem.SetAttribute("X", this.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Index", this.Index.ToString(CultureInfo.InvariantCulture.NumberFormat));
            foreach(String key in this.StaticParms.Keys) {
                XmlElement staticElem = doc.CreateElement("StaticParm");
                staticElem.SetAttribute("Name", key);
                staticElem.SetAttribute("Value", this.StaticParms[key]);
                elem.AppendChild(staticElem);
            }
            return elem;
        }

        /// <summary>
        /// The configuration is not used; validity depends only on whether the type is registered.
        /// </summary>
        public bool ResolveReferences(Config config, out string reasonInvalid) {
            return ResolveReferences(out reasonInvalid);
        }
        public bool ResolveReferences(out string reasonInvalid) {
            IFunctoidType funcType = LookUpType();
            if(funcType != null) {
                // The description is refreshed from the registered type on every successful check.
                this.Description = funcType.Description;
                this.IsValid = true;
                this.ReasonInvalid = reasonInvalid = null;
            } else {
                this.IsValid = false;
                this.ReasonInvalid = reasonInvalid = "Couldn't find user functoid " + this.TypeName;
            }
            return this.IsValid;
        }
        public IFunctoidType LookUpType() {
            // Looks the type up by TypeName in FunctoidManager's shared instance.
            return FunctoidManager.Instance.GetType(this.TypeName);
        }


        /// <summary>
        /// Evaluates the functoid and returns one named output. Each input is pulled through the
        /// parent Map's entries, so a call recurses back through the whole chain that feeds it.
        /// </summary>
        public object GetValue(Dictionary<string, object> mappingContext, Stack<ForeachFrame> frames, Schema inputSchema, BFDocument doc, string outputName) {
            // Cached outputs are used only outside every foreach loop. Inside a loop the values
            // depend on the current index, so they are recomputed on each pass.
            if(frames.Count == 0 && mappingContext.TryGetValue(Name, out object cachedResult)) {
                Dictionary<string, object> outputs = (Dictionary<string, object>)cachedResult;
                return outputs[outputName];
            }

            IFunctoidType funcType = LookUpType();
            if(funcType == null) throw new MappingException("Functoid type " + TypeName + " not found");
            // A foreach end drives the loop. It pushes a fresh frame and evaluates its "Element"
            // entry again and again, and the matching foreach begin, reached somewhere down that
            // chain, reads the array and sets maxIndex on the frame.
            if(funcType is ForeachEndFunctoidType) {
                ForeachFrame frame = new ForeachFrame();
                frames.Push(frame);
                MapEntry arrayElementEntry = Parent.GetEntry(Name + ".Element");
                frame.curIndex = 0;
                List<object> outputValues = new List<object>();
                // With a three-element array, the first pass runs because maxIndex starts at 1.
                // The begin then raises maxIndex to 3, and the passes for indexes 0, 1 and 2 each
                // add one value.
                while(frame.curIndex < frame.maxIndex) {
                    object elementValue;
                    try {
                        elementValue = arrayElementEntry.GetData(mappingContext, frames, inputSchema, doc);
                    } catch(MappingException) when(frame.curIndex >= frame.maxIndex) {
                        // An empty array hands null to the loop body on the first pass, which the
                        // steps in between may fail on; there is no element, so nothing is lost.
                        while(frames.Peek() != frame) frames.Pop();
                        // The frames popped above were left by nested foreach ends that stopped
                        // partway. This loop's own frame stays until the pop after the loop.
                        break;
                    }
                    // On an empty array the begin lowers maxIndex to 0 during the first pass, so
                    // the null it produced is not added and the result is an empty list.
                    if(frame.curIndex < frame.maxIndex) outputValues.Add(elementValue);
                    frame.curIndex++;
                }
                // Popping this frame makes the enclosing loop's frame, if any, the top again for
                // the caller.
                frames.Pop();
                var outputs = new Dictionary<string, object>();
                outputs["Array"] = outputValues;
                // The list is cached as the "Array" output, and the list itself is returned
                // whatever outputName was asked for.
                mappingContext[Name] = outputs;
                return outputValues;
            }
            if(funcType is ForeachBeginFunctoidType) {
                // The array input must evaluate to a List<object>, and it is evaluated again on
                // every pass.
                List<object> array = (List<object>)Parent.GetEntry(Name + ".Array").GetData(mappingContext, frames, inputSchema, doc);
                // Peek takes the innermost frame, which was pushed by the foreach end now
                // evaluating, so a begin needs at least one frame on the stack.
                ForeachFrame frame = frames.Peek();
                frame.maxIndex = array.Count;
                var outputs = new Dictionary<string, object>();
                // An empty array is still reached on the first pass, since maxIndex was 1 when
                // the loop started, so no element is indexed then and null is handed back.
                object elem = frame.curIndex < array.Count ? array[frame.curIndex] : null;
                outputs["Element"] = elem;
                return elem;
            }

            var inputs = new Dictionary<string, object>();
            foreach(FunctoidParm parm in funcType.Inputs) {
                // A parameter that allows several values gathers every entry named "Name.parm", in
                // the order GetEntries returns them.
                if(parm.AllowMultiple) {
                    List<MapEntry> entries = Parent.GetEntries(this.Name + "." + parm.Name);
                    List<object> vals = new List<object>();
                    foreach(MapEntry entry in entries) {
                        vals.Add(entry.GetData(mappingContext, frames, inputSchema, doc));
                    }
                    // A single entry that yields a list, such as a foreach end's array, is used as
                    // the value list itself: one entry returning [1, 2, 3] gives three inputs, not
                    // one.
                    if(vals.Count == 1 && vals[0] is List<object>) vals = (List<object>)vals[0];
                    inputs[parm.Name] = vals;
                } else {
                    MapEntry entry = Parent.GetEntry(this.Name + "." + parm.Name);
                    inputs[parm.Name] = entry.GetData(mappingContext, frames, inputSchema, doc);
                }
            }
            // Execute returns every output by name, and the caller's outputName selects one of
            // them.
            var outputs2 = funcType.Execute(inputs, StaticParms);
            // Outputs are cached even inside a loop, but the cache is only read when no frame is
            // open.
            mappingContext[Name] = outputs2;
            return outputs2[outputName];
        }

        /// <summary>
        /// The copy keeps Parent, Name, TypeName, X and Index, and gets its own StaticParms
        /// dictionary filled with the same pairs. Description and validity are left for
        /// ResolveReferences.
        /// </summary>
        public object Clone() {
            FunctoidEntry funcEntry = new FunctoidEntry(Parent, Name, TypeName) { X = this.X, Index = this.Index };
            this.StaticParms.ForEach((pair) => funcEntry.StaticParms.Add(pair.Key, pair.Value));
            return funcEntry;
        }
    }

    /// <summary>
    /// A named input or output of a map, with its data type, index and kind of value. Input and
    /// TwoWay are the direction flags stored in XML.
    /// </summary>
    public class MapElement: IXMLExportable, INotifyPropertyChanged, ICloneable {
        private bool isValid;
        private string reasonInvalid;
        private bool input;
        private bool twoWay;
        private string name;
        private DataType type;
        private int index;
        private ItemValueType valueType;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null) {
            if(PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public bool IsValid {
            get { return isValid; }
            set {
                if(isValid != value) {
                    isValid = value;
                    OnPropertyChanged();
                }
            }
        }
        public string ReasonInvalid {
            get { return reasonInvalid; }
            set {
                if(reasonInvalid != value) {
                    reasonInvalid = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool Input {
            get { return input; }
            set { input = value; }
        }
        public bool TwoWay {
            get { return twoWay; }
        }
        public String Name {
            get { return name; }
            set {
                if(name != value) {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }
        public DataType Type {
            get { return type; }
            set {
                if(type != value) {
                    type = value;
                    OnPropertyChanged();
                }
            }
        }
        public int Index {
            get { return index; }
            set {
                if(index != value) {
                    index = value;
                    OnPropertyChanged();
                }
            }
        }
        public ItemValueType ValueType {
            get { return valueType; }
            set {
                if(valueType != value) {
                    valueType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Takes the flags as given. The ParameterDirection overloads translate them through
        /// SetDirection instead.
        /// </summary>
        public MapElement(bool input, bool twoway, String name, DataType type, ItemValueType isValueItem) {
            this.input = input;
            this.twoWay = twoway;
            this.name = name;
            this.type = type;
            this.valueType = isValueItem;
            this.isValid = true;
        }
        public MapElement(System.Data.ParameterDirection direction, String name, DataType type, ItemValueType isValueItem) {
            SetDirection(direction);
            this.name = name;
            this.type = type;
            this.valueType = isValueItem;
            this.isValid = true;
        }
        public MapElement(bool input, bool twoway, String name, DataType type, int index, ItemValueType isValueItem) {
            this.input = input;
            this.twoWay = twoway;
            this.name = name;
            this.type = type;
            this.index = index;
            this.valueType = isValueItem;
            this.isValid = true;
        }
        public MapElement(System.Data.ParameterDirection direction, String name, DataType type, int index, ItemValueType isValueItem) {
            SetDirection(direction);
            this.name = name;
            this.type = type;
            this.index = index;
            this.valueType = isValueItem;
        }

        /// <summary>
        /// Input gives Input false and TwoWay false. InputOutput sets both to true, and any other
        /// direction gives Input true and TwoWay false.
        /// </summary>
        public void SetDirection(System.Data.ParameterDirection direction) {
            switch(direction) {
                case System.Data.ParameterDirection.Input:
                    this.input = false;
                    this.twoWay = false;
                    break;
                case System.Data.ParameterDirection.InputOutput:
                    this.input = true;
                    this.twoWay = true;
                    break;
                default:
                    this.input = true;
                    this.twoWay = false;
                    break;
            }
        }

        public MapElement(IConfigObjectFactory factory, XmlElement elem) {
            // Input and Index are required and fail to parse when absent. TwoWay defaults to
            // false.
            this.input = bool.Parse(elem.GetAttribute("Input"));
            if(elem.HasAttribute("TwoWay")) this.twoWay = bool.Parse(elem.GetAttribute("TwoWay"));
            else this.twoWay = false;
            this.name = elem.GetAttribute("Name");
            // An empty or absent Name rejects the element.
            if(this.name.Length == 0) throw new ConfigException("Name is required");
            this.index = int.Parse(elem.GetAttribute("Index"), CultureInfo.InvariantCulture);
            XmlElement typeElem = (XmlElement)elem.SelectSingleNode("DataType");
            // Without a DataType child the type falls back to INT32.
            if(typeElem != null) this.type = factory.CreateDataType(typeElem);
            else this.type = DataType.INT32;
            string valueTypeStr = elem.GetAttribute("ValueType");
            // Elements without a ValueType attribute are classified from IsValueItem instead.
            if(String.IsNullOrEmpty(valueTypeStr)) {
                string isValueItem = elem.GetAttribute("IsValueItem");
                if(String.IsNullOrEmpty(isValueItem)) this.valueType = ItemValueType.SchemaEntry;
                else if(bool.Parse(isValueItem)) {
                    // A true IsValueItem gives Macro only when every character of Name is upper
                    // case. "NOW" becomes Macro, while "Now" and "MY_NOW" become Constant, because
                    // a lowercase letter or an underscore is not upper case.
                    if(isValueItem.StartsWith("'") || name.Any(ch => !char.IsUpper(ch))) this.valueType = ItemValueType.Constant;
                    else this.valueType = ItemValueType.Macro;
                }
                else this.valueType = ItemValueType.SchemaEntry;
            } else {
                // Enum.Parse accepts the names that Export writes and throws on an unknown name.
                this.valueType = (ItemValueType)Enum.Parse(typeof(ItemValueType), valueTypeStr);
            }
            string isValid = elem.GetAttribute("IsValid");
            if(!String.IsNullOrEmpty(isValid)) this.IsValid = bool.Parse(isValid);
            else this.IsValid = true;
            this.ReasonInvalid = elem.GetAttribute("ReasonInvalid");
        }

        public XmlElement Export(XmlDocument doc) {
            XmlElement elem = doc.CreateElement("MapElement");
            elem.SetAttribute("Input", this.input.ToString());
            elem.SetAttribute("TwoWay", this.twoWay.ToString());
            elem.SetAttribute("Name", this.name);
            elem.SetAttribute("Index", this.index.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // A null type is left out, and it reads back as INT32.
            if(this.type != null) elem.AppendChild(this.type.Export(doc));
            // ValueType is always written, so the IsValueItem path applies only to elements stored
            // without it.
            elem.SetAttribute("ValueType", valueType.ToString());
            if(!this.IsValid) elem.SetAttribute("IsValid", this.IsValid.ToString());
            if(!String.IsNullOrEmpty(this.ReasonInvalid)) elem.SetAttribute("ReasonInvalid", this.ReasonInvalid);
            return elem;
        }

        /// <summary>
        /// Rechecks the element against the configuration after clearing the previous verdict. The
        /// last failing check sets the reason, and the type check below runs in every case.
        /// </summary>
        public bool ResolveReferences(Config config, SchemaType schemaType, string schemaPath, out string reasonInvalid) {
            ObsConfigObjCollection<StructDef> structDefs = null;
            this.IsValid = true;
            string str;
            String reason = null;
            reasonInvalid = null;
            this.ReasonInvalid = reason;
            // In an Automation schema the element's name must be a tag path, and the tag's owner
            // supplies the struct definitions.
            if(schemaType == SchemaType.Automation) {
                TagInst inst = config.ResolvePath(this.Name) as TagInst;
                if(inst == null) {
                    this.IsValid = false;
                    this.ReasonInvalid = reasonInvalid = "Couldn't find tag " + this.Name + " in taglist";
                } else {
                    structDefs = inst.Parent.StructDefs;
                }
            }
            else {
                bool valid = false;
                // Other schema types find the schema by path and type, retrying once with the path
                // converted by Util.convertToBracketedSchemaPath. A failure message then shows the
                // converted path.
                UISchema schema = config.ResolveUISchemaUsingType(schemaPath, schemaType);
                if(schema == null) {
                    schemaPath = Util.convertToBracketedSchemaPath(schemaPath);
                    schema = config.ResolveUISchemaUsingType(schemaPath, schemaType);
                    if(schema == null) {
                        this.IsValid = false;
                        this.ReasonInvalid = reasonInvalid = "Couldn't find schema entry " + name + " in " + schemaPath;
                    } else {
                        valid = true;
                    }
                } else {
                    valid = true;
                }
                if(valid) {
                    // The element's name must parse to a child of that schema, and the child must
                    // carry data.
                    UISchema entry = schema.ParseChild(name);
                    if(entry == null) {
                        this.IsValid = false;
                        this.ReasonInvalid = reasonInvalid = "Couldn't find schema entry " + name + " in " + schemaPath;
                    } else if(entry.Data == null) {
                        this.IsValid = false;
                        this.ReasonInvalid = reasonInvalid = "Schema entry " + name + " in " + schemaPath + " has an invalid data type.";
                    }
                }
            }
            // structDefs stays null unless a tag was found in an Automation schema.
            if(!this.Type.ResolveReferences(config, structDefs, out str)) {
                this.IsValid = false;
                this.ReasonInvalid = reasonInvalid = str;
            }
            return this.IsValid;
        }

        public override String ToString() {
            return this.Name;
        }

        /// <summary>
        /// Validity and reason are copied through the fields, so the clone raises no change events;
        /// the flag constructor keeps Input and TwoWay as they are.
        /// </summary>
        public object Clone() {
            return new MapElement(this.input, this.twoWay, this.Name, this.Type, this.Index, this.valueType) { isValid = this.isValid, reasonInvalid = this.reasonInvalid };
        }


    }

    /// <summary>
    /// Loop position shared through the frames stack between a foreach end, which advances
    /// curIndex, and its begin, which sets maxIndex.
    /// </summary>
    public class ForeachFrame {
        public int curIndex, maxIndex;
        public ForeachFrame() {
            // maxIndex starts at 1 so that the end's loop makes a first pass before any begin has
            // reported the array length.
            curIndex = 0; maxIndex = 1;
        }
    }
}
