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

        public BFDocument(object data)
            : this(data, DateTime.Now, -1)
        {
        }

        public BFDocument(object data, DateTime timestamp)
            : this(data, timestamp, -1)
        {
        }

        public BFDocument(object data, DateTime timestamp, int sequenceNumber)
        {
            Data = data;
            Timestamp = timestamp;
            SequenceNumber = sequenceNumber;
        }

        /// <summary>
        /// A JSON document; the schema's JSON options only shaped how it was written.
        /// </summary>
        public BFDocument(object data, DateTime timestamp, int sequenceNumber, uint jsonOptions)
            : this(data, timestamp, sequenceNumber)
        {
        }
    }
}
