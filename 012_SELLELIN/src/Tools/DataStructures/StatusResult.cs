/*
 * Represents the outcome of an operation as a Type value plus a Detail text, and DataResult adds
 * an optional payload of a generic type. Several enum names share one value, so the Successful,
 * Cancelled and Error checks treat aliases and canonical names the same. DataResult can be built
 * from an existing StatusResult, copying its type and detail.
 */
using System;

namespace SELLELIN.Tools.DataStructures
{
    /// <summary>
    /// Status result object.  Holds a type and description of the result.
    /// </summary>
    public class StatusResult
    {
        // The callers name the same outcome several ways; the other names are aliases.
        public enum Type
        {
            Successful,
            Cancelled,
            Error,
            Warning,
            Info,
            /// <summary>
            /// Each alias has the same numeric value as its canonical member, so Type.OK ==
            /// Type.Successful is true. Enum.ToString on such a value may return any of the names
            /// that share it.
            /// </summary>
            Success = Successful,
            SUCCESSFUL = Successful,
            SUCCESS = Successful,
            OK = Successful,
            Normal = Successful,
            CANCELLED = Cancelled,
            Canceled = Cancelled,
            FAILED = Error,
            Failure = Error,
            FAILURE = Error,
            ERROR = Error,
            Information = Info
        }

        /// <summary>
        /// These are shared instances. Detail has a public setter, so assigning it on one of them
        /// changes it for every holder.
        /// </summary>
        public static readonly StatusResult Success = new StatusResult(Type.Successful, "Successful");
        public static readonly StatusResult CancelledResult = new StatusResult(Type.Cancelled, "Cancelled");

        public Type Result { get; private set; }
        /// <summary>
        /// Warning and Info are neither Successful nor Error; each of these checks matches exactly
        /// one canonical value.
        /// </summary>
        public bool Successful { get { return this.Result == Type.Successful; } }
        public bool Cancelled { get { return this.Result == Type.Cancelled; } }
        public bool Error { get { return this.Result == Type.Error; } }
        public string Detail { get; set; }

        public StatusResult(Type type, string message)
        {
            this.Result = type;
            this.Detail = message;
        }

        /// <summary>
        /// Returns Detail only for Error results; a Warning with a message still returns null.
        /// </summary>
        public string GetError()
        {
            if (this.Error)
            {
                return this.Detail;
            }
            return null;
        }

    }

    /// <summary>
    /// Data result.  Holds a type description and generic argument with that is returned in the Data property.
    /// </summary>
    public class DataResult<DataType> : StatusResult
    {
        public DataType Data { get; private set; }
        public DataResult(Type type, string message)
            : base(type, message)
        {
            Data = default(DataType);
        }

        public DataResult(Type type, string message, DataType data)
            : base(type, message)
        {
            Data = data;
        }

        /// <summary>
        /// Copies Result and Detail from the given result; Data is left as default, which is null
        /// for reference types and 0 for numbers.
        /// </summary>
        public DataResult(StatusResult result)
            : base(result.Result, result.Detail)
        {
            this.Data = default(DataType);
        }

        public DataResult(StatusResult result, DataType data)
            : base(result.Result, result.Detail)
        {
            this.Data = data;
        }
    }
}
