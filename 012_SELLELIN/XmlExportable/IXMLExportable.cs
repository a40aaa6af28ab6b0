using System.Xml;

namespace SELLELIN.Tools
{
    /// <summary>
    /// An object that writes itself as an XmlElement of the given document (System.Xml form).
    /// </summary>
    public interface IXMLExportable
    {
        XmlElement Export(XmlDocument doc);
    }

    /// <summary>
    /// An object that is written with Export and read back with Import (System.Xml form).
    /// </summary>
    public interface IXMLConvertable : IXMLExportable
    {
        void Import(XmlElement elem);
    }
}
