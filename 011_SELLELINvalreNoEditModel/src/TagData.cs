/*
 * Carries one snapshot of tag data (fixed, variable and reference byte arrays) with the path of
 * the trigger it came from, and converts it to and from log text. CreateLogMessage first lists
 * each schema member's value when a trigger with a schema is attached. It then appends Variable:,
 * Reference: and Tag Data: sections built by Util.BytesToLogString. FromString finds those same
 * labels and turns each section back into bytes with Util.LogStringToBytes. It leaves Trigger
 * null, so a parsed instance keeps only TriggerPath.
 */
using System;
using System.Text;

namespace SELLELIN.valreNo.EditModel
{
    [Serializable]
    public class TagData
	{
        public byte[] Data;
        public byte[] VarData;
        public byte[] RefData;
        public string TriggerPath;

        /// <summary>
        /// Not serialized, so after deserialization Trigger is null and only TriggerPath identifies
        /// the source.
        /// </summary>
        [NonSerialized] public Trigger Trigger;

        public TagData(byte[] data, byte[] varData, byte[] refData, string triggerPath, Trigger Trigger)
		{
            this.Data = data;
            this.VarData = varData;
            this.RefData = refData;
            this.TriggerPath = triggerPath;
            this.Trigger = Trigger;
        }

        public string CreateLogMessage(int maxLen)
        {
            StringBuilder sb = new StringBuilder();

            if (Trigger != null && Trigger.Schema != null)
            {
                // The cast assumes the trigger's schema is a TagGroup; any other schema type
                // throws InvalidCastException.
                TagGroup rootGroup = (TagGroup)Trigger.Schema;
                foreach (MbrTag mbr in rootGroup.Entries)
                {
                    TagInst inst = mbr.TagInst;
                    if (inst != null)
                    {
                        object val = mbr.GetData(Data);
                        sb.Append(inst.ShortPath).Append('=').Append(Util.ConvertToString(val)).Append(' ');
                        // The check runs after appending, so the builder may pass maxLen; the
                        // final ToString trims the excess.
                        if (sb.Length >= maxLen)
                            break;
                    }
                }
            }

            if (VarData != null && VarData.Length > 0)
                sb.Append("Variable: " + Util.BytesToLogString(VarData, maxLen) + " ");
            if (RefData != null && RefData.Length > 0)
                sb.Append("Reference: " + Util.BytesToLogString(RefData, maxLen) + " ");
            if (Data != null && Data.Length > 0)
                sb.Append("Tag Data: " + Util.BytesToLogString(Data, maxLen) + " ");

            return sb.ToString(0, Math.Min(maxLen, sb.Length));
        }

        public static TagData FromString(string dataStr, string trigPath)
        {
            byte[] varData;
            // Each section is found by its label and cut at any later label, which relies on the
            // order CreateLogMessage writes them. Text before Variable:, such as member values, is
            // ignored, and a missing section becomes an empty array.
            int idx = dataStr.IndexOf("Variable: ");
            if (idx > -1)
            {
                string varDataStr = dataStr.Substring(idx + "Variable: ".Length);
                idx = varDataStr.IndexOf("Reference:");
                if (idx > -1)
                    varDataStr = varDataStr.Substring(0, idx);
                idx = varDataStr.IndexOf("Tag Data:");
                if (idx > -1)
                    varDataStr = varDataStr.Substring(0, idx);
                varData = Util.LogStringToBytes(varDataStr);
            }
            else
                varData = new byte[0];

            byte[] refData;
            idx = dataStr.IndexOf("Reference: ");
            if (idx > -1)
            {
                string refDataStr = dataStr.Substring(idx + "Reference: ".Length);
                idx = refDataStr.IndexOf("Tag Data:");
                if (idx > -1)
                    refDataStr = refDataStr.Substring(0, idx);
                refData = Util.LogStringToBytes(refDataStr);
            }
            else
                refData = new byte[0];

            byte[] tagData;
            idx = dataStr.IndexOf("Tag Data: ");
            // Tag Data is the last section, so the rest of the string is taken.
            if (idx > -1)
                tagData = Util.LogStringToBytes(dataStr.Substring(idx + "Tag Data: ".Length));
            else
                tagData = new byte[0];

            return new TagData(tagData, varData, refData, trigPath, null);
        }
	}
}
