/*
 * Reads an MSMQ source queue for a trigger. The queue is addressed through MsMqEndpoint.BuildPath
 * with the adapter host and QName. Only QName is added to the base trigger XML. ValidateConnection
 * checks reachability with a non-blocking peek.
 */
using System;
using System.Xml;
using System.Messaging;
using log4net;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MsMqTrigger : Trigger
    {
        /// <summary>
        /// Same addressing as MsMqEndpoint.MsMqPath, including the "QPath:NoAdapter" result when no
        /// adapter is attached.
        /// </summary>
        public string MsMqPath
        {
            get
            {
                if (this.Adapter != null)
                {
                    return MsMqEndpoint.BuildPath(((MsMqAdapter)Adapter).Host, qName);
                }
                return "QPath:NoAdapter";
            }
        }

        private string qName;
        public string QName
        {
            get { return qName; }
            set { qName = value; }
        }

        public override AdapterType GetAdapterType()
        {
            return AdapterType.Application;
        }

        public override string GetTriggerType()
        {
            return "MsMqTrigger";
        }

        public MsMqTrigger(Adapter parent)
            : base(parent)
        {

        }

        /// <summary>
        /// A missing or empty QName attribute throws ConfigException while loading.
        /// </summary>
        public MsMqTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory)
            : base(parent, elem, factory)
        {
            this.qName = elem.GetAttribute("QName");
            if (this.qName.Length == 0)
            {
                throw new ConfigException("QName is required");
            }
        }

        public override XmlElement Export(string elemName, XmlDocument doc)
        {
            XmlElement e = base.Export(elemName, doc);
            e.SetAttribute("Type", "MsMqTrigger");
            e.SetAttribute("QName", this.qName);
            return e;
        }

        /// <summary>
        /// The "as" cast yields null for other trigger types, so the qName copy then throws
        /// NullReferenceException.
        /// </summary>
        public override void CopySettings(Trigger t)
        {
            base.CopySettings(t);
            MsMqTrigger e = t as MsMqTrigger;

            this.qName = e.qName;
        }

        public override bool IsSchemaTypeCompatible(SchemaType schemaType)
        {
            switch (schemaType)
            {
                case SchemaType.ASCII:
                case SchemaType.XML:
                case SchemaType.JSON:
                    return true;

                default: return false;
            }
        }

        /// <summary>
        /// A zero-second Peek returns at once when a message is waiting and does not remove it.
        /// Only MessageQueueException is caught, so other exceptions reach the caller.
        /// </summary>
        public override string ValidateConnection(Adapter parent)
        {
            try
            {
                using (MessageQueue q = new MessageQueue(MsMqEndpoint.BuildPath(parent.Host, qName)))
                {
                    q.Peek(TimeSpan.FromSeconds(0));
                    return "Connection valid, queue contains one or more messages";
                }
            } catch (MessageQueueException e)
            {
                // An IOTimeout from the zero-wait peek means the queue was reached but held no
                // message, so it counts as a valid connection.
                if (e.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                {
                    return "Connection valid, queue is empty";
                }
                return "Exception while waiting for message: " + e.Message;
            }
        }
    }
}
