using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Rebuilds commands and their responses from XML by their Type attribute.
    /// </summary>
    public interface ICommandFactory
    {
        Command CreateCommand(XmlElement elem);
        CommandResponse CreateCommandResponse(XmlElement elem);
    }
}
