/*
 * Extends INotifyPropertyChanged with a notification on/off switch, raising by property name and a
 * refresh.
 */
using System;
using System.ComponentModel;

namespace SELLELIN.Tools
{
		public interface IExpandedPropertyNotification : INotifyPropertyChanged
	{
		Boolean IsNotifying { get; set; }

		void RaisePropertyChanged(String propertyName);

		void Refresh(Boolean refreshAllProperties = false);
	}
}
