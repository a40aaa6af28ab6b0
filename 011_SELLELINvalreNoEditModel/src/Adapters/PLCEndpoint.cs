/*
 * Models an automation endpoint that can use a pair of integer PLC tags for request/response flow
 * control, on top of the endpoint behaviour of its base class. Flow control is on when a request
 * tag path is present. The two paths are read from and written to XML, resolved against the
 * configuration into tag instances and type-checked, and kept in step when devices or tags are
 * renamed. The paths are the stored state, while RequestTag and ResponseTag are filled only by
 * ResolveReferences, so that has to run after loading, cloning or renaming before the resolved
 * tags are read. Most overrides first ask the base class and then add the two flow-control paths
 * to its answer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// Saved with Type="PLCEndpoint". The path fields hold configuration text, and the TagInst
    /// fields are derived from them.
    /// </summary>
    public class PLCEndpoint : Endpoint
    {
        /// <summary>
        /// Set from the request path on XML load and copied by CopySettings. It gates export,
        /// resolution, tag generation and the dependency check of both paths.
        /// </summary>
        private bool useFlowControl;
        private string plcRequestTagPath;
        private string responseTagPath;
        /// <summary>
        /// Filled by ResolveReferences. It stays null when flow control is off or the path does not
        /// resolve.
        /// </summary>
        private TagInst requestTag;
        private TagInst responseTag;

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Automation;
        }

        public bool UseFlowControl
        {
            get { return useFlowControl; }
            set { useFlowControl = value; }
        }

        public string PLCRequestTagPath
        {
            get { return plcRequestTagPath; }
            set { plcRequestTagPath = value; }
        }

        public string ResponseTagPath
        {
            get { return responseTagPath; }
            set { responseTagPath = value; }
        }

        public TagInst RequestTag
        {
            get { return requestTag; }
            set { requestTag = value; }
        }

        public TagInst ResponseTag
        {
            get { return responseTag; }
            set { responseTag = value; }
        }

        public PLCEndpoint(Adapter adapter) : base(adapter)
        {}

        public PLCEndpoint(Adapter adapter, string name) : base(adapter, name)
        {}

        protected override void Init()
        {}

        /// <summary>
        /// XmlElement.GetAttribute returns an empty string for a missing attribute, so an element
        /// without PLCRequestTag loads with flow control off even if ResponseTag is present.
        /// </summary>
        public PLCEndpoint(Adapter adapter, XmlElement elem) : base(adapter, elem)
        {
            this.PLCRequestTagPath = elem.GetAttribute("PLCRequestTag");
            this.ResponseTagPath = elem.GetAttribute("ResponseTag");
            this.UseFlowControl = !string.IsNullOrEmpty(this.PLCRequestTagPath);
        }
 
        /// <summary>
        /// The two paths are written only with flow control on, so a disabled endpoint reloads with
        /// empty paths.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement result = base.Export(doc);
            result.SetAttribute("Type", "PLCEndpoint");
            if (this.UseFlowControl)
            {
                result.SetAttribute("PLCRequestTag", this.PLCRequestTagPath);
                result.SetAttribute("ResponseTag", this.ResponseTagPath);
            }
            return result;
        }

        /// <summary>
        /// Each tag must resolve, be INT32 or INT16, and not be an array, and then both must share
        /// one base type. A failure clears IsValid and sets ReasonInvalid. Later checks overwrite
        /// earlier messages, so with both tags missing the response-tag message is the one kept.
        /// IsValid is not set back to true here.
        /// </summary>
        public override void ResolveReferences(Config config)
        {
            base.ResolveReferences(config);
            
            if (this.useFlowControl)
            {
                // A null result is handled just below, but a resolved object that is not a TagInst
                // makes this cast throw.
                this.requestTag = (TagInst)config.ResolvePath(this.PLCRequestTagPath);
                if (this.requestTag == null)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Request tag " + this.plcRequestTagPath + " is missing";
                }
                else if (this.requestTag.Type.BaseType != Config.BaseType.INT32 && this.requestTag.Type.BaseType != Config.BaseType.INT16)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Request tag " + this.plcRequestTagPath + " does not have type INT32 or INT16";
                }
                else if (this.requestTag.Type.ArrayDims != null)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Request tag " + this.plcRequestTagPath + " is an array and should not be!";
                }

                this.responseTag = (TagInst)config.ResolvePath(this.ResponseTagPath);
                if (this.responseTag == null)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Response tag " + this.responseTagPath + " is missing";
                }
                else if (this.responseTag.Type.BaseType != Config.BaseType.INT32 && this.responseTag.Type.BaseType != Config.BaseType.INT16)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Response tag " + this.responseTagPath + " does not have type INT32 or INT16";
                }
                else if (this.responseTag.Type.ArrayDims != null)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Response tag " + this.responseTagPath + " is an array and should not be!";
                }

                // Example: an INT32 request tag with an INT16 response tag passes each single
                // check but fails here.
                if (this.requestTag != null && this.responseTag != null && this.requestTag.Type.BaseType != this.responseTag.Type.BaseType)
                {
                    this.IsValid = false;
                    this.ReasonInvalid = "Request and response tags must have the same type";
                    return;
                }
            }
            else
            {
                // Drops resolved tags left from an earlier resolve once flow control is off.
                this.requestTag = null;
                this.responseTag = null;
            }
        }
        
        /// <summary>
        /// The clone gets settings and paths only. Its resolved tags stay null until
        /// ResolveReferences runs on it.
        /// </summary>
        public override object Clone()
        {
            PLCEndpoint copy = new PLCEndpoint(this.Adapter);
            copy.CopySettings(this);
            return copy;
        }
        
        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            // The cast throws InvalidCastException when the source is a different endpoint type.
            PLCEndpoint plcEndpoint = (PLCEndpoint) endpoint;
            this.UseFlowControl = plcEndpoint.UseFlowControl;
            this.PLCRequestTagPath = plcEndpoint.PLCRequestTagPath;
            this.ResponseTagPath = plcEndpoint.ResponseTagPath;
        }
        
        /// <summary>
        /// Matches by string equality against either the full or the short path of the tag, so a
        /// path stored in any other form does not count as a dependency.
        /// </summary>
        public override bool DependsOn(TagInst tag)
        {
            if (base.DependsOn(tag))
                return true;
            
            if (this.useFlowControl)
            {
                if (this.plcRequestTagPath == tag.Path || this.plcRequestTagPath == tag.ShortPath || 
                    this.responseTagPath == tag.Path || this.responseTagPath == tag.ShortPath) 
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates or finds device tag instances for both paths in the supplied dictionaries, and
        /// throws ValidationException unless each is INT32 or INT16. bForceWritable reaches only
        /// the response tag, because tag holds the response instance at that point.
        /// </summary>
        public override void GenerateTagInsts(UIConfig config, Dictionary<string, TagInst>newTags,  Dictionary<string, StructDef> newStructs, bool bForceWritable)
        {
            base.GenerateTagInsts(config, newTags, newStructs, bForceWritable);

            if (this.UseFlowControl)
            {
                bool bCreatedNew;
                TagInst tag = config.CreateDeviceTagInst(newStructs, newTags, this.PLCRequestTagPath, false, false, out bCreatedNew);
                if (tag.Type.BaseType != Config.BaseType.INT32 && tag.Type.BaseType != Config.BaseType.INT16)
                {
                    throw new ValidationException("Request tag type must be INT32 or INT16.");
                }

                tag = config.CreateDeviceTagInst(newStructs, newTags, this.ResponseTagPath, false, false, out bCreatedNew);
                if (tag.Type.BaseType != Config.BaseType.INT32 && tag.Type.BaseType != Config.BaseType.INT16)
                {
                    throw new ValidationException("Response tag type must be INT32 or INT16.");
                }
                if (bForceWritable)
                    tag.Writeable = true;
            }
        }
        
        /// <summary>
        /// With flow control on, the endpoint counts as using tags whatever the base reports.
        /// </summary>
        public override bool tagsInUse()
        {
            return base.tagsInUse() || this.useFlowControl;
        }
        
        /// <summary>
        /// Each non-empty path is split into a device instance and a tag name, then rebuilt as
        /// device path, backslash, tag name. For example, device path Line1 and tag name Req give
        /// Line1\Req, which must equal tagPath exactly. A path whose device is not found is skipped
        /// rather than raising. This check does not look at UseFlowControl.
        /// </summary>
        public override bool compareTagPaths(string tagPath, Config config)
        {
            if (base.compareTagPaths(tagPath, config))
                return true;
            
            bool match = false;
            DevInst devInst;
            string tagName;
            if (!string.IsNullOrEmpty(ResponseTagPath))
            {
                tagName = config.GetDevInstFromTagPathIgnoreError(ResponseTagPath, out devInst);
                if (devInst != null) 
                    match = tagPath == devInst.Path + "\\" + tagName;
            }
            if (!string.IsNullOrEmpty(PLCRequestTagPath))
            {
                tagName = config.GetDevInstFromTagPathIgnoreError(PLCRequestTagPath, out devInst);
                if (devInst != null) 
                    match = match || tagPath == devInst.Path + "\\" + tagName;
            }

            return match;
        }

        /// <summary>
        /// Only the response tag is treated as an output here. Any exception from the lookup, such
        /// as an unknown device, is swallowed and the result stays false.
        /// </summary>
        public override bool checkForTagUsedAsOutput(string tagPath, Config config)
        {
            if (base.checkForTagUsedAsOutput(tagPath, config))
                return true;

            bool isMatch = false;
            try
            {
                if (!string.IsNullOrEmpty(this.ResponseTagPath))
                {
                    DevInst devInst;
                    string tagName = config.GetDevInstFromTagPath(this.ResponseTagPath, out devInst);
                    isMatch = tagPath == devInst.Path + "\\" + tagName;
                }
            }
            catch (Exception) { }

            return isMatch;
        }
        
        /// <summary>
        /// Returns true if the base or either path changed. Each path is replaced only when the
        /// helper reports a rewrite.
        /// </summary>
        public override bool ChangeDeviceNameInTags(string oldDevName, string newDevName)
        {
            bool result = false;
            if (base.ChangeDeviceNameInTags(oldDevName, newDevName))
                result = true;
            string tag;
            if (Util.ChangePathDeviceName(oldDevName, newDevName, this.PLCRequestTagPath, out tag))
            {
                result = true;
                this.PLCRequestTagPath = tag;
            }
            if (Util.ChangePathDeviceName(oldDevName, newDevName, this.ResponseTagPath, out tag))
            {
                result = true;
                this.ResponseTagPath = tag;
            }
            return result;
        }
        
        public override bool CheckForDeviceUsed(string devName)
        {
            if (base.CheckForDeviceUsed(devName))
                return true;
            
            if (Util.PathContainsDeviceName(devName, this.PLCRequestTagPath))
                return true;
            
            if (Util.PathContainsDeviceName(devName, this.ResponseTagPath))
                return true;

            return false;
        }
        
        /// <summary>
        /// Starts with the base device check on tagPath, then tests both flow-control paths and the
        /// base AdvStatusTagPath and ResetStatsTagPath, passing bExactMatch through to the helper.
        /// </summary>
        public override bool CheckForTagUsed(string tagPath, bool bExactMatch)
        {
            if (base.CheckForDeviceUsed(tagPath))
                return true;
           
            if (Util.PathContainsTagName(tagPath, this.PLCRequestTagPath, bExactMatch))
                return true;

            if (Util.PathContainsTagName(tagPath, this.ResponseTagPath, bExactMatch))
                return true;

            if (Util.PathContainsTagName(tagPath, this.AdvStatusTagPath, bExactMatch))
                return true;

            if (Util.PathContainsTagName(tagPath, this.ResetStatsTagPath, bExactMatch))
                return true;
            

            return false;
        }
        
        /// <summary>
        /// Returns true if the base or either path changed. isArray and isStruct go to the helper
        /// unchanged.
        /// </summary>
        public override bool ChangeTagName(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
        {
            bool result = false;
            if (base.ChangeTagName(oldTagPath, newTagPath, isArray, isStruct))
                result = true;
            string newPath;
            if (Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, this.PLCRequestTagPath, out newPath))
            {
                result = true;
                this.PLCRequestTagPath = newPath;
            }
            if (Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, this.ResponseTagPath, out newPath))
            {
                result = true;
                this.ResponseTagPath = newPath;
            }
            
            return result;
        }

        /// <summary>
        /// Accepts Automation schemas only.
        /// </summary>
        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            if (schemaType == SchemaType.Automation)
                return true;

            return false;
        }

        /// <summary>
        /// Sets the backing field directly, leaving RequestTag and UseFlowControl as they are until
        /// the next resolve.
        /// </summary>
        public override void RenameRequestTag(string newPath)
        {
            this.plcRequestTagPath = newPath;
        }

        public override void RenameResponseTag(string newPath)
        {
            this.responseTagPath = newPath;
        }
    }
}
