/*
 * Describes a password change for one user. The command travels as an XML element and is turned
 * into an HTTP request whose path names the user and whose body holds the new password as JSON.
 * One constructor takes the values directly; the other rebuilds them from the Username and
 * NewPassword attributes that Export writes, so those attribute names must stay in step. Only a
 * caller holding the admin permission may run it.
 */
using System;
using System.Web.Script.Serialization;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class ChangePasswordCommand : Command
    {
        public string Username;
        public string NewPassword;

        public override bool NotifyAllClients
        {
            get { return true; }
        }
        public override string URL
        {
            get { return "/runtime/core/user/" + this.Username + "/password"; }
        }
        public override int HTTPMethod
        {
            get { return 1; }
        }
        public override string HTTPPostData
        {
            // A null password is sent as {"password":""}. The serializer adds the quotes and
            // escapes the value, so a quote inside the password cannot end the string early.
            get { return "{\"password\":" + new JavaScriptSerializer().Serialize(this.NewPassword ?? "") + "}"; }
        }

        public ChangePasswordCommand(string username, string newPassword)
        {
            this.Username = username;
            this.NewPassword = newPassword;
        }

        public ChangePasswordCommand(IXmlElement elem)
            : base(elem)
        {
            this.Username = elem.GetAttribute("Username");
            this.NewPassword = elem.GetAttribute("NewPassword");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ChangePasswordCommand");
            elem.SetAttribute("Username", Username);
            elem.SetAttribute("NewPassword", NewPassword);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
