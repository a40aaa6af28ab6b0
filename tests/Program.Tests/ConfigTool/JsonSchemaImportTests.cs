using System.Linq;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using Xunit;

namespace Program.Tests.ConfigTool
{
    /// <summary>
    /// A JSON schema import into the model, by the steps of the ConfigTool's
    /// ViewManager.CreateJSONSchema (also the end of its database-schema import, which saves the
    /// chosen table's JSON schema and imports that file): the text is read through the
    /// Newtonsoft.Json.Schema stand-in into a root JSON schema of the project and sent as a
    /// CreateUISchemaCommand through the edit handler (no appliance: applied at once).
    /// </summary>
    public class JsonSchemaImportTests
    {
        const string Json = @"{ ""type"": ""object"", ""properties"": {
  ""Orders"": { ""type"": ""object"", ""properties"": {
    ""Id"": { ""type"": ""integer"" },
    ""Lines"": { ""type"": ""array"", ""maxItems"": 10, ""items"": { ""type"": ""string"" } } } } } }";

        [Fact]
        public void ImportedJsonSchemaBecomesASchemaOfTheProject()
        {
            SystemLimits.Instance = new SystemLimits();
            var factory = new UIConfigObjectFactory();
            var config = new UIConfig();
            var project = new Project("Line1");
            config.AddProject(project);
            var appliance = new SELLELIN.valreNo.EditModel.ManagerObjects.Appliance(factory, new CommandFactory(factory));
            var handler = new EditCommandHandler(appliance, config, null, new CommandFactory(factory));

            UIRootJSONSchema rootJSONSchema = new UIRootJSONSchema(project, "Orders");
            rootJSONSchema.LoadFromJSON(rootJSONSchema.Path, Json);
            handler.ExecuteCommandImmediate(new CreateUISchemaCommand(config, project.Name, SchemaGroup.Schema, rootJSONSchema));

            UISchema imported = config.Projects["Line1"].UISchemas["Orders"];
            Assert.IsType<UIRootJSONSchema>(imported);
            Assert.Equal(SchemaType.JSON, imported.SchemaType);
            // one top-level property: no base object is added above it
            UISchema orders = imported.FindChild("Orders");
            Assert.Equal(new[] { "Id", "Lines" }, orders.Children.Select(c => c.Name));
            Assert.Equal(10, ((JSONSchemaEntry)orders.FindChild("Lines").Data).MaxOccurs);
        }
    }
}
