using System.Windows;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Provides utility methods for manipulating Size.
    /// </summary>
    public class SizeUtility
    {
    }
}
