using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.ConfigTool.SearchReplace;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using Xunit;

namespace Program.Tests.ConfigTool
{
    /// <summary>
    /// The ConfigTool's search and replace over a project, as its pane joins it: the reference
    /// builder loads the uses of every map, each reference takes the search and replace text as the
    /// map mode hands them on, the command builder makes the edit from the matching references, and
    /// the edit handler applies it to the model (no appliance). The mode view model itself needs
    /// WPF's command manager (PresentationCore, absent under Mono).
    /// </summary>
    public class SearchReplaceTests
    {
        static UIConfig BuildConfig()
        {
            var config = new UIConfig();
            var project = new Project("Line1");
            config.AddProject(project);
            var adapter = new TCPAdapter(project, "Tcp1", "127.0.0.1", 5000);
            project.AddAdapter(adapter);
            var endpoint = new TCPEndpoint(adapter) { Name = "Out1" };
            adapter.AddEndpoint(endpoint);
            foreach (string name in new[] { "Map1", "Map2", "Map10" })
            {
                project.AddMap(new Map(project, name) { SrcSchemaPath = @"\Line1\In", DestSchemaPath = @"\Line1\Out" });
            }
            foreach (string name in new[] { "1", "10" })
            {
                // as loaded from the appliance: the path holds its map's path and the resolved map
                project.AddMessagePath(new MessagePath(project, "Path" + name, @"\Line1\Map" + name, endpoint.Path, new Operation("Send", "Send"))
                    { Map = project.Maps["Map" + name] });
            }
            return config;
        }

        [Fact]
        public void ReplacingAMapRepointsOnlyTheMessagePathsThatUseIt()
        {
            // the limits the appliance reports on connect (names are checked against them)
            SystemLimits.Instance = new SystemLimits();
            UIConfig config = BuildConfig();
            var factory = new UIConfigObjectFactory();
            var appliance = new SELLELIN.valreNo.EditModel.ManagerObjects.Appliance(factory, new CommandFactory(factory));
            var handler = new EditCommandHandler(appliance, config, null, new CommandFactory(factory));

            var builder = new ReferenceBuilder(config);
            builder.LoadReferences();
            List<ReferenceViewModel> references = builder.BuildMapReferences().ToList();
            foreach (ReferenceViewModel reference in references)
            {
                reference.SearchString = "Map1";
                reference.ReplaceString = "Map2";
            }
            List<ReferenceViewModel> matching = references.Where(r => r.IsMatch).ToList();
            Assert.Equal(new[] { @"\Line1\Map1", @"\Line1\Map10" }, matching.Select(r => r.OldPath).OrderBy(p => p));
            // Map10 would become "Map20", which does not exist: that reference cannot be replaced
            Assert.True(matching.Single(r => r.OldPath == @"\Line1\Map1").IsLegal);
            Assert.False(matching.Single(r => r.OldPath == @"\Line1\Map10").IsLegal);

            // SearchRepCmdBuilder is internal to the ConfigTool (its pane creates it in PaneManager.PaneCreation.cs)
            var cmdBuilder = (ISearchRepCmdBuilder)System.Activator.CreateInstance(
                typeof(ReferenceBuilder).Assembly.GetType("SELLELIN.valreNo.ConfigTool.SearchReplace.SearchRepCmdBuilder"), config);
            handler.ExecuteCommandImmediate(cmdBuilder.CreateRenameCmd(matching.Where(r => r.IsLegal)));

            Project project = config.Projects["Line1"];
            Assert.Equal(@"\Line1\Map2", project.MessagePaths["Path1"].MapPath);
            Assert.Equal(@"\Line1\Map10", project.MessagePaths["Path10"].MapPath);
        }
    }
}
