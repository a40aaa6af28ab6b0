using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions {
    /// <summary>
    /// An action made up of multiple other actions, that are undone and remade together.
    /// </summary>
    public class CompositeAction : BaseMapAction {
        /// <summary>
        /// The list of actions that make up this action.
        /// </summary>
        public IList<BaseMapAction> Actions { get; private set; }
        /// <summary>
        /// Default constructor initializes as empty action group.
        /// </summary>
        /// <param name="map">The map to operate on.</param>
        public CompositeAction(MapViewModel map) : base(map) {
            Actions = new List<BaseMapAction>();
        }
        /// <summary>
        /// Creates an action group from a list of actions.
        /// </summary>
        /// <param name="map">The map to operate on.</param>
        /// <param name="actions">The actions to apply as a group.</param>
        public CompositeAction(MapViewModel map, IEnumerable<BaseMapAction> actions) : base(map) {
            // Copies the sequence so later changes to the caller's collection do not alter the
            // group.
            Actions = new List<BaseMapAction>(actions);
        }
        /// <summary>
        /// Can this action group be undone? True if any action is undoable.
        /// </summary>
        public override bool CanUndo => Actions.Any(action => action.CanUndo);

        /// <summary>
        /// Undoes each undoable action in the action group.
        /// </summary>
        protected override void OnUndo() {
            // Children that cannot undo are skipped; redo still calls Redo on every child.
            foreach (BaseMapAction action in Actions) {
                if (action.CanUndo)
                    action.Undo();
            }
        }
        /// <summary>
        /// Redoes each action in the action group.
        /// </summary>
        protected override void OnRedo() {
            Actions.ForEach(action => { action.Redo(); });
        }
        /// <summary>
        /// Disposes of all child actions after each action has been called to dispose.
        /// </summary>
        public override void Dispose() {
            // Each child decides from its own Undone state what it owns and disposes.
            Actions.ForEach(action => { action.Dispose(); });
            base.Dispose();
        }
    }
}
