using System;
using System.Windows;
using System.Windows.Data;
using MvvmPearls.Testability;

namespace MvvmPearls.Testability
{
	/// <summary>
	/// An error for a binding that is failing for some reason.
	/// </summary>
	public class BindingError : IError
	{
		/// <summary>
		/// The fields are readonly and set only in the constructor, so a reported error cannot
		/// change after it is created.
		/// </summary>
		private readonly IElement _element;
		private readonly BoundType _type;
		private readonly DependencyProperty _property;
		private readonly Binding _binding;
		private readonly string _message;

		/// <summary>
		/// Initializes a new instance of the <see cref="BindingError" /> class.
		/// </summary>
		/// <param name="item">An element containing the failed binding</param>
		/// <param name="type">The type bound to</param>
		/// <param name="property">The dependancy property associated with
		/// the binding</param>
		/// <param name="binding">The binding reported on</param>
		/// <param name="message">An error message about the binding</param>
		public BindingError(
			IElement item,
			BoundType type,
			DependencyProperty property,
			Binding binding,
			string message)
		{
			// Arguments are stored as given with no null checks, so any getter may return null.
			_element = item;
			_type = type;
			_property = property;
			_binding = binding;
			_message = message;
		}

		/// <summary>
		/// Gets the element specifying the failed binding
		/// </summary>
		public IElement Element
		{
			get { return _element; }
		}

		/// <summary>
		/// Gets the type to which the binding is bound.
		/// </summary>
		public BoundType Type
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Gets the dependency property associated with the binding.
		/// </summary>
		public DependencyProperty Property
		{
			get
			{
				return _property;
			}
		}

		/// <summary>
		/// Gets the binding that failed.
		/// </summary>
		public Binding Binding
		{
			get
			{
				return _binding;
			}
		}

		/// <summary>
		/// Gets an error message about the failing binding
		/// </summary>
		public string Message
		{
			get
			{
				return _message;
			}
		}
	}
}
