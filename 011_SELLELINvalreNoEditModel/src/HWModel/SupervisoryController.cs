/*
 * Declares a DrvInst subtype that only passes the fixed string "Supervisory Controller" to its
 * base constructor.
 */
namespace SELLELIN.valreNo.EditModel.HWModel
{
	public class SupervisoryController : DrvInst
	{
		public SupervisoryController()
			: base("Supervisory Controller")
		{

		}
	}

}
