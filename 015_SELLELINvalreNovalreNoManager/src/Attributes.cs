using System;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Marks a property for display in a property grid: its category, name, description and
    /// place in the sort order (MgrProject's statistics).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GuiDisplayableAttribute : Attribute
    {
        public string Category { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// Marks a class whose calls are to be traced in the log.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LogTraceAttribute : Attribute
    {
    }
}
