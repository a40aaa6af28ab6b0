/*
 * Turns a command XML element into the UI subclass of that command, chosen by the element's "Type"
 * attribute, so the config tool runs the base command logic plus its UI follow-up. Matching is by
 * exact string. Any type not listed falls back to the base CommandFactory. Most create and edit
 * commands, and DeleteUISchemaCommand, are built with a new UIConfigObjectFactory on each call. A
 * composite gets a new UICommandFactory, so the commands nested inside it are also created through
 * this switch.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UICommandFactory : CommandFactory
    {
        public UICommandFactory(IConfigObjectFactory configObjectFactory) : base(configObjectFactory) { }

        public override Command CreateCommand(XmlElement elem)
        {
            // XmlElement.GetAttribute returns an empty string when the attribute is absent, and
            // that matches no case below. The switch compares strings ordinally and is
            // case-sensitive. For example, "clearEventCommand" does not match "ClearEventCommand"
            // and goes to the default branch.
            String cmdType = elem.GetAttribute("Type");
            switch (cmdType)
            {
                // Appliance events, and commands that only name or toggle existing objects, are
                // built from the element alone.
                case "BFLicenseExpiredEvent":
                    return new UIBFLicenseExpiredEvent(elem);

                case "BFNeedsAttentionEvent":
                    return new UIBFNeedsAttentionEvent(elem);

                case "ClearEventCommand":
                    return new UIClearEventCommand(elem);

                // Each create or edit here gets a fresh UIConfigObjectFactory, not the factory
                // passed to this class's constructor. The object factory these commands receive
                // therefore does not depend on how this UICommandFactory was built.
                case "CreateAdapterCommand":
                    return new UICreateAdapterCommand(new UIConfigObjectFactory(), elem);

                case "CreateDevInstCommand":
                    return new UICreateDevInstCommand(new UIConfigObjectFactory(), elem);

                case "CreateEndpointCommand":
                    return new UICreateEndpointCommand(new UIConfigObjectFactory(), elem);

                case "CreateStructDefCommand":
                    return new UICreateStructDefCommand(new UIConfigObjectFactory(), elem);

                case "CreateTagInstCommand":
                    return new UICreateTagInstCommand(new UIConfigObjectFactory(), elem);

                case "DeleteDevInstCommand":
                    return new UIDeleteDevInstCommand(elem);

                case "DeleteStructDefCommand":
                    return new UIDeleteStructDefCommand(elem);

                case "DeleteTagInstCommand":
                    return new UIDeleteTagInstCommand(elem);

                case "EditAdapterCommand":
                    return new UIEditAdapterCommand(new UIConfigObjectFactory(), elem);

                case "EditControlStatusCommand":
                    return new UIEditControlStatusCommand(elem);

                case "EditDevInstCommand":
                    return new UIEditDevInstCommand(new UIConfigObjectFactory(), elem);

                case "EditEndpointCommand":
                    return new UIEditEndpointCommand(new UIConfigObjectFactory(), elem);

                case "EditStructDefCommand":
                    return new UIEditStructDefCommand(new UIConfigObjectFactory(), elem);

                case "EditTagInstCommand":
                    return new UIEditTagInstCommand(new UIConfigObjectFactory(), elem);

                case "EditTriggerCommand":
                    return new UIEditTriggerCommand(new UIConfigObjectFactory(), elem);

                case "DeleteUserCommand":
                    return new UIDeleteUserCommand(elem);

                case "DeleteAdapterCommand":
                    return new UIDeleteAdapterCommand(elem);


                case "DeleteMapCommand":
                    return new UIDeleteMapCommand(elem);

                case "CreateMessagePathCommand":
                    return new UICreateMessagePathCommand(new UIConfigObjectFactory(), elem);

                case "DeleteMessagePathCommand":
                    return new UIDeleteMessagePathCommand(elem);

                case "EditMessagePathCommand":
                    return new UIEditMessagePathCommand(new UIConfigObjectFactory(), elem);

                case "DeleteProjectCommand":
                    return new UIDeleteProjectCommand(elem);

                // DeleteUISchemaCommand is the only delete in this switch that also receives a
                // UIConfigObjectFactory.
                case "DeleteUISchemaCommand":
                    return new UIDeleteUISchemaCommand(new UIConfigObjectFactory(), elem);

                case "CreateTriggerCommand":
                    return new UICreateTriggerCommand(new UIConfigObjectFactory(), elem);

                case "DeleteTriggerCommand":
                    return new UIDeleteTriggerCommand(elem);

                case "DeleteEndpointCommand":
                    return new UIDeleteEndpointCommand(elem);

                case "EditProjectCommand":
                    return new UIEditProjectCommand(new UIConfigObjectFactory(), elem);

                case "EditMapCommand":
                    return new UIEditMapCommand(new UIConfigObjectFactory(), elem);

                case "InstallLicenseCommand":
                    return new UIInstallLicenseCommand(elem);

                case "ReconfigureCommand":
                    return new UIReconfigureCommand(elem);

                case "SetModeCommand":
                    return new UISetModeCommand(elem);

                case "SetProjectModeCommand":
                    return new UISetProjectModeCommand(elem);

                case "SetTriggerModeCommand":
                    return new UISetTriggerModeCommand(elem);

                case "StartEndpointCommand":
                    return new UIStartEndpointCommand(elem);

                case "StopEndpointCommand":
                    return new UIStopEndpointCommand(elem);

                // The nested factory is itself a UICommandFactory. Commands inside the composite's
                // XML, including further composites, are therefore resolved by this same switch at
                // any depth.
                case "CompositeEditCommand":
                    return new UICompositeEditCommand(new UICommandFactory(new UIConfigObjectFactory()), elem);

                case "BFEndpointStatusEvent":
                    return new UIBFEndpointStatusEvent(elem);

                case "YFTriggerErrorCommand":
                    return new UIYFTriggerErrorCommand(elem);

                // The class chosen here has an Execute that only returns success without changing
                // anything.
                case "ClearSFQCommand":
                    return new UIClearSFQCommand(elem);

                case "DebugMapResultsEvent":
                    return new UIDebugMapResultsEvent(elem);

                case "EditUserFunctoidCommand":
                    return new UIEditUserFunctoidCommand(new UIConfigObjectFactory(), elem);

                case "DeleteUserFunctoidCommand":
                    return new UIDeleteUserFunctoidCommand(elem);

                case "CreateUISchemaCommand":
                    return new UICreateUISchemaCommand(new UIConfigObjectFactory(), elem);

                case "EditUISchemaCommand":
                    return new UIEditUISchemaCommand(new UIConfigObjectFactory(), elem);

                case "CreateCertCommand":
                    return new UICreateCertCommand(elem);

                case "DeleteCertCommand":
                    return new UIDeleteCertCommand(elem);

                // Unlisted types go to the base factory, including elements with no Type
                // attribute. What it returns for them is decided there.
                default:
                    return base.CreateCommand(elem);
            }
        }
    }
}
