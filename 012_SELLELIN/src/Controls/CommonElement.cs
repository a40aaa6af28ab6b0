using System;
using System.Windows;

namespace SELLELIN.Controls
{
	/// <summary>
	/// Treats a FrameworkElement and a FrameworkContentElement alike for the loaded state.
	/// IsValid is false for any other object.
	/// </summary>
	public class CommonElement
	{
		private readonly FrameworkElement m_fe;
		private readonly FrameworkContentElement m_fce;

		public CommonElement(DependencyObject element)
		{
			Element = element;
			m_fe = element as FrameworkElement;
			m_fce = element as FrameworkContentElement;
		}

		public DependencyObject Element { get; private set; }

		public bool IsValid
		{
			get { return m_fe != null || m_fce != null; }
		}

		private bool IsLoaded
		{
			get { return m_fe != null ? m_fe.IsLoaded : m_fce != null && m_fce.IsLoaded; }
		}

		/// <summary>
		/// Runs the action now if the element is loaded, else once when it loads.
		/// </summary>
		public void WhenLoaded(Action action)
		{
			if (IsLoaded)
			{
				action();
				return;
			}

			RoutedEventHandler handler = null;
			handler = delegate
			{
				if (m_fe != null)
					m_fe.Loaded -= handler;
				else
					m_fce.Loaded -= handler;
				action();
			};
			if (m_fe != null)
				m_fe.Loaded += handler;
			else if (m_fce != null)
				m_fce.Loaded += handler;
		}
	}
}
