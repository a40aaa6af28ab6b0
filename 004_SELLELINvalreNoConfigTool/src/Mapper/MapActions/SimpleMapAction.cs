using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    /// <summary>
    /// Use this IMapAction when you want the user to be able to Undo/Redo the action
    /// This is for a single discrete actions -- something that can not be continued.
    /// </summary>
    public abstract class SimpleMapAction : BaseMapAction
    {
        /// <summary>
        /// Do the action.
        /// </summary>
        public abstract void Do();
        
        /// <summary>
        /// Use this IMapAction for an undoable action that runs in one call to Do instead of
        /// following a mouse drag.
        /// </summary>
        public SimpleMapAction(MapViewModel map)
            : base(map)
        {
        }
    }
}
