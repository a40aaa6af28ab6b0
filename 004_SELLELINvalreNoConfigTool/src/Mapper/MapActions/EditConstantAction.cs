/*
 * Edits a constant element's value and type through a ConstantBox popup as an undoable action. Do
 * only opens the box, centred on the element's view, and does nothing for elements that are not
 * constants. The edit is recorded later in OnEditsComplete, and only when the user confirms a
 * value that differs from the current name. Undo swaps the stored and current name and type, so
 * the same swap also serves as redo.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Popups;
using SELLELIN.valreNo.EditModel;
using System.Windows;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public class EditConstantAction : SimpleMapAction
	{
        #region Properties
        public MapElementView View { get; private set; }
        public MapElementViewModel Element { get; private set; }
        public string OldValue { get; private set; }
        public DataType OldType { get; private set; }
        #endregion

        #region Construction
        public EditConstantAction(MapViewModel map, MapElementView view)
            : base(map)
        {
            View = view;
            this.Element = view.ViewModel;
        }
        #endregion

        #region Methods
        public override void Do()
        {
            if (Element.ValueType == ItemValueType.Constant)
            {
                // The box checks input with the map's ValidateConstant.
                var box = new ConstantBox(Map.ValidateConstant);
                box.EditsComplete += OnEditsComplete;
                box.Element = Element;
                box.Open(View, new Point(View.ActualWidth / 2, View.ActualHeight / 2));
            }
        }

        private void OnEditsComplete(object sender, RoutedEventArgs e)
        {
            var box = sender as ConstantBox;
            // A cancelled box or an unchanged value records nothing and leaves Complete unset.
            if (box.Result == true && Element.Name != box.Value)
            {
                OldValue = Element.Name;
                Element.Name = box.Value;

                // The previous type is kept so undo can swap it back.
                OldType = Element.Type;
                Element.Type = box.Type;
                // Attach runs only after both the new name and the new type are in place.
                Element.Attach();

                Complete = true;
            }
        }

        protected override void OnUndo()
        {
            var oldValue = Element.Name;
            Element.Name = OldValue;
            // After the swap OldValue holds the edited value. For example, an edit from "5" to "7"
            // undoes to Name "5" with OldValue "7", and a second swap restores "7".
            OldValue = oldValue;

            var type = Element.Type;
            Element.Type = OldType;
            Element.Attach();
            OldType = type;
        }

        protected override void OnRedo()
        {
            // Redo is the same name and type swap as undo.
            Undo();
        }
        #endregion
    }
}
