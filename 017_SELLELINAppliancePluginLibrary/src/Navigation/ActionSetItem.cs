using System.Collections.Generic;
using System.Windows.Input;

namespace SELLELIN.AppliancePluginLibrary.Navigation {
    /// <summary>
    /// Everything needed to implement IActionSetItem
    /// </summary>
    public class ActionSetItem : IActionSetItem {
        /// <summary>
        /// The unique name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A description of what this item does
        /// </summary>
        public string Description { get; set; }

        #region Icon
        /// <summary>
        /// True when either icon size is set.
        /// </summary>
        public bool HasIcon {
            get { return HasLargeIcon || HasSmallIcon; }
        }

        public bool HasSmallIcon {
            get { return SmallIcon != null; }
        }

        /// <summary>
        /// Typed as object so that any icon content the view can render may be used.
        /// </summary>
        public object SmallIcon { get; set; }

        public bool HasLargeIcon {
            get { return LargeIcon != null; }
        }

        public object LargeIcon { get; set; }
        #endregion

        /// <summary>
        /// The command associated with this item
        /// </summary>
        public ICommand Command { get; set; }

        /// <summary>
        /// The children. If this is not null then this item is a UI element.
        /// </summary>
        public IEnumerable<IEnumerable<IActionSetItem>> ChildItems { get; set; }
    }
}
