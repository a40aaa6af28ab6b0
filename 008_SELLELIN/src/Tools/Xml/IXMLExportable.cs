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
    /// An object that reads itself from an element (IXml* form).
    /// </summary>
    public interface IXMLConvertable
    {
        void Import(IXmlElement elem);
    }
}
