/*
 * Describes one MSMQ destination queue of an adapter and moves its settings to and from XML. Queue
 * addresses are built by BuildPath from the adapter host and QName, and MsMqTrigger uses the same
 * helper. ValidateConnection sends a test message to that queue and waits for an acknowledgement
 * on a local administration queue.
 */
using System;
using System.Messaging;
using System.Xml;
using System.IO;
using log4net;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MsMqEndpoint : Endpoint
    {
        /// <summary>
        /// Host and queue name are joined with no separator, so qName must start with its own
        /// backslash. Host "srvA" with qName "\private$\orders" gives
        /// "FormatName:DIRECT=TCP:srvA\private$\orders".
        /// </summary>
        public static string BuildPath(string host, string qName)
        {
            return "FormatName:DIRECT=TCP:"+host+qName;
        }

        public override AdapterType GetAdapterType() {
            return AdapterType.Application;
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
        /// Returns "QPath:NoAdapter" when no adapter is attached. Otherwise the adapter must be an
        /// MsMqAdapter, or the cast throws.
        /// </summary>
        public string MsMqPath
        {
            get
            {
                if (this.Adapter != null)
                {
                    return BuildPath(((MsMqAdapter)Adapter).Host, qName);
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

        private bool isRecoverable;
        public bool IsRecoverable
        {
            get { return isRecoverable; }
            set { isRecoverable = value; }
        }

        /// <summary>
        /// Defaults to true when the endpoint is built without XML.
        /// </summary>
        private bool waitForAck = true;
        public bool WaitForAck
        {
            get { return waitForAck; }
            set { waitForAck = value; }
        }

        private string timeToBeReceived="";
        public string TimeToBeReceived
        {
            get { return timeToBeReceived; }
            set { timeToBeReceived = value; }
        }

        public MsMqEndpoint(Adapter adapter)
            : base(adapter)
        {

        }

        /// <summary>
        /// QName must be non-empty, or ConfigException is thrown. IsRecoverable and WaitForAck use
        /// bool.Parse, so a missing or non-boolean attribute throws FormatException instead of
        /// falling back to a default.
        /// </summary>
        public MsMqEndpoint(Adapter adapter, XmlElement elem)
            : base(adapter, elem)
        {
            this.qName = elem.GetAttribute("QName");
            if (this.qName.Length == 0)
            {
                throw new ConfigException("QName is required");
            }
            this.isRecoverable = bool.Parse(elem.GetAttribute("IsRecoverable"));
            this.waitForAck = bool.Parse(elem.GetAttribute("WaitForAck"));
            this.timeToBeReceived = elem.GetAttribute("TimeToBeReceived");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement e = base.Export(doc);
            e.SetAttribute("Type", "MsMqEndpoint");
            e.SetAttribute("QName", this.qName);
            e.SetAttribute("IsRecoverable", this.isRecoverable.ToString());
            e.SetAttribute("WaitForAck", this.waitForAck.ToString());
            e.SetAttribute("TimeToBeReceived", this.timeToBeReceived);
            return e;
        }

        public override void CopySettings(Endpoint endpoint)
        {
            base.CopySettings(endpoint);
            MsMqEndpoint e = (MsMqEndpoint)endpoint;

            this.qName = e.qName;
            this.isRecoverable = e.isRecoverable;
            this.waitForAck = e.waitForAck;
            this.timeToBeReceived = e.timeToBeReceived;
        }

        /// <summary>
        /// Every exception is turned into a returned message, so this method reports failures as
        /// text and does not throw them.
        /// </summary>
        public override string ValidateConnection(Adapter parent)
        {
            try
            {
                // Create administration queue for ACK feedback.
                string testQueue = ".\\private$\\MSMQValQ";
                // The local private queue is created on first use and reused afterwards as the
                // administration queue for acknowledgements.
                if (!MessageQueue.Exists(testQueue))
                {
                    MessageQueue.Create(testQueue);
                }

                using (MessageQueue adminQ = new MessageQueue(testQueue))
                {
                    using (MessageQueue q = new MessageQueue(BuildPath(parent.Host, qName)))
                    {
                        // With TXTimeout 10, the message has 10 s to reach the queue and 11 s
                        // before it expires unread. Receive then waits 15 s for the
                        // acknowledgement.
                        q.DefaultPropertiesToSend.TimeToReachQueue = TimeSpan.FromSeconds(parent.TXTimeout);
                        q.DefaultPropertiesToSend.TimeToBeReceived = TimeSpan.FromSeconds(parent.TXTimeout + 1);
                        q.DefaultPropertiesToSend.AcknowledgeType = AcknowledgeTypes.FullReachQueue;
                        q.DefaultPropertiesToSend.AdministrationQueue = adminQ;

                        q.Send("Test message");

                        // If no acknowledgement arrives in time, Receive throws
                        // MessageQueueException, and the catch block reports it.
                        Message message = adminQ.Receive(TimeSpan.FromSeconds(parent.TXTimeout + 5));
                        if (message.Acknowledgment == Acknowledgment.ReachQueue)
                        {
                            return "Connection valid";
                        }
                        // Negative acknowledgements, such as a timeout reaching the queue, are
                        // returned by their enum name.
                        return "Error sending test message: " + message.Acknowledgment.ToString();
                    }
                }
            } catch (Exception ex)
            {
                return "Exception sending test message: "+ex.Message;
            }
        }
    }
}
