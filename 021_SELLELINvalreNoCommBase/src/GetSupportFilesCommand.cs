/*
 * Requests a device support-data package in two HTTP steps: step 0 asks the device to generate the
 * package and step 1 downloads it. Step 1's result is treated as binary and wrapped in a
 * DownloadFileResponse under this command's id. The Filename travels only through XML export and
 * import, since neither URL uses it. Running the command requires the ADMIN permission.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    public class GetSupportFilesCommand : Command
	{
        public string Filename;
        /// <summary>
        /// A fixed public estimate of 30 seconds for how long the command runs.
        /// </summary>
        public static readonly TimeSpan EstimatedExecutionTime = TimeSpan.FromSeconds(30);

        public override int HTTPMultiCmdNum { get { return 2; } }
        /// <summary>
        /// Step 0 and step 1 use different method codes; any index other than 0 gets the same code
        /// as step 1.
        /// </summary>
        public override int GetHTTPMultiCmdMethod(int index) { return index==0? 1 : 0; }
        public override string GetHTTPMultiCmdURL(int index)
        {
            switch (index)
            {
                case 0: return "/runtime/core/support-data/generate";
                case 1: return "/runtime/core/support-data";
                // Indices beyond the two steps yield an empty URL.
                default: return "";
            }
        }
        // Usually, if HTTPMultiCmd fails, then all the subsequent cmds will be canceled, unless we
        // put 'true' to the index for HTTPMultiCmd. 
        public override bool HTTPMultiCmdRetry(int index) { return index==0? false : true; }

        // Gets the response for the binary data from HTTPMultiCmd. 
        public override CommandResponse ConvertMultiBinaryResponse(int index, byte[] data, CommandFactorySet commandFactories)
        {
            // The whole byte array becomes the file content, with its length taken from the array
            // itself.
            return new DownloadFileResponse(CmdId, data, data.Length);
        }

        // To tell if the data returned by GetHTTPMultiCmdURL will be binary or not.
        public override bool IsHTTPMultiDataBinary(int index)
        {
            return index==1? true : false;
        }

        protected byte[] data;
        public byte[] Data
        {
            get { return data; }
        }

	    public GetSupportFilesCommand(string filename)
	    {
            Filename = filename;
	    }

        public GetSupportFilesCommand(IXmlElement elem) : base( elem )
        {
            Filename = elem.GetAttribute("Filename");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetSupportFilesCommand");
            elem.SetAttribute("Filename", Filename);
            return elem;
        }
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, SELLELIN.valreNo.CommBase.Security.Permission.ADMIN.Name);
        }
    }
}
