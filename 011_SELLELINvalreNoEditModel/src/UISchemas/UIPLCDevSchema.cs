using System;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// xml encoded schema for devices types such as PLC and EIT.
    /// </summary>
    public class UIPLCDevSchema:UIDevSchema
    {
        /// <summary>
        /// construct a schema that is based on the cached device enumeration for a device.
        /// </summary>
        /// <param name="dev">the device whose UIPLCDevSchema is being constructed.</param>
        public UIPLCDevSchema(DevInst dev)
            :base(dev)
        { }

        /// <summary>
        /// construct a schema that is based on the cached device enumeration for a device with a specific name.
        /// </summary>
        /// <param name="dev">the device whose UIPLCDevSchema is being constructed.</param>
        /// <param name="name">the name of the schema.</param>
        public UIPLCDevSchema(DevInst dev, string name)
            :base(dev, name)
        { }

        /// <summary>
        /// construct a schema that is based on the cached project folder file that represents the device.
        /// </summary>
        /// <param name="factory">ConfigObjectFactory that is producing the default UI schema objects for on-line ATM.</param>
        /// <param name="elem">XmlElement that describes the schema.</param>
        public UIPLCDevSchema(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        { }

        /// <summary>
        /// construct a schema that is based on the cached device enumeration for a device with a name.
        /// </summary>
        /// <param name="name">the name of the new schema.</param>
        /// <param name="config">a configuration for the project (that contains structures from the simulator).</param>
        /// <param name="dev">the device whose UIPLCDevSchema is being constructed.</param>
        /// <param name="doc">the device enumeration from the last time ATM connected to the device.</param>
        public UIPLCDevSchema(string name, Config config, DevInst dev, XmlDocument doc)
            :base(name,config,dev,doc)
        { }

        /// <summary>
        /// exports a schema to an xml document element.
        /// </summary>
        /// <param name="elem">an XmlElement in an XmlDocument that was used to creat it.</param>
        /// <returns>the argument after modification to be the new schema.</returns>
        public override XmlElement exportSchemaType(XmlElement elem)
        {
            // Replaces the base SchemaType value so the saved XML names the PLC type.
            elem.SetAttribute("SchemaType", "UIPLCDevSchema");
            return elem;
        }

        /// <summary>
        /// retrieves a string reprsentation of the path separators for a tag.
        /// </summary>
        /// <param name="isParentArray">true if the parent tag is an array.</param>
        /// <param name="isArray">true if the child tag is an array.</param>
        /// <param name="isStruct">true if the child tag is a structure.</param>
        /// <param name="path">the separator between the parent and child.</param>
        /// <param name="close"> the closing bracket if the parent is an array.</param>
        public override void GetSeparators(bool isParentArray, bool isArray, bool isStruct, out string path, out string close)
        {
            // Colon-style addresses never use closing brackets, so close is always null.
            close = null;
            if(isParentArray)
            {
                if(isArray)
                {
                    path =",";
                }
                else if(isStruct)
                {
                    path=".";
                }
                else
                {
                    path = null;
                }
            }
            else
            {
                if (isArray)
                {
                    // An array under a non-array parent starts its index with ':', as in N7:.
                    path = ":";
                }
                else if (isStruct)
                {
                    path = ".";
                }
                else
                {
                    path = null;
                }
            }
        }

        /// <summary>
        /// retrieves the name of an array tag.
        /// </summary>
        /// <param name="baseName">the base name with no brackets.</param>
        /// <param name="parentIsArray">true if the parent is an array.</param>
        /// <param name="index">the index of the array level being constructed.</param>
        /// <returns>the name of the array tag.</returns>
        public override string GetArrayName(string baseName, bool parentIsArray, int index)
        {
            // No trailing character is removed, unlike the base version. Examples: "N7",false,5
            // gives "N7:5", and "X:1",true,2 gives "X:1,2".
            string name = baseName;
            if (parentIsArray)
            {
                name +=",";
            }
            else
            {
                name += ":";
            }
            name += index.ToString();
            return name;
        }

        /// <summary>
        /// retrieves the run time (simulator) name for an array tag.
        /// </summary>
        /// <param name="tagInst">the TagInst without all its array indices.  If this is an array it will only contain a last index.</param>
        /// <param name="parentIsArray">true if the parent is an array.</param>
        /// <param name="index">the index of the array level being constructed.</param>
        /// <returns>the run time name of the array tag.</returns>
        public override string GetArrayRegName(TagInst tagInst, bool parentIsArray, int index)
        {
            // Built from Name, not RegName. ModifyBaseRegName sets RegName to Name plus ":0", so
            // using it would give names like T:0:3.
            return GetArrayName(tagInst.Name, parentIsArray, index);
        }

        /// <summary>
        /// determines whether the path index for an array is octal.
        /// </summary>
        /// <param name="tagName">the tag path.</param>
        /// <returns>true if the tag path is octal for an array.</returns>
        public override bool IndexIsOctal(string tagName)
        {
            if (tagName.Contains('I') || tagName.Contains('O'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// sets the run time name of an array tag to its first element.
        /// </summary>
        /// <param name="tagInst">the TagInst whose run time name is completed.</param>
        public override void ModifyBaseRegName(TagInst tagInst)
        {
            if (tagInst.Type.ArrayDims != null && tagInst.Type.ArrayDims.Length > 0)
            {
                // Example: array tag N7 gets RegName N7:0. Non-array tags keep their RegName.
                tagInst.RegName = tagInst.Name + ":0";
            }
        }

        /// <summary>
        /// determines if a tag cannot be written to.
        /// </summary>
        /// <param name="tagName">the tag path.</param>
        /// <returns>true if the tag cannot be written to.</returns>
        public override bool IsReadOnly(string tagName)
        {
            // These are prefix tests checked in order, so SC is matched before the general S case.
            // An empty name matches none of them and is writable.
            if (tagName.IndexOf("PD") == 0) //PD,time
            { return true; }
            else if (tagName.IndexOf("BT") == 0)//BT0.PPMS / BT0.Status
            { return true; }
            else if (tagName.IndexOf("I") == 0) //Input bits / input bytes
            { return true; }
            else if (tagName.IndexOf("O") == 0) //Output bits / output bytes
            { return true; }
            else if (tagName.IndexOf("MG") == 0) //message group bits
            { return true; }
            else if (tagName.IndexOf("SC") == 0) //Siemens clock
            { return true; }
            else if (tagName.IndexOf("S") == 0)
            {
                // A bare "S" is read-only. Names starting with ST stay writable, and every other S
                // name is read-only.
                if (tagName.Length == 1)
                {
                    return true;
                }
                else if (tagName[1] == 'T')
                {
                    return false;//ST0.PPMS and ST0.Status
                }
                else
                {
                    return true;
                }
            }
            else return false;
        }

        /// <summary>
        /// gets the index indicatort of an array tag path.
        /// </summary>
        public override char ArrayIndicator
        {
            // Index opener for colon-style addresses, as in N7:0.
            get { return ':'; }
        }

        /// <summary>
        /// true if an array index should have an ending bracket.
        /// </summary>
        public override bool HasEndBracket
        {
            // Colon-style indices have no closing bracket.
            get { return false; }
        }

    }
}
