/*
 * Keeps a certificate's settings as XML. It can also look up the matching certificate in the
 * current user's personal store by its thumbprint. Optional fields are exported only when set:
 * Password when it is non-null, strings when they are non-empty, and dates when they differ from
 * default(DateTime). The loader gives back empty strings or default dates for anything absent.
 * Dates are written in the invariant sortable "s" format and read with TryParse, so an unreadable
 * date leaves its property at the default instead of throwing.
 */
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// A certificate held by the appliance: a user certificate (used by adapters) or one of the
    /// appliance's store certificates, with the details the appliance read from it.
    /// </summary>
    public class Cert : ConfigObject
    {
        public enum CertType
        {
            User,
            Store
        }

        public CertType Type { get; set; }

        /// <summary>
        /// Password of the uploaded .pfx file; sent with the create command only.
        /// </summary>
        public string Password { get; set; }

        public string Subject { get; set; }
        public string Issuer { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidUntil { get; set; }
        public string SerialNumber { get; set; }
        public string Thumbprint { get; set; }

        public Cert(CertType type, string name, string password)
            : base(name)
        {
            Type = type;
            Password = password;
        }

        public Cert(XmlElement elem)
            : base(elem)
        {
            // Enum.Parse throws when Type is missing or is not User or Store.
            Type = (CertType)Enum.Parse(typeof(CertType), elem.GetAttribute("Type"));
            // HasAttribute keeps an absent password as null, distinct from an empty one, matching
            // Export, which writes the attribute only when it is non-null.
            Password = elem.HasAttribute("Password") ? elem.GetAttribute("Password") : null;
            Subject = elem.GetAttribute("Subject");
            Issuer = elem.GetAttribute("Issuer");
            SerialNumber = elem.GetAttribute("SerialNumber");
            Thumbprint = elem.GetAttribute("Thumbprint");
            DateTime date;
            if (DateTime.TryParse(elem.GetAttribute("ValidFrom"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                ValidFrom = date;
            if (DateTime.TryParse(elem.GetAttribute("ValidUntil"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                ValidUntil = date;
        }

        public override XmlElement Export(XmlDocument doc)
        {
            // Every certificate is written as an element named Cert.
            XmlElement elem = base.Export("Cert", doc);
            elem.SetAttribute("Type", Type.ToString());
            if (Password != null)
                elem.SetAttribute("Password", Password);
            if (!string.IsNullOrEmpty(Subject))
                elem.SetAttribute("Subject", Subject);
            if (!string.IsNullOrEmpty(Issuer))
                elem.SetAttribute("Issuer", Issuer);
            if (ValidFrom != default(DateTime))
                elem.SetAttribute("ValidFrom", ValidFrom.ToString("s", CultureInfo.InvariantCulture));
            if (ValidUntil != default(DateTime))
                elem.SetAttribute("ValidUntil", ValidUntil.ToString("s", CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(SerialNumber))
                elem.SetAttribute("SerialNumber", SerialNumber);
            if (!string.IsNullOrEmpty(Thumbprint))
                elem.SetAttribute("Thumbprint", Thumbprint);
            return elem;
        }

        /// <summary>
        /// Finds this certificate, by its thumbprint, in the current user's personal store; errmsg
        /// says why when none is found.
        /// </summary>
        public X509Certificate2 GetX509Cert(out string errmsg)
        {
            errmsg = null;
            if (string.IsNullOrEmpty(Thumbprint))
            {
                errmsg = "X509 Certificate " + Name + " has no thumbprint";
                return null;
            }

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                // The store is opened read-only; nothing is added to it or removed from it here.
                store.Open(OpenFlags.ReadOnly);
                // With validOnly false, expired or untrusted certificates still match; only the
                // thumbprint decides.
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, Thumbprint, false);
                if (found.Count == 0)
                {
                    errmsg = "X509 Certificate not found";
                    return null;
                }
                // If several certificates share the thumbprint, the first one found is returned.
                return found[0];
            }
            catch (Exception e)
            {
                // Any failure in opening or searching the store becomes errmsg with a null result
                // rather than an exception to the caller.
                errmsg = e.Message;
                return null;
            }
            finally
            {
                // This runs on every path, including the not-found return, so the store is closed
                // each time.
                store.Close();
            }
        }
    }
}
