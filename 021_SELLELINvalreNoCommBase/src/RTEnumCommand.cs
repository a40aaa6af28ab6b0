/*
 * Runtime-side enumeration command that adds a way to export a configuration as a signed XML file
 * and reply with that file's details.
 */
using System;
using SELLELIN.Tools;
using System.IO;
using SELLELIN.valreNo.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Subclass of EnumCommand that implements behaviour for an RTClient.
    /// </summary>
    public class RTEnumCommand : EnumCommand
    {
        private const string ENUM_CONFIG_FILE = "EnumConfig.xml";
        /// <summary>
        /// Resolved once per process from the fixed file name, so every write goes to the same
        /// path.
        /// </summary>
        private static readonly string ENUM_CONFIG_PATH = CBUtil.MakePath(ENUM_CONFIG_FILE);

        public RTEnumCommand(EnumCommand.Type type, string path, string xmlRange)
            : base(type, path, xmlRange)
        {
        }

        public RTEnumCommand(IXmlElement elem)
            : base(elem)
        {
        }

        private CommandResponse WriteConfig(ConfigBase cfg)
        {
            try
            {
                IXmlDocument doc = new XmlDocumentImpl();
                IXmlElement configElem = cfg.Export(doc);
                doc.AppendChild(configElem);

                // sign the config
                try
                {
                    // If the key can't be loaded or signing fails, the error is logged and the
                    // file is still written without a signature.
                    System.Security.Cryptography.RSACryptoServiceProvider privKey =
                            CryptoUtility.LoadKey(ConfigBase.CHECKSUM_KEY_PATH);
                    doc.SignXml(privKey);
                }
                catch(Exception e)
                {
                    systemLog.Error("Exception while adding checksum", e);
                }

                XmlUtility.WriteXmlDocumentToFile(ENUM_CONFIG_PATH, doc, false);

                // FileInfo is read after writing so the reply reports the file's actual timestamp
                // and size.
                FileInfo fi = new FileInfo(ENUM_CONFIG_PATH);
                return new FileCreatedResponse(this.CmdId,
                                               new FileDetails(ENUM_CONFIG_FILE,
                                                               fi.LastWriteTime,
                                                               fi.Length));
            }
            catch(Exception e)
            {
                // Any failure outside signing, such as exporting or writing, becomes a Failure
                // response carrying the exception message instead of being thrown.
                systemLog.Error("Exception while writing config to disk", e);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure, e.Message);
            }
        }
    }
}
