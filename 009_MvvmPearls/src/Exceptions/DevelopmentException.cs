using System;

namespace MvvmPearls.Exceptions
{
	/// <summary>
	/// A development exception that should be caught at development, but not be present in the UI.
	/// </summary>
	public class DevelopmentException : PearlException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DevelopmentException" /> class.
		/// </summary>
		public DevelopmentException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DevelopmentException" /> class.
		/// </summary>
		/// <param name="msg">A message.</param>
		public DevelopmentException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DevelopmentException" /> class.
		/// </summary>
		/// <param name="msg">A message.</param>
		/// <param name="innerException">An inner exception.</param>
		public DevelopmentException(string msg, Exception innerException) : base(msg, innerException)
		{
		}
	}
}
