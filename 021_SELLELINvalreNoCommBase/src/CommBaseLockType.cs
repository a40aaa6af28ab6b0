/*
 * Names the kinds of resource a lock can cover as fixed strings: files, users, FTP profiles and
 * SMTP profiles.
 */
namespace SELLELIN.valreNo.CommBase
{
    public static class CommBaseLockType
    {
        public static readonly string FILE = "File";
        public static readonly string USER = "User";
        public static readonly string FTP_PROFILE = "FtpProfile";
        public static readonly string SMTP_PROFILE = "SmtpProfile";
    }
}
