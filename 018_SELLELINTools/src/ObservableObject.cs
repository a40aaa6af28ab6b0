using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace SELLELIN.Tools
{
	/// <summary>
	/// Base for bindable objects: raises PropertyChanged with cached event args.
	/// </summary>
	public abstract class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(PropertyChangedEventArgs args)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, args);
		}
	}

	/// <summary>
	/// ObservableObject for objects bound from the UI: PropertyChanged is raised on the dispatcher of
	/// the thread that made the object.
	/// </summary>
	public abstract class ObservableUIObject : INotifyPropertyChanged
	{
		private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(PropertyChangedEventArgs args)
		{
			if (m_dispatcher.CheckAccess())
				OnPropertyChanged(args);
			else
				m_dispatcher.BeginInvoke(new Action<PropertyChangedEventArgs>(OnPropertyChanged), args);
		}

		private void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, args);
		}
	}

	/// <summary>
	/// Turns a property lambda (x => x.Name) into its name or into cached PropertyChangedEventArgs.
	/// </summary>
	public static class ObservableHelper
	{
		public static PropertyChangedEventArgs CreateArgs<T>(Expression<Func<T, object>> property)
		{
			return new PropertyChangedEventArgs(GetPropertyName(property));
		}

		public static string GetPropertyName<T>(Expression<Func<T, object>> property)
		{
			Expression body = property.Body;

			// Value-type properties are boxed to object, which wraps the member access in a Convert.
			var unary = body as UnaryExpression;
			if (unary != null)
				body = unary.Operand;

			return ((MemberExpression)body).Member.Name;
		}
	}
}
