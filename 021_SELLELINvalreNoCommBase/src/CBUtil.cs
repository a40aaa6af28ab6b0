using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using log4net;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Helpers shared by the configuration classes: where the appliance keeps its files, how
    /// passwords are stored in XML, array dimensions and the restart after a command.
    /// </summary>
    public static class CBUtil
    {
        private static readonly ILog auditLog = LogManager.GetLogger("AuditLog");

        /// <summary>
        /// Path of a file or folder in the appliance's data folder (the program's folder).
        /// </summary>
        public static string MakePath(string relativePath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
        }

        /// <summary>
        /// Passwords are kept in the XML files Base64-encoded (UTF-8), not in clear text.
        /// </summary>
        public static string PasswordToBase64(string password)
        {
            if (string.IsNullOrEmpty(password))
                return "";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
        }

        public static string PasswordFromBase64(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
                return "";
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }

        /// <summary>
        /// Reads the _xDim/_yDim/_zDim attributes that DataType.SetAttributes writes; null when the
        /// type is not an array.
        /// </summary>
        public static int[] GetArrayDims(IXmlElement elem)
        {
            List<int> dims = new List<int>();
            foreach (string attr in new string[] { "_xDim", "_yDim", "_zDim" })
            {
                string value = elem.GetAttribute(attr);
                if (string.IsNullOrEmpty(value))
                    break;
                dims.Add(int.Parse(value, CultureInfo.InvariantCulture));
            }
            return dims.Count == 0 ? null : dims.ToArray();
        }

        /// <summary>
        /// Restarts the appliance's command service after a command that requires it: every client
        /// connection is closed, so the clients reconnect to the restarted service.
        /// </summary>
        public static void RestartAppliance(string username, Command cmd)
        {
            auditLog.Info(username + " restarted the appliance (" + cmd.GetType().Name + ")");
            if (CommandServer.Instance != null)
                CommandServer.Instance.CloseAllConnections();
        }
    }
}
