/*
 * Given the mapper and a mouse point, a map item view picks a MouseMapAction and reports whether
 * selection is possible there.
 */
using System.Windows;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    public interface IMapItemView
    {
        MapItemViewModel ItemViewModel { get; }

        MouseMapAction GetAction(View.Mapper mapper, Point mouse);
        bool CanSelect(View.Mapper mapper, Point mouse);
    }
}
