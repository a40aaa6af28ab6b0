/*
 * Folds a set of bound values into one bool with AND, OR, NAND or NOR, picked by Operation; a bool
 * counts as itself and any other value counts as true when non-null, and NAND and NOR negate the
 * AND and OR fold once at the end.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// One-way bool[] -> bool converter.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public sealed class BinaryMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// The operation this converter will apply to the [] of input bools.
        /// </summary>
        public BinaryOperation Operation
        {
            get;
            set;
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null values array gives false whatever the operation.
            if (null != values)
            {
                bool result = false;
                bool value;
                // Seeds the fold with its identity: true for AND and NAND, false for OR and NOR,
                // so an empty array gives true, false, false and true for AND, OR, NAND and NOR.
                // Any other Operation value leaves result false.
                switch (Operation)
                {
                    case BinaryOperation.AND:
                    case BinaryOperation.NAND:
                        result = true;
                        break;

                    case BinaryOperation.OR:
                    case BinaryOperation.NOR:
                        result = false;
                        break;
                }
                foreach (object v in values)
                {
                    if (v is bool)
                    {
                        value = (bool)v;
                    }
                    else
                    {
                        // value should only be true if it's non-null.
                        value = (v != null);
                    }

                    switch (Operation)
                    {
                        case BinaryOperation.AND:
                        case BinaryOperation.NAND:
                            // Example: values {true, "x", null} under AND give true & true & false
                            // = false, which NAND then turns into true.
                            result &= value;
                            break;

                        case BinaryOperation.OR:
                        case BinaryOperation.NOR:
                            result |= value;
                            break;
                    }
                }
                if (Operation == BinaryOperation.NAND || Operation == BinaryOperation.NOR)
                {
                    result = !result;
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Only one way conversion supported");
        }

        #endregion
    }
}
