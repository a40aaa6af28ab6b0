/*
 * Combines command handling with pane content for an editable object. AcquireLocks returns a List
 * of Lock, ApplyChanges yields an EditCommand, and ApplyChangesComplete and CancelChanges each
 * return a List of Lock. ProjectPermission lists edit, run and open levels.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool
{
    public interface IEditableContent : IConfigToolCommand, IPaneContent
    {
        bool ReadOnly { get; set; }
        List<Lock> AcquireLocks();
        EditCommand ApplyChanges();
        List<Lock> ApplyChangesComplete();
        List<Lock> CancelChanges();
        XmlElement ExportEditableObject(XmlDocument doc);
        void GetObjectFocus();
        int GetContextHelpID();
    }

    public enum ProjectPermission
    {
        EDIT,
        RUN,
        OPEN
    }
}
