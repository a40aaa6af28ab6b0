/*
 * An AppliancePlatformException subtype for aborted requests; its constructors pass through to the
 * base.
 */
using System;

namespace SELLELIN.AppliancePluginLibrary.Exceptions
{
    public class RequestAbortedException : AppliancePlatformException
    {
        public RequestAbortedException() { }
        public RequestAbortedException(string msg) : base(msg) { }
        public RequestAbortedException(string msg, Exception inner) : base(msg, inner) { }
    }
}
