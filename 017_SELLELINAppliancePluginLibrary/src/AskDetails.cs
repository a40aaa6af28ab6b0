/*
 * Carries the settings for a prompt that asks the user for a text value. It has no behaviour of
 * its own, only properties. The constructor sets the defaults: OK/Cancel buttons with OK as the
 * default result, a label at the top left, single-line input, and no detail text or validation.
 * Caption, Label and DefaultValue start null.
 */
using System;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary
{
    public class AskDetails
    {
        public AskDetails()
        {
            Detail = null;
            Buttons = MessageBoxButton.OKCancel;
            DefaultResult = MessageBoxResult.OK;
            HorizontalLabelAlignment = HorizontalAlignment.Left;
            VerticalLabelAlignment = VerticalAlignment.Top;
            MultilineValue = false;
            Validation = null;
        }

        #region Properties
        public string Caption
        {
            get;
            set;
        }

        public string Detail
        {
            get;
            set;
        }

        public string Label
        {
            get;
            set;
        }

        public string DefaultValue
        {
            get;
            set;
        }

        public MessageBoxButton Buttons
        {
            get;
            set;
        }

        public MessageBoxResult DefaultResult
        {
            get;
            set;
        }

        public HorizontalAlignment HorizontalLabelAlignment
        {
            get;
            set;
        }

        public VerticalAlignment VerticalLabelAlignment
        {
            get;
            set;
        }

        public bool MultilineValue
        {
            get;
            set;
        }

        /// <summary>
        /// Takes the entered value as a string and returns a string; it starts null.
        /// </summary>
        public Func<string, string> Validation
        {
            get;
            set;
        }
        #endregion
    }
}
