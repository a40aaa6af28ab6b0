using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Globalization;

using log4net.Core;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Represent an event that occured within the system.
    /// </summary>
    public class EventEntry : IXMLExportable
    {
        /// <summary>
        /// The event id associated with this event
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// The human-readible message associated with this event.
        /// </summary>
        public String Message { get; private set; }

        /// <summary>
        /// The level associated with this infraction.
        /// </summary>
        /// <seealso cref="EventEntry"/>
        public Level Level { get; private set; }

        /// <summary>
        /// Creates an event entry for use when testing.
        /// </summary>
        /// <param name="id">the event ID</param>
        /// <param name="message">the event message</param>
        /// <param name="level">the level for this infraction</param>
        /// <seealso cref="EventEntry"/>
        public EventEntry(int id, String message, Level level)
        {
            Id = id;
            Message = message;
            Level = level;
        }

        /// <summary>
        /// Creates an event entry for use when testing.
        /// </summary>
        /// <param name="id">the event ID</param>
        /// <param name="message">the event message</param>
        /// <param name="level">the level for this infraction</param>
        /// <seealso cref="EventEntry"/>
        public EventEntry(int id, String message, String level)
        {
            Id = id;
            Message = message;
            Level = StringToLevel(level);
        }

        /// <summary>
        /// Constructs an EventEntry instance from an XML element.
        /// </summary> 
        /// <param name="elem">the XML element to parse for the data</param>
        public EventEntry(IXmlElement elem)
        {
            // The id is parsed with invariant culture so it matches the invariant-culture text
            // written by Export.
            Id = int.Parse(elem.GetAttribute("Id"), CultureInfo.InvariantCulture);
            Message = elem.GetAttribute("Message");
            // StringToLevel accepts only the five upper-case names and throws on anything else,
            // including null.
            Level = StringToLevel(elem.GetAttribute("Level"));
        }

        /// <summary>
        /// No event yet available.
        /// </summary>
        public static String NoEntryMessage = "All of the events have been flushed from the queue because of reset. Please examine the system log for event details.";

        /// <summary>
        /// Export the instance to XML.
        /// </summary>
        /// <param name="doc">the root document for the data</param>
        /// <returns>the XML element of the data, which is appened to the doc</returns>
        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("EventEntry");
            elem.SetAttribute("Id", Id.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Message", Message);
            // Level.ToString gives the level name, so an exported entry reads back through
            // StringToLevel only for the five standard levels.
            elem.SetAttribute("Level", Level.ToString());
            return elem;
        }

        private static Level StringToLevel(String s)
        {
            switch (s)
            {
                case "DEBUG":
                    return Level.Debug;
                case "INFO":
                    return Level.Info;
                case "WARN":
                    return Level.Warn;
                case "ERROR":
                    return Level.Error;
                case "FATAL":
                    return Level.Fatal;
            }
            throw new Exception("Unknown log level: " + s);
        }
    }

    /// <summary>
    /// A collection of unack'ed events (unack'ed = not cleared)
    /// </summary>
    public class ObsEventCollection : KeyedCollection<int, EventEntry>, INotifyCollectionChanged
    {
        /// <summary>
        /// Collection Changed event triggers in response to a change to the list
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Entries are keyed by Id, so adding a second entry with an Id already present throws.
        /// </summary>
        protected override int GetKeyForItem(EventEntry attnEvent)
        {
            return attnEvent.Id;
        }

        protected override void InsertItem(int index, EventEntry item)
        {
            base.InsertItem(index, item);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void SetItem(int index, EventEntry item)
        {
            // The old item is read before replacing it so the Replace notification can carry both
            // items.
            EventEntry old = this[index];
            base.SetItem(index, item);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void RemoveItem(int index)
        {
            // The item is captured before removal because the event needs it afterward.
            EventEntry item = Items.ElementAt(index);
            base.RemoveItem(index);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Clear raises one Reset with no item list, not one Remove per entry.
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void Notify(NotifyCollectionChangedEventArgs args)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }
    }
}
