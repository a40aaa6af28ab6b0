/*
 * Writes an object's string keys as one Key child element each, reads them back in document order,
 * and compares two key arrays position by position.
 */
using System;
using System.Xml;

namespace SELLELIN.Controls.ViewPaneLibrary
{
    public static class KeyContentUtility
    {
        public const string KEY_XML_NAME = "KeyContent";

        public static XmlElement ExportKeyContent(XmlDocument doc, IKeyContent contentObj)
        {
            var keyContentElem = doc.CreateElement(KEY_XML_NAME);
            var keys = contentObj.GetKeyContent();

            // A null key list yields an empty KeyContent element.
            if (keys != null)
            {
                foreach (var key in keys)
                {
                    var keyElem = doc.CreateElement("Key");
                    keyElem.InnerText = key;
                    keyContentElem.AppendChild(keyElem);
                }
            }

            return keyContentElem;
        }

        public static String[] ImportKeyContent(XmlElement keyContentElem)
        {
            // Every child node, including any text or comment node, becomes one entry; an element
            // with no children gives an empty array.
            var keys = new String[keyContentElem.ChildNodes.Count];
            var keyNode = keyContentElem.FirstChild;
            for (var i = 0; i < keys.Length; i++)
            {
                keys[i] = keyNode.InnerText;
                keyNode = keyNode.NextSibling;
            }

            return keys;
        }

        public static bool CompareKeys(String[] keys1, String[] keys2)
        {
            // Two null arrays compare as unequal; order matters, so {"a","b"} and {"b","a"} differ
            // at index 0.
            if (keys1 == null || keys2 == null || keys1.Length != keys2.Length)
                return false;

            for (var i = 0; i < keys1.Length; i++)
            {
                if (keys1[i] != keys2[i])
                    return false;
            }

            return true;
        }
    }
}
