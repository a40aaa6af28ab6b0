/*
 * Comm services that device objects call: checking tags, enumerating devices, sending commands
 * asynchronously, downloading XML files, reading the config and inserting serial ports.
 */
using System;

namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    public interface IAsyncCommInterfaceInfo
    {
        bool ContainsTag(string tagName);
        void EnumerateDevice(DevInst dev, bool createTagList);
        void SendCommandAsync(Command cmd, CommCallback callback);
        void SendCommandAsync(Command cmd, CommCallback callback, bool useDispatcher);
        bool HasCommClient();
        void DownloadXmlFileAsync(FileDetails fd, Action<SELLELIN.Tools.IXmlDocument, object> callback);
        ConfigBase GetConfig();
        void InsertSerialPort(DevInst port);
    }
}
