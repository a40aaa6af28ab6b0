using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Popups;
using SELLELIN.valreNo.EditModel;
using System.Windows;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	/// <summary>
	/// Mouse-driven base action for a map element view. A double-click on a constant element raises
	/// Started and opens a ConstantBox centred on the view. When the box raises EditsComplete, a
	/// confirmed and changed value stores the old name and type, applies the new ones, and sets
	/// ConstEdited and Complete. Finished is raised either way. Undo swaps the stored and current
	/// values, so redo reuses that swap.
	/// </summary>
	public abstract class ElementAction : MouseMapAction
	{
        #region Properties
        /// <summary>
        /// Becomes true once a constant edit has been applied and is never reset in this class.
        /// </summary>
        public bool ConstEdited { get; private set; }
        public MapElementView View { get; private set; }
        public MapElementViewModel Element { get; private set; }
        #endregion

        #region Fields
        private string oldVal;
        private DataType oldType;
        #endregion

        #region Construction

        public ElementAction(View.Mapper mapper, MapElementView view, MapElementViewModel element) :
            base(mapper)
        {
            View = view;
            Element = element;
        }
        #endregion

        #region Methods
        public override void DoubleClick(Point endPoint)
        {
            if (Element.ValueType == ItemValueType.Constant)
            {
                OnStarted();
                var box = new ConstantBox(Map.ValidateConstant);
                box.EditsComplete += OnEditsComplete;
                box.Element = Element;
                box.Open(View, new Point(View.ActualWidth / 2, View.ActualHeight / 2));
            }
        }

        private void OnEditsComplete(object sender, RoutedEventArgs e)
        {
            var box = sender as ConstantBox;
            if (box.Result == true && Element.Name != box.Value)
            {
                // The previous value and type are kept so undo can swap them back.
                oldVal = Element.Name;
                oldType = Element.Type;
                Element.Name = box.Value;

                // The type is replaced only when the box supplies a non-null type that differs
                // from the current one; otherwise the element keeps its type. EditConstantAction,
                // by contrast, always assigns the box type.
                if (box.Type != null && box.Type != Element.Type)
                {
                    Element.Type = box.Type;
                }

                Element.Attach();
                ConstEdited = true;

                Complete = true;
            }

            // Runs whether or not the edit was accepted, pairing with the OnStarted raised on
            // double-click.
            OnFinished();
        }

        protected override void OnUndo()
        {
            var oldValue = Element.Name;
            Element.Name = oldVal;
            oldVal = oldValue;

            var type = Element.Type;
            Element.Type = oldType;
            Element.Attach();
            // For example, "5" edited to "7" undoes to Name "5" with oldVal "7", so calling the
            // swap again restores "7".
            oldType = type;
        }

        protected override void OnRedo()
        {
            Undo();
        }
        #endregion
    } 
}
