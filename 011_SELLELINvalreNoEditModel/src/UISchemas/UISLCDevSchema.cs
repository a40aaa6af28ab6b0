using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Schema for the SLC device family. Array indexes use ":" at the top level and "," inside an
    /// array, and no closing bracket is used.
    /// </summary>
    public class UISLCDevSchema : UIDevSchema
    {
        #region constructors

        public UISLCDevSchema(DevInst dev)
            : base(dev)
        {
        }

        public UISLCDevSchema(DevInst dev, string name)
            : base(dev, name)
        {
        }

        public UISLCDevSchema(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }
        #endregion

        #region IConfigObject methods
        /// <summary>
        /// Sets the schema type attribute for this UISchema.
        /// </summary>
        /// <param name="elem"> The XML element to mark. </param>
        /// <returns> The XML Element representing this schema entry. </returns>
        public override XmlElement exportSchemaType(XmlElement elem)
        {
            elem.SetAttribute("SchemaType", "UISLCDevSchema");
            return elem;
        }
        #endregion

        #region UIDevSchema methods
        public UISLCDevSchema(string name, Config config, DevInst dev, XmlDocument doc)
            : base(name, config, dev, doc)
        {
        }

        /// <summary>
        /// A close separator is never used. Arrays inside an array take ",", top-level arrays take
        /// ":", structs take ".", and scalars get no separator.
        /// </summary>
        public override void GetSeparators(bool isParentArray, bool isArray, bool isStruct, out string path, out string close)
        {
            // account for arrays in arrays, disregard 'close'
            close = null;
            if (isParentArray)
            {
                if (isArray)
                {
                    path = ",";
                }
                else
                {
                    if (isStruct)
                    {
                        path = ".";
                    }
                    else
                    {
                        path = null;
                    }
                }
            }
            else
            {
                if (isArray)
                {
                    path = ":";
                }
                else
                {
                    if (isStruct)
                    {
                        path = ".";
                    }
                    else
                    {
                        path = null;
                    }
                }
            }
        }

        /// <summary>
        /// For example, "N7" with index 3 gives "N7:3" at the top level and "N7,3" inside a parent
        /// array. The index is written in decimal, to match IndexIsOctal.
        /// </summary>
        public override string GetArrayName(string baseName, bool parentIsArray, int index)
        {
            string arrayName = baseName;
            if (parentIsArray)
            {
                arrayName += ",";
            }
            else
            {
                arrayName += ":";
            }

            arrayName += index.ToString();
            return arrayName;
        }

        /// <summary>
        /// Called by tag parser to determine the registration name of an array entry.
        /// </summary>
        /// <param name="tagInst"> The tag of the schema item. </param>
        /// <param name="parentIsArray"> Whether or not the tag's parent is an array. </param>
        /// <param name="index"> The array index for the entry. </param>
        /// <returns> The adapter registration name for the tag. </returns>
        public override string GetArrayRegName(TagInst tagInst, bool parentIsArray, int index)
        {
            return GetArrayName(tagInst.Name, parentIsArray, index);
        }

        /// <summary>
        /// Helper method for determining if the index for an array is octal.
        /// </summary>
        /// <param name="tagName"> The tag name. </param>
        /// <returns> Whether or not the index is octal. </returns>
        public override bool IndexIsOctal(string tagName)
        {
            return false;
        }
        /// <summary>
        /// Called by the tag parser to let an adapter fix up its registration name for arrays. (e.g. PLC) This action only 
        /// should be performed on arrays.
        /// </summary>
        /// <param name="tagInst"> The tag to fix up. </param>
        public override void ModifyBaseRegName(TagInst tagInst)
        {
            // Only arrays are renamed: their base registration name points at element 0, so "N7"
            // becomes "N7:0".
            if (tagInst.Type.ArrayDims != null && (tagInst.Type.ArrayDims.Length != 0))
            {
                tagInst.RegName = tagInst.Name + ":0";
            }
        }
        public override bool IsReadOnly(string tagName)
        {
            // Names starting with "I" or "O", and "S" entries other than those starting with "ST",
            // are read-only. An empty name throws nothing and is writable.
            if (tagName.IndexOf("I") == 0)
            {
                return true;
            }
            else if (tagName.IndexOf("O") == 0)
            {
                return true;
            }
            else if (tagName.IndexOf("S") == 0)
            {
                if (tagName.Length == 1)
                {
                    return true; // first level system block
                }

                // For "S" names of length 2 or more, only the second character is checked.
                if (tagName[1] == 'T')
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Property returning the schema separator for array indexes.
        /// </summary>
        public override char ArrayIndicator
        {
            get { return ':'; }
        }

        public override bool HasEndBracket
        {
            get { return false; }
        }

        #endregion
    }
}
