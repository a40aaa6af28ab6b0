/*
 * A wizard page is attached to its TaskWizard and supplies a title.
 */
namespace SELLELIN.valreNo.ConfigTool
{
    public interface IWizardPage 
    {
        void SetWizard(TaskWizard parent);
        string GetTitle();
    }
}
