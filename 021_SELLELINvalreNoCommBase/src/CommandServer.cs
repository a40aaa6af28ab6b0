using log4net;
using log4net.Appender;

namespace SELLELIN.valreNo.CommBase {
	/// <summary>
	/// Holds the command server instance being used.
	/// </summary>
	public class CommandServer {

		/// <summary>
		/// Instance for the command server being used
		/// </summary>
		public static ICommandServer Instance = null;

		#region LifeCycle
		/// <summary>
		/// Instances hold no state; the server in use is kept in the static Instance field, which
		/// starts as null.
		/// </summary>
		public CommandServer() {
		}
		#endregion //LifeCycle
	}
}
