/*
 * A runtime-side subclass of GetLicenseInfoCommand that only forwards its constructors.
 */
namespace SELLELIN.valreNo.CommBase.Commands.Licensing
{
    public class RTGetLicenseInfoCommand : GetLicenseInfoCommand
    {
        public RTGetLicenseInfoCommand()
            : base()
        {
        }

        public RTGetLicenseInfoCommand(SELLELIN.Tools.IXmlElement elem) :
            base(elem)
        {
        }
    }
}
