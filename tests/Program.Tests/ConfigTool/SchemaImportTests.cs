using System.Linq;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using Xunit;

namespace Program.Tests.ConfigTool
{
    /// <summary>
    /// An XML schema import into the model, by the steps the ConfigTool's ViewManager.CreateXMLSchema
    /// takes once the file and the name are chosen (the dialogs and the busy overlay need a window):
    /// the XSD text becomes a root XML schema of the current project, sent as a CreateUISchemaCommand
    /// through the edit handler (here without an appliance: the edit applies to the model at once).
    /// </summary>
    public class SchemaImportTests
    {
        const string Xsd = @"<?xml version=""1.0""?>
<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""Order"">
    <xs:complexType>
      <xs:sequence>
        <xs:element name=""Id"" type=""xs:int""/>
        <xs:element name=""Item"" type=""xs:string""/>
      </xs:sequence>
    </xs:complexType>
  </xs:element>
</xs:schema>";

        [Fact]
        public void ImportedXsdBecomesASchemaOfTheProject()
        {
            SystemLimits.Instance = new SystemLimits();
            var factory = new UIConfigObjectFactory();
            var config = new UIConfig();
            var project = new Project("Line1");
            config.AddProject(project);
            var appliance = new SELLELIN.valreNo.EditModel.ManagerObjects.Appliance(factory, new CommandFactory(factory));
            var handler = new EditCommandHandler(appliance, config, null, new CommandFactory(factory));

            UIRootXMLSchema rootXMLSchema = new UIRootXMLSchema(project, "Orders");
            rootXMLSchema.LoadFromXSD(rootXMLSchema.Path, Xsd);
            handler.ExecuteCommandImmediate(new CreateUISchemaCommand(config, project.Name, SchemaGroup.Schema, rootXMLSchema));

            UISchema imported = config.Projects["Line1"].UISchemas["Orders"];
            Assert.IsType<UIRootXMLSchema>(imported);
            Assert.Equal(SchemaType.XML, imported.SchemaType);
            Assert.NotNull(imported.FindChild("Order"));
            Assert.Equal(new[] { "Id", "Item" }, imported.FindChild("Order").Children.Select(c => c.Name));
        }
    }
}
