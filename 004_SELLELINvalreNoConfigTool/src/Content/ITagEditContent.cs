/*
 * Pane content for a DevInst's tags, initialized with the device and a Lock.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public interface ITagEditContent : IPaneContent
    {
        void Initialize(DevInst dev, Lock Lock);
    }
}
