/*
 * Combines several binding values into one boolean using AND, OR, NAND or NOR. A bool value counts
 * as itself, and any other value counts as true when it is non-null. The negating operations
 * compute AND or OR first and invert the result at the end.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MvvmPearls.Utilities.Converters
{
	[ValueConversion(typeof(Boolean), typeof(Boolean))]
    public sealed class BinaryMultiConverter : IMultiValueConverter
    {
        public BinaryOperation Operation { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                // The seed is the identity of the operation: true for AND and NAND, false for OR
                // and NOR. With an empty array, AND gives true, NAND false, OR false and NOR true.
                var b = false;
                switch (Operation)
                {
                        case BinaryOperation.AND:
                        case BinaryOperation.NAND:
                            b = true;
                            break;
                        case BinaryOperation.OR:
                        case BinaryOperation.NOR:
                            b = false;
                            break;
                }

                foreach (object value in values)
                {
                    bool x;
                    // For example, the values {true, "x", null} become true, true, false. AND then
                    // gives false and NAND gives true.
                    if (value is bool)
                        x = (bool) value;
                    else
                        x = value != null;
                    switch (Operation)
                    {
                        case BinaryOperation.AND:
                        case BinaryOperation.NAND:
                            b &= x;
                            break;
                        case BinaryOperation.OR:
                        case BinaryOperation.NOR:
                            b |= x;
                            break;
                    }
                }

                if (Operation == BinaryOperation.NAND || Operation == BinaryOperation.NOR)
                    return !b;
                return b;
            }
            // A null values array gives false whatever the operation.
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported; converting back always throws.
            throw new NotSupportedException("Only one way conversion supported");
        }
    }
}
