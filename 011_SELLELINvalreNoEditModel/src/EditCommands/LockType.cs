namespace SELLELIN.valreNo.EditModel.EditCommands
{
    /// <summary>
    /// The kinds of lockable item; a Lock's string form starts with the member name.
    /// </summary>
    public enum LockType
    {
        Adapter,
        Endpoint,
        Enumeration,
        File,
        FTPProfile,
        Functoid,
        HWObject,
        Map,
        MessagePath,
        Permission,
        Project,
        SMTPProfile,
        Schema,
        StructDef,
        Tag,
        Trigger,
        UISchema
    }
}
