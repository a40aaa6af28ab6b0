/*
 * Turns a key-content object's string keys into an XML element with one Key child per key, reads
 * such an element back into an ordered string array, and compares two key arrays for exact ordered
 * equality.
 */
namespace SELLELIN.Controls.ViewPaneLibrary
{
    public static class KeyContentUtility
    {
        public const string KEY_XML_NAME = "KeyContent";

        public static Tools.IXmlElement ExportKeyContent(Tools.IXmlDocument doc, IKeyContent contentObj)
        {
            Tools.IXmlElement keyContentElem = doc.CreateElement(KEY_XML_NAME);

            string[] keys = contentObj.GetKeyContent();
            // A null key array yields an empty KeyContent element.
            if (keys != null)
                foreach (string key in keys)
                {
                    Tools.IXmlElement keyElem = doc.CreateElement("Key");
                    keyElem.InnerText = key;
                    keyContentElem.AppendChild(keyElem);
                }
            return keyContentElem;
        }

        public static string[] ImportKeyContent(Tools.IXmlElement keyContentElem)
        {
            // Every child node is counted and read by its inner text in sibling order, whatever
            // its name; an element with no children gives an empty array.
            string[] keys = new string[keyContentElem.ChildNodes.Count];
            Tools.IXmlNode keyNode = keyContentElem.FirstChild;

            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = keyNode.InnerText;
                keyNode = keyNode.NextSibling;
            }

            return keys;
        }

        public static bool CompareKeys(string[] keys1, string[] keys2)
        {
            // Two null arrays also compare unequal.
            if (keys1 == null || keys2 == null || keys1.Length != keys2.Length)
                return false;
            for (int i = 0; i < keys1.Length; i++)
            {
                // Order matters: {"a","b"} against {"b","a"} fails at index 0.
                if (keys1[i] != keys2[i])
                    return false;
            }
            return true;
        }
       
    }
}
