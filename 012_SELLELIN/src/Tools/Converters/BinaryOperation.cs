/*
 * Four two-input logical operations as enum values; nothing here evaluates them.
 */
namespace SELLELIN.Tools.Converters
{
    public enum BinaryOperation
    {
        AND,
        OR,
        NOR,
        NAND
    }
}
