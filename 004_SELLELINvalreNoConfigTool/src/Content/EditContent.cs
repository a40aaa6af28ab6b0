using SELLELIN.valreNo.EditModel.EditCommands;
using System.Text;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content {
    /// <summary>
    /// Base class for a content item that can be opened for editing.
    /// </summary>
    public class EditContent : ConfigToolContent   {
        public EditContent() {
        }
        /// <summary>
        /// Implementations of this class should:
        ///   - Reset to look as though no editing has been done.
        /// </summary>
        public virtual void CancelChanges() {
        }

        /// <summary>
        /// This must be implemented by implementations of <see cref="EditContent"/>.
        /// It should return the original XML element that was opened by the <see cref="EditContent" />, before any changes were made to it.
        /// </summary>
        public virtual XmlElement GetOriginalXML() {
            return null;
        }
        /// <summary>
        /// This must be implemented by implementations of <see cref="EditContent"/>.
        /// It should return the XML element that the <see cref="EditContent" /> has edited (the result of editing the original).
        /// </summary>
        public virtual XmlElement GetEditedXML() {
            return null;
        }
        /// <summary>
        /// Returns true if any changes have been made.
        /// </summary>
        public virtual bool AnyChangesMade() {
            // The base versions of both getters return null, so without overrides this always
            // reports no changes.
            var originalXML = GetOriginalXML();
            var editedXML = GetEditedXML();
            return CheckForChanges(originalXML, editedXML);
        }

        /// <summary>
        /// Compares the changes
        /// </summary>
        public bool CheckForChanges(XmlElement originalXML, XmlElement editedXML) {
            // First, some null-handling.
            if (originalXML == null) {
                // A missing original means there is nothing to compare against, so it is reported
                // as unchanged, even when the edited element is also null.
                return false;
            }
            if (editedXML == null) {
                // An original with no edited result is treated as changed, so callers do not lose
                // track of edits.
                return true;
            }

            StringBuilder stringBuilder = new StringBuilder();
            // Any text DoXMLDiff writes into the builder counts as a change, so an empty builder
            // after the diff means the two elements match.
            EditCommand.DoXMLDiff(stringBuilder, originalXML, editedXML, "");
            return stringBuilder.Length > 0;
        }
    }
}
