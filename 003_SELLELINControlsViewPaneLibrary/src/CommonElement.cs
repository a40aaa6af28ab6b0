using System;
using System.Windows;

namespace SELLELIN.Controls
{
    /// <summary>
    /// Treats a FrameworkElement and a FrameworkContentElement alike: both have a Loaded event and
    /// an IsLoaded state, which a plain DependencyObject lacks.
    /// </summary>
    public class CommonElement
    {
        private readonly FrameworkElement m_fe;
        private readonly FrameworkContentElement m_fce;

        public CommonElement( DependencyObject depObj )
        {
            m_fe = depObj as FrameworkElement;
            m_fce = depObj as FrameworkContentElement;
        }

        public bool IsValid
        {
            get { return m_fe != null || m_fce != null; }
        }

        public DependencyObject Element
        {
            get { return (DependencyObject)m_fe ?? m_fce; }
        }

        public bool IsLoaded
        {
            get { return m_fe != null ? m_fe.IsLoaded : m_fce.IsLoaded; }
        }

        /// <summary>
        /// Runs the action now if the element is loaded, otherwise once when it loads.
        /// </summary>
        public void WhenLoaded( Action action )
        {
            if( IsLoaded )
            {
                action();
                return;
            }

            RoutedEventHandler handler = null;
            handler = delegate
            {
                if( m_fe != null )
                    m_fe.Loaded -= handler;
                else
                    m_fce.Loaded -= handler;
                action();
            };

            if( m_fe != null )
                m_fe.Loaded += handler;
            else
                m_fce.Loaded += handler;
        }
    }
}
