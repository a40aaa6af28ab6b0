/*
 * Notification carrying a trigger path, its TriggerState and a list of error texts. These are
 * written as Path and State attributes plus one Error child, with a Text attribute, per message.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// YFTriggerErrorCommand is a notification that a YF Trigger has encountered an error
    /// </summary>
    public class YFTriggerErrorCommand : Command
    {
        public string Path;
        public TriggerState State;
        /// <summary>
        /// Starts empty so the XML constructor can append to it; the code constructor replaces it
        /// with the caller's list.
        /// </summary>
        public IList<string> Errors = new List<string>();

        public YFTriggerErrorCommand(string path, TriggerState state, IList<string> errors)
        {
            Path = path;
            State = state;
            Errors = errors;
        }

        public YFTriggerErrorCommand(XmlElement elem) : base(elem)
        {
            Path = elem.GetAttribute("Path");
            // State is written as its enum name and parsed back by name; an unknown or missing
            // value makes Enum.Parse throw.
            State = (TriggerState)Enum.Parse(typeof(TriggerState), elem.GetAttribute("State"));
            foreach (XmlElement errElem in elem.SelectNodes("Error"))
            {
                Errors.Add(errElem.GetAttribute("Text"));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);

            child.SetAttribute("Type", "YFTriggerErrorCommand");
            child.SetAttribute("Path", Path);
            child.SetAttribute("State", State.ToString());

            foreach(string s in Errors)
            {
                XmlElement errElem = doc.CreateElement("Error");
                errElem.SetAttribute("Text", s);
                child.AppendChild(errElem);
            }

            return child;
        }
    }
}
