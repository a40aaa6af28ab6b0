/*
 * Names the eight editor commands, matching IConfigToolCommand's eight Perform methods.
 */
namespace SELLELIN.valreNo.ConfigTool
{
    public enum ConfigToolCommand
    {
        NEW,
        DELETE, 
        EDIT, 
        APPLY, 
        COPY,
        PASTE, 
        CUT, 

        CLOSE
    }
}
