using System.Collections.Generic;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// An adapter that reads UI schemas (tables, views, stored procedures) from its data source.
    /// </summary>
    public interface ISchemaProvider
    {
        string Path { get; }

        IList<UISchema> GetUISchemas(params object[] parameters);
    }
}
