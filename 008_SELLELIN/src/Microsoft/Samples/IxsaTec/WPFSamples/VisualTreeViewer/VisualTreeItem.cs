/*
 * Wraps one dependency object as a node for display: Name and Type describe the element, and
 * Children builds one wrapper per visual child the first time it is read, so deeper levels are
 * walked only as they are asked for.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace Microsoft.Samples.IxsaTec.WPFSamples.VisualTreeViewer
{
    public class VisualTreeItem
    {
        DependencyObject _element;
        List<VisualTreeItem> _children;

        public VisualTreeItem(DependencyObject element)
        {
            _element = element;
        }

        public IEnumerable<VisualTreeItem> Children
        {
            get
            {
                // The list is built once and cached, so children added to the element afterwards
                // do not show up here.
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
                FrameworkElement fe = _element as FrameworkElement;
                if (fe != null && !string.IsNullOrEmpty(fe.Name))
                    return Type + ":" + fe.Name;
                return Type;
            }
        }

        public string Type { get { return _element.GetType().Name; } }
    }
}
