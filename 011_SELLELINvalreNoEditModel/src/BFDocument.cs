using System;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// A document as it moves through a map: the data a schema built or read (string, XML/JSON
    /// document, bytes, record set, parameter values), the time it was taken and its sequence
    /// number (-1 when it has none).
    /// </summary>
    public class BFDocument
    {
        public object Data { get; private set; }

        public DateTime Timestamp { get; private set; }

        public int SequenceNumber { get; private set; }

        /// <summary>
        /// The JSONSchema options the document was written with (0 for other documents).
        /// </summary>
        public uint JsonOptions { get; private set; }

        public BFDocument(object data)
            : this(data, DateTime.Now, -1)
        {
        }

        public BFDocument(object data, DateTime timestamp)
            : this(data, timestamp, -1)
        {
        }

        public BFDocument(object data, DateTime timestamp, int sequenceNumber)
            : this(data, timestamp, sequenceNumber, 0)
        {
        }

        public BFDocument(object data, DateTime timestamp, int sequenceNumber, uint jsonOptions)
        {
            Data = data;
            Timestamp = timestamp;
            SequenceNumber = sequenceNumber;
            JsonOptions = jsonOptions;
        }
    }
}
