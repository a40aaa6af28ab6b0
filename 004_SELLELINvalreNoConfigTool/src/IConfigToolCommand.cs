/*
 * Entry points for the ConfigToolCommand actions; an implementer handles each command through its
 * own parameterless Perform method.
 */
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool
{
    public interface IConfigToolCommand
    {
        void PerformNewCmd();
        void PerformDeleteCmd(); 
        void PerformEditCmd();
        void PerformApplyCmd();
        void PerformCopyCmd();
        void PerformPasteCmd();
        void PerformCutCmd();
        void PerformCloseCmd();
    }
}
