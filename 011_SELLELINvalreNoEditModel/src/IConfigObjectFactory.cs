/*
 * Declares how config objects are rebuilt from saved XML: each method takes one object's element
 * and returns the object. The adapter, endpoint, trigger, message path and map creators also
 * receive the project or adapter the object belongs to. Loaders of nested objects call back into
 * it, as MacroEntry's XML constructor does with CreateDataType.
 */
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// Builds the config objects from their saved XML elements (ConfigObjectFactory, and
    /// UIConfigObjectFactory for the editor).
    /// </summary>
    public interface IConfigObjectFactory
    {
        DrvInst CreateDrvInst(XmlElement elem);
        DevInst CreateDevInst(XmlElement elem);
        TagInst CreateTagInst(XmlElement elem);
        StructMbr CreateStructMbr(XmlElement elem);
        Adapters.Adapter CreateAdapter(Project project, XmlElement elem);
        Adapters.Endpoint CreateEndpoint(Adapters.Adapter adapter, XmlElement elem);
        Operation CreateOperation(XmlElement elem);
        Schema CreateSchema(XmlElement elem);
        SchemaEntry CreateSchemaEntry(XmlElement elem);
        UISchemas.UISchema CreateUISchema(XmlElement elem);
        Trigger CreateTrigger(Adapters.Adapter adapter, XmlElement elem);
        MessagePath CreateMessagePath(Project project, XmlElement elem);
        Map CreateMap(Project project, XmlElement elem);
        Project CreateProject(XmlElement elem);
        DataType CreateDataType(XmlElement elem);
    }
}
