using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace MvvmPearls.Utilities
{
    /// <summary>
    /// Calls a handler when a given property of the source changes. The source holds this observer
    /// only weakly (PropertyChangedEventManager), so the owner keeps the observer for as long as it
    /// wants the calls; a change of every property (empty name) calls every handler.
    /// </summary>
    public class PropertyObserver<TPropertySource> : IWeakEventListener
        where TPropertySource : INotifyPropertyChanged
    {
        readonly Dictionary<string, Action<TPropertySource>> m_propertyNameToHandlerMap = new Dictionary<string, Action<TPropertySource>>();
        readonly WeakReference m_propertySourceRef;

        public PropertyObserver(TPropertySource propertySource)
        {
            if (propertySource == null)
                throw new ArgumentNullException("propertySource");

            m_propertySourceRef = new WeakReference(propertySource);
        }

        public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            return RegisterHandler(ReflectOn<TPropertySource>.GetProperty(expression).Name, handler);
        }

        public PropertyObserver<TPropertySource> RegisterHandler(string propertyName, Action<TPropertySource> handler)
        {
            if (String.IsNullOrEmpty(propertyName))
                throw new ArgumentException("'propertyName' cannot be null or empty.");
            if (handler == null)
                throw new ArgumentNullException("handler");

            TPropertySource propertySource = GetPropertySource();
            if (propertySource != null)
            {
                m_propertyNameToHandlerMap[propertyName] = handler;
                PropertyChangedEventManager.AddListener(propertySource, this, propertyName);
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
            if (propertySource != null && m_propertyNameToHandlerMap.Remove(propertyName))
            {
                PropertyChangedEventManager.RemoveListener(propertySource, this, propertyName);
            }

            return this;
        }

        TPropertySource GetPropertySource()
        {
            return (TPropertySource)m_propertySourceRef.Target;
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof(PropertyChangedEventManager))
                return false;

            string propertyName = ((PropertyChangedEventArgs)e).PropertyName;
            TPropertySource propertySource = (TPropertySource)sender;

            if (String.IsNullOrEmpty(propertyName))
            {
                // Every property changed: each handler is called once.
                foreach (Action<TPropertySource> handler in new List<Action<TPropertySource>>(m_propertyNameToHandlerMap.Values))
                    handler(propertySource);
            }
            else
            {
                Action<TPropertySource> handler;
                if (m_propertyNameToHandlerMap.TryGetValue(propertyName, out handler))
                    handler(propertySource);
            }

            return true;
        }
    }
}
