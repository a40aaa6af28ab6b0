/*
 * Builds Command and CommandResponse objects from XML elements, given a CommandFactorySet.
 */
namespace SELLELIN.valreNo.CommBase
{
    public interface ICommandFactory
    {
        Command CreateCommand(SELLELIN.Tools.IXmlElement elem, CommandFactorySet factories);
        CommandResponse CreateCommandResponse(SELLELIN.Tools.IXmlElement elem, CommandFactorySet factories);
    }

}
