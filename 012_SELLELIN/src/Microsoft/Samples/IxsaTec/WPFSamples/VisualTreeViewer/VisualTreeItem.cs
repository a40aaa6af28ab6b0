/*
 * Wraps a DependencyObject as a node of a browsable visual tree. Children creates one wrapper per
 * visual child on first access and caches the list. Name gives the element's type name, with its
 * Name appended after a colon when it is a FrameworkElement with a non-empty Name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Samples.IxsaTec.WPFSamples.VisualTreeViewer
{
	public class VisualTreeItem
	{
		public VisualTreeItem(DependencyObject element)
		{
			_element = element;
		}

		public IEnumerable<VisualTreeItem> Children
		{
			get
			{
				if (_children == null)
				{
					_children = new List<VisualTreeItem>(VisualTreeHelper.GetChildrenCount(_element));
					for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_element); i++)
					{
						_children.Add(new VisualTreeItem(VisualTreeHelper.GetChild(_element, i)));
					}
				}

				return _children;
			}
		}

		public string Name
		{
			get
			{
				if (_element is FrameworkElement fElement && !String.IsNullOrEmpty(fElement.Name))
					return Type + ":" + fElement.Name;
				return Type;
			}
		}

		public string Type
		{
			get { return _element.GetType().Name; }
		}

		private DependencyObject _element;
		private List<VisualTreeItem> _children;
	}
}
