/*
 * Names five ways to compare two integers, from less-than to greater-than.
 */
using System.Windows;

namespace MvvmPearls.Utilities.Converters
{
    public enum IntegerComparison
    {
        LessThan,
        LessThanOrEqualTo,
        EqualTo,
        GreaterThanOrEqualTo,
        GreaterThan
    }
}
