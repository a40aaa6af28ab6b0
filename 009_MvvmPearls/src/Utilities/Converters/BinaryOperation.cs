/*
 * Names four boolean ways of combining values: AND, OR and their negations.
 */
using System.Windows;

namespace MvvmPearls.Utilities.Converters
{
    public enum BinaryOperation
    {
        AND,
        OR,
        NOR,
        NAND
    }
}
