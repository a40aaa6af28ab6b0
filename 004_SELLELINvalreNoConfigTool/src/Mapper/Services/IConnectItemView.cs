/*
 * Exposes a view's connect item and its input and output anchor points.
 */
using System.Windows;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    public interface IConnectItemView
    {
        IConnectItem ConnectItem { get; }
        Point GetInPoint();
        Point GetOutPoint();
    }
}
