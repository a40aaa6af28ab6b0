/*
 * Picks a view by returning an Int32 computed from a trigger, a parameter and a culture.
 */
using System;
using System.Windows;
using System.Globalization;

namespace MvvmPearls.Controls
{
    public interface IViewSelector
    {
        Int32 SelectView(object trigger, object param, CultureInfo culture);
    }
}
