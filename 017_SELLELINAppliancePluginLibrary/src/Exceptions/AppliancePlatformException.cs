/*
 * Base exception for appliance platform errors, derived from ApplicationException, with the usual
 * three constructors.
 */
using System;

namespace SELLELIN.AppliancePluginLibrary.Exceptions
{
    public class AppliancePlatformException : ApplicationException
    {
        public AppliancePlatformException() { }
        public AppliancePlatformException(string msg) : base(msg) { }
        public AppliancePlatformException(string msg, Exception inner) : base(msg, inner) { }
    }
}
