using System;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// A map item or view model that asks the mapper to redraw itself.
    /// </summary>
    public interface IRequestRefresh
    {
        event Action<object> RequestRefresh;
    }
}
