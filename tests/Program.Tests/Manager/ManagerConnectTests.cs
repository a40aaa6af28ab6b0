/*
 * Runs the Manager's connect, New Project and status polling against the EditModel side of an
 * appliance that the MainStandIn fixture runs on 127.0.0.1. NewProject builds one composite edit
 * holding a project, an automation adapter and a PLC endpoint, and sends it through the fixture's
 * Edit. The tests then find the new objects in the appliance's Config by path, start status
 * updates through the online handler and wait with StandIn.Eventually until the status names the
 * object. Each test connects on its own and disconnects in a finally block.
 */
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using Program.Tests.EditModelAppliance;
using Xunit;
using EMAppliance = SELLELIN.valreNo.EditModel.ManagerObjects.Appliance;

namespace Program.Tests.Manager
{
    /// <summary>
    /// The Manager's New Project (MainWindow.NewProjectNameSelected: project, automation adapter and endpoint in one
    /// CompositeEditCommand on the config version, through EditHandler.ExecuteCommandWithResolveReferences) after its
    /// connect, and the trigger/endpoint status list's poll (TriggersEndpointsStatusContent subscribes each listed
    /// endpoint and trigger through the online handler's StartEndpointUpdate/StartTriggerUpdate and stops it on removal;
    /// a trigger created as 004/015 create one), against the appliance
    /// stand-in's EditModel generation on 127.0.0.1.
    /// </summary>
    public class ManagerConnectTests : IClassFixture<MainStandIn>
    {
        /// <summary>
        /// xUnit shares one MainStandIn across all tests of this class through IClassFixture, and
        /// each test uses a different project name on it.
        /// </summary>
        private readonly MainStandIn standIn;

        public ManagerConnectTests(MainStandIn standIn)
        {
            this.standIn = standIn;
        }

        private CommandResponse NewProject(EMAppliance appliance, string name)
        {
            Config config = appliance.Config;
            Project project = new Project(name);
            // FindUnusedProjectID gives the project an Id that no project in the config has yet.
            project.Id = config.FindUnusedProjectID();
            // All three commands carry the version read before the edit, the same as the
            // composite.
            CompositeEditCommand composite = new CompositeEditCommand(config.ConfigVersion);
            composite.AddCommand(new CreateProjectCommand(config.ConfigVersion, project));
            AutomationAdapter adapter = new AutomationAdapter(project);
            // The endpoint command addresses its adapter by adapter.Path; the tests later find the
            // adapter under the name Automation.
            composite.AddCommand(new CreateAdapterCommand(config.ConfigVersion, project.Name, adapter));
            composite.AddCommand(new CreateEndpointCommand(config.ConfigVersion, adapter.Path, new PLCEndpoint(adapter, "Endpoint")));
            return standIn.Edit(appliance, composite);
        }

        [Fact]
        public void NewProjectIsCreatedOnTheAppliance()
        {
            EMAppliance appliance = standIn.Connect("admin", "secret");
            try
            {
                CommandResponse response = NewProject(appliance, "Mixer");

                Assert.Equal(CommandResponse.CommandStatus.Success, response.Status);
                Assert.True(appliance.Config.Projects.Contains("Mixer"));
                // The new project holds exactly the one adapter from the composite.
                Assert.Single(appliance.Config.Projects["Mixer"].Adapters);
            }
            finally
            {
                appliance.Disconnect();
            }
        }

        [Fact]
        public void AListedEndpointGetsItsStatusFromThePoll()
        {
            EMAppliance appliance = standIn.Connect("admin", "secret");
            try
            {
                Assert.Equal(CommandResponse.CommandStatus.Success, NewProject(appliance, "Press").Status);
                Endpoint endpoint = appliance.Config.ResolveEndpoint("\\Press\\Automation\\Endpoint");
                Assert.NotNull(endpoint);

                // Updates start with a 200 ms TimeSpan and the fixture's Dispatcher.
                appliance.OnlineHandler.StartEndpointUpdate(endpoint, TimeSpan.FromMilliseconds(200), standIn.Dispatcher);

                // Until the first poll answers, ExtendedData holds the empty status the model made with the endpoint.
                Func<EndpointStatus> status = () => ((EndpointSFQStatus)endpoint.ExtendedData).EndpointStatus;
                // Eventually repeats the check until the status carries the endpoint's own path; a
                // new endpoint then reports Stopped.
                Assert.True(StandIn.Eventually(() => status().EndpointPath == endpoint.Path));
                Assert.Equal(EndpointState.Stopped, status().State);
                // The update is stopped before the finally block disconnects.
                appliance.OnlineHandler.StopUpdate(endpoint);
            }
            finally
            {
                appliance.Disconnect();
            }
        }

        [Fact]
        public void ACreatedTriggerGetsItsStatusFromThePoll()
        {
            EMAppliance appliance = standIn.Connect("admin", "secret");
            try
            {
                Assert.Equal(CommandResponse.CommandStatus.Success, NewProject(appliance, "Kiln").Status);
                Adapter adapter = appliance.Config.Projects["Kiln"].Adapters["Automation"];
                // The trigger comes in a second edit, stamped with the config version after New
                // Project rather than the one NewProject used.
                CommandResponse created = standIn.Edit(appliance,
                    new CreateTriggerCommand(appliance.Config.ConfigVersion, adapter.Path, new PLCTrigger(adapter, "Trigger")));
                Assert.Equal(CommandResponse.CommandStatus.Success, created.Status);
                Trigger trigger = appliance.Config.ResolveTrigger("\\Kiln\\Automation\\Trigger");
                Assert.NotNull(trigger);

                appliance.OnlineHandler.StartTriggerUpdate(trigger, TimeSpan.FromMilliseconds(200), standIn.Dispatcher);
                // The trigger's ExtendedData is cast to TriggerStatus, and it counts as polled
                // once its TriggerPath equals the trigger's path.
                Assert.True(StandIn.Eventually(() => ((TriggerStatus)trigger.ExtendedData).TriggerPath == trigger.Path));
                // The update is stopped before the finally block disconnects.
                appliance.OnlineHandler.StopUpdate(trigger);
            }
            finally
            {
                appliance.Disconnect();
            }
        }
    }
}
