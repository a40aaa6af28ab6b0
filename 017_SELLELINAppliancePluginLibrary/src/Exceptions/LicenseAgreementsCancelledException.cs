/*
 * Defines an exception derived from AppliancePlatformException whose three constructors pass their
 * arguments unchanged to the base; it adds no state or behaviour.
 */
using System;

namespace SELLELIN.AppliancePluginLibrary.Exceptions
{
    /// <summary>
    /// Thrown when user cancels a legal acceptance
    /// </summary>
    public class LicenseAgreementsCancelledException : AppliancePlatformException
    {
        public LicenseAgreementsCancelledException()
            : base()
        {
        }

        public LicenseAgreementsCancelledException(string msg) : base(msg)
        {
        }

        public LicenseAgreementsCancelledException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
