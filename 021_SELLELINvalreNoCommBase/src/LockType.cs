/*
 * Fixed string values, one per item kind, such as Adapter, Map or Tag. They are static readonly
 * fields rather than const, so they are read at run time and cannot be used as case labels in a
 * switch statement.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class LockType
    {
        public static readonly string ADAPTER = "Adapter";
        public static readonly string MAP = "Map";
        public static readonly string TAG = "Tag";
        public static readonly string HWOBJECT = "HWObject";
        public static readonly string PROJECT = "Project";
        public static readonly string SCHEMA = "Schema";
        public static readonly string UISCHEMA = "UISchema";
        public static readonly string MESSAGEPATH = "MessagePath";
        public static readonly string TRIGGER = "Trigger";
        public static readonly string STRUCTDEF = "StructDef";
        public static readonly string ENUMERATION = "Enumeration";
        public static readonly string ENDPOINT = "Endpoint";
        public static readonly string PERMISSION = "Permission";
        public static readonly string FILE = "File";
        public static readonly string FTPPROFILE = "FtpProfile";
        public static readonly string SMTPPROFILE = "SmtpProfile";
        public static readonly string FUNCTOID = "Functoid";
    }
}
