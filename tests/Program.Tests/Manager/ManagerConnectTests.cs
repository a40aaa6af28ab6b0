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
    /// connect, against the appliance stand-in's EditModel generation on 127.0.0.1.
    /// </summary>
    public class ManagerConnectTests : IClassFixture<MainStandIn>
    {
        private readonly MainStandIn standIn;

        public ManagerConnectTests(MainStandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void NewProjectIsCreatedOnTheAppliance()
        {
            EMAppliance appliance = standIn.Connect("admin", "secret");
            try
            {
                Config config = appliance.Config;
                Project project = new Project("Mixer");
                project.Id = config.FindUnusedProjectID();
                CompositeEditCommand composite = new CompositeEditCommand(config.ConfigVersion);
                composite.AddCommand(new CreateProjectCommand(config.ConfigVersion, project));
                AutomationAdapter adapter = new AutomationAdapter(project);
                composite.AddCommand(new CreateAdapterCommand(config.ConfigVersion, project.Name, adapter));
                composite.AddCommand(new CreateEndpointCommand(config.ConfigVersion, adapter.Path, new PLCEndpoint(adapter, "Endpoint")));

                CommandResponse response = standIn.Edit(appliance, composite);

                Assert.Equal(CommandResponse.CommandStatus.Success, response.Status);
                Assert.True(config.Projects.Contains("Mixer"));
                Assert.Single(config.Projects["Mixer"].Adapters);
            }
            finally
            {
                appliance.Disconnect();
            }
        }
    }
}
