using System;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions {
    /// <summary>
    /// The base class for map actions. Includes implementation of properties, undo, redo, construtors, and exceptions.
    /// </summary>
    public abstract class BaseMapAction : IDisposable {
        /// <summary>
        /// The map to operate on.
        /// </summary>
        public MapViewModel Map { get; private set; }
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="map">The map to operate on.</param>
        public BaseMapAction(MapViewModel map) {
            Map = map;
        }
        /// <summary>
        /// Throws <see cref="InvalidOperationException"/> if this action is already Complete. Use at the beginning of action methods to check validity.
        /// </summary>
        protected void VerifyNotComplete() {
            // Actions are single use; a second Do or move on a completed action throws.
            if (Complete)
                throw new InvalidOperationException("Actions are only single use. This action has already been completed!");
        }
        /// <summary>
        /// Has an action completed?
        /// </summary>
        public virtual Boolean Complete { get; protected set; }
        /// <summary>
        /// Has a completed action been undone? Set by Undo and cleared by Redo.
        /// </summary>
        public Boolean Undone { get; private set; }
        /// <summary>
        /// Can an action be undone in the current state?
        /// </summary>
        public virtual Boolean CanUndo => Complete;
        /// <summary>
        /// Reverses this action.
        /// </summary>
        public void Undo() {
            // Undone is set before the subclass work so Dispose ownership checks see the right
            // state.
            Undone = true;
            OnUndo();
        }
        /// <summary>
        /// Implemented by children to do the work of undoing an action.
        /// </summary>
        protected abstract void OnUndo();
        /// <summary>
        /// Reapplies this action after having executed Undo.
        /// </summary>
        public void Redo() {
            // Neither Undo nor Redo checks CanUndo or the current Undone state; callers must
            // alternate them.
            Undone = false;
            OnRedo();
        }
        /// <summary>
        /// Implemented by children to redo the work of undoing an action.
        /// </summary>
        protected abstract void OnRedo();
        /// <summary>
        /// Releases resources held by this action; does nothing by default.
        /// </summary>
        public virtual void Dispose() {
        }
    }
}
