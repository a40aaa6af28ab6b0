using System.Net;
using System.Net.Sockets;
using Program.Tests.EditModelAppliance;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using Xunit;

namespace Program.Tests.ConfigTool
{
    using Appliance = SELLELIN.valreNo.EditModel.ManagerObjects.Appliance;

    /// <summary>
    /// Enumerate Database of the DB2 panel, by the ConfigTool's steps (the panel and the table selector need WPF): the
    /// new adapter is applied as ConnectionAdapterControl makes it (adapter and default endpoint), then DBTableSelector's
    /// first command lists the database's schemas on the appliance, whose DB2 driver (the stand-in) reaches the server
    /// and refuses.
    /// </summary>
    public class Db2EnumerationTests
    {
        [Fact]
        public void EnumeratingANewDb2AdapterReachesTheDriversRefusal()
        {
            TcpListener db2Server = new TcpListener(IPAddress.Loopback, 0);
            db2Server.Start();
            using (StandIn standIn = new StandIn(""))
            {
                Appliance app = standIn.Connect("admin", "secret");
                try
                {
                    Project line1 = app.Config.Projects["Line1"];
                    UIDB2Adapter adapter = new UIDB2Adapter(line1) { Name = "Db2", Host = "127.0.0.1", Port = ((IPEndPoint)db2Server.LocalEndpoint).Port, DBName = "SAMPLE" };
                    CompositeEditCommand create = new CompositeEditCommand(app.Config.ConfigVersion);
                    create.AddCommand(new CreateAdapterCommand(app.Config.ConfigVersion, line1.Name, adapter));
                    Endpoint endpoint = new UIConfigObjectFactory().CreateEndpoint(adapter);
                    endpoint.Name = "Endpoint";
                    create.AddCommand(new CreateEndpointCommand(app.Config.ConfigVersion, adapter.Path, endpoint));
                    Assert.Equal(CommandResponse.CommandStatus.Success, standIn.Edit(app, create).Status);

                    CommandResponse listed = standIn.Execute(app, new ListDBSchemasCommand(adapter.Path, ""));

                    string refusal = Assert.Single(Assert.IsType<StringListResponse>(listed).Strings);
                    Assert.Contains("client is not available in this build (stand-in)", refusal);
                }
                finally
                {
                    app.Disconnect();
                    db2Server.Stop();
                }
            }
        }
    }
}
