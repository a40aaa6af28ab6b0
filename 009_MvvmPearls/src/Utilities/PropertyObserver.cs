using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MvvmPearls.Utilities
{
    /// <summary>
    /// Calls a handler when a given property of the source changes; a change of every property
    /// (empty name) calls every handler. The source holds this observer only weakly, so the owner
    /// keeps the observer for as long as it wants the calls; once the observer is collected, the
    /// source's next change takes the forwarding handler off the source.
    /// </summary>
    public class PropertyObserver<TPropertySource>
        where TPropertySource : INotifyPropertyChanged
    {
        readonly Dictionary<string, Action<TPropertySource>> m_propertyNameToHandlerMap = new Dictionary<string, Action<TPropertySource>>();
        readonly WeakReference m_propertySourceRef;
        PropertyChangedEventHandler m_forwarder;

        public PropertyObserver(TPropertySource propertySource)
        {
            m_propertySourceRef = new WeakReference(propertySource);
        }

        public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            return RegisterHandler(ReflectOn<TPropertySource>.GetProperty(expression).Name, handler);
        }

        public PropertyObserver<TPropertySource> RegisterHandler(string propertyName, Action<TPropertySource> handler)
        {
            TPropertySource propertySource = GetPropertySource();
            if (propertySource != null)
            {
                m_propertyNameToHandlerMap[propertyName] = handler;
                if (m_forwarder == null)
                {
                    m_forwarder = CreateForwarder(new WeakReference(this));
                    propertySource.PropertyChanged += m_forwarder;
                }
            }

            return this;
        }

        public PropertyObserver<TPropertySource> UnregisterHandler(Expression<Func<TPropertySource, object>> expression)
        {
            return UnregisterHandler(ReflectOn<TPropertySource>.GetProperty(expression).Name);
        }

        public PropertyObserver<TPropertySource> UnregisterHandler(string propertyName)
        {
            TPropertySource propertySource = GetPropertySource();
            if (propertySource != null && m_propertyNameToHandlerMap.Remove(propertyName) && m_propertyNameToHandlerMap.Count == 0)
            {
                propertySource.PropertyChanged -= m_forwarder;
                m_forwarder = null;
            }

            return this;
        }

        TPropertySource GetPropertySource()
        {
            return (TPropertySource)m_propertySourceRef.Target;
        }

        /// <summary>
        /// The handler the source holds: it reaches the observer through a weak reference only.
        /// </summary>
        static PropertyChangedEventHandler CreateForwarder(WeakReference observerRef)
        {
            PropertyChangedEventHandler forwarder = null;
            forwarder = (sender, e) =>
            {
                var observer = (PropertyObserver<TPropertySource>)observerRef.Target;
                if (observer != null)
                    observer.OnPropertyChanged((TPropertySource)sender, e.PropertyName);
                else
                    ((TPropertySource)sender).PropertyChanged -= forwarder;
            };
            return forwarder;
        }

        void OnPropertyChanged(TPropertySource propertySource, string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
            {
                foreach (Action<TPropertySource> handler in new List<Action<TPropertySource>>(m_propertyNameToHandlerMap.Values))
                    handler(propertySource);
            }
            else
            {
                Action<TPropertySource> handler;
                if (m_propertyNameToHandlerMap.TryGetValue(propertyName, out handler))
                    handler(propertySource);
            }
        }
    }
}
