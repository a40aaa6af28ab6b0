/*
 * Pane content that edits a StructDef's members, initialized with the parent struct and an
 * AddStructMemberDelegate.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public interface IStructMbrEditContent : IPaneContent
    {
        void Initialize(StructDef parent, AddStructMemberDelegate addMember);
    }

}
