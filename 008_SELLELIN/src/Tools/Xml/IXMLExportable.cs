namespace SELLELIN.Tools
{
    /// <summary>
    /// An object that writes itself as an element of the given document (IXml* form, used around
    /// CommBase; the System.Xml form is in the XmlExportable assembly).
    /// </summary>
    public interface IXMLExportable
    {
        IXmlElement Export(IXmlDocument doc);
    }

    /// <summary>
    /// An object that is written with Export and read back with Import (IXml* form; 013's
    /// Serializer exports its records through this interface).
    /// </summary>
    public interface IXMLConvertable : IXMLExportable
    {
        void Import(IXmlElement elem);
    }
}
