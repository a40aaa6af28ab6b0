/*
 * A WPF control that shows the schema attached to one map column. Setting Schema switches between
 * the details panel and a placeholder, and makes the schema the details panel's binding source.
 * Setting Macros fills a popup macro bar and enables or disables its toggle button. Click handlers
 * open the schema in the editor layout, or clear it from the column by running an action on the
 * MapViewModel found in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using SELLELIN.valreNo.ConfigTool;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Popups;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Mapper
{
    /// <summary>
    /// Interaction logic for SchemaDisplay.xaml
    /// </summary>
    public partial class SchemaDisplay : UserControl
    {
        /// <summary>
        /// Changing Macros calls OnMacrosChanged. If Macros is never set, the default null raises
        /// no callback, so the macros button keeps the state given in the markup.
        /// </summary>
        public static readonly DependencyProperty MacrosProperty =
            DependencyProperty.Register("Macros", typeof(ObsConfigObjCollection<MacroEntry>), typeof(SchemaDisplay),
                new FrameworkPropertyMetadata(null, OnMacrosChanged));

        private MacroBar m_macroBar;

        public ObsConfigObjCollection<MacroEntry> Macros
        {
            get => (ObsConfigObjCollection<MacroEntry>)GetValue( MacrosProperty );
            set => SetValue( MacrosProperty, value );
        }

        /// <summary>
        /// m_macroBar is created in the constructor, which always runs before this callback can
        /// fire on the instance.
        /// </summary>
        private static void OnMacrosChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            var display = obj as SchemaDisplay;
            // A null collection and an empty one are handled the same way: both disable the
            // button.
            if ( args.NewValue is ObsConfigObjCollection<MacroEntry> macroCollection && macroCollection.Count > 0 )
            {
                display.m_macroBar.LoadSchemaMacros( macroCollection );
                display.MacrosButton.IsEnabled = true;
                display.MacrosButton.ToolTip = null;
            }
            else
            {
                display.MacrosButton.IsEnabled = false;
                // This tooltip shows even though the button is disabled, because the constructor
                // calls ToolTipService.SetShowOnDisabled.
                display.MacrosButton.ToolTip = "No macros are available for this schema.";
            }
        }



        public static readonly DependencyProperty IsPrototypeProperty =
            DependencyProperty.Register( "IsPrototype", typeof(bool), typeof(SchemaDisplay),
                new FrameworkPropertyMetadata( false ) );

        public bool IsPrototype
        {
            get => (bool)GetValue( IsPrototypeProperty );
            set => SetValue( IsPrototypeProperty, value );
        }

        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register( "HeaderText", typeof(string), typeof(SchemaDisplay),
                new FrameworkPropertyMetadata( "", OnHeaderTextChanged ) );
        public string HeaderText
        {
            get => GetValue( HeaderTextProperty ) as string;
            set => SetValue( HeaderTextProperty, value );
        }

        private static void OnHeaderTextChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            SchemaDisplay display = obj as SchemaDisplay;
            // The header text lives only in the button's Content. Nothing reads it back from the
            // button.
            display.HeaderButton.Content = args.NewValue as string;           
        }

        public static readonly DependencyProperty SchemaProperty =
            DependencyProperty.Register( "Schema", typeof( UISchema ), typeof( SchemaDisplay ),
                new FrameworkPropertyMetadata( null, OnSchemaChanged ) );
        public UISchema Schema
        {
            get => (UISchema)GetValue( SchemaProperty );
            set => SetValue( SchemaProperty, value );
        }

        private static void OnSchemaChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            SchemaDisplay display = obj as SchemaDisplay;
            UISchema schema = args.NewValue as UISchema;
            // A null schema hides the details and shows the NoSchema element. Any non-null schema
            // does the reverse.
            if (schema != null)
            {
                display.SchemaDetails.Visibility = Visibility.Visible;
                display.NoSchema.Visibility = Visibility.Collapsed;
            }
            else
            {
                display.SchemaDetails.Visibility = Visibility.Collapsed;
                display.NoSchema.Visibility = Visibility.Visible;
            }
            // Bindings inside SchemaDetails resolve against the schema. When the schema is null,
            // the DataContext becomes null too.
            display.SchemaDetails.DataContext = schema;
        }


        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(MapColumn), typeof(SchemaDisplay), new UIPropertyMetadata(null));

        public MapColumn Column
        {
            get => (MapColumn)GetValue(ColumnProperty);
            set => SetValue(ColumnProperty, value);
        }


        public SchemaDisplay()
        {
            InitializeComponent();

            // The popup is placed above MacrosButton and fades in. Because StaysOpen is false, a
            // click outside the popup closes it.
            m_macroBar = new MacroBar();
            m_macroBar.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade;
            m_macroBar.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            m_macroBar.StaysOpen = false;
            m_macroBar.AllowsTransparency = true;
            m_macroBar.PlacementTarget = MacrosButton;
            // The two-way binding ties the toggle's IsChecked to the popup's IsOpen. Checking the
            // button opens the bar, and when the popup closes itself the button unchecks.
            var binding = new Binding( "IsOpen" );
            binding.Source = m_macroBar;
            binding.Mode = BindingMode.TwoWay;
            MacrosButton.SetBinding( System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding );
            ToolTipService.SetShowOnDisabled( MacrosButton, true );

            Unloaded += SchemaDisplay_Unloaded;
        }

        /// <summary>
        /// When the control is unloaded, the popup is closed first and then Unload is called on the
        /// bar.
        /// </summary>
        private void SchemaDisplay_Unloaded( object sender, RoutedEventArgs e )
        {
            m_macroBar.IsOpen = false;
            m_macroBar.Unload();
        }

        /// <summary>
        /// Returns null when DataContext is not a MapViewModel.
        /// </summary>
        public MapViewModel Map => DataContext as MapViewModel;

        /// <summary>
        /// Opens the schema in this view model in a new tab in the schema editor.
        /// </summary>
        private void SchemaButton_Click( object sender, RoutedEventArgs e )
        {
            Button button = sender as Button;
            // With no schema assigned, the IsPrototype flag decides which layout call is made, and
            // only the button is passed. With a schema, it is opened by its Path and SchemaType.
            if (Schema == null)
            {
                if(IsPrototype)
                    AppContainer.layout.OpenPrototypePane( button );
                else 
                    AppContainer.layout.OpenSchema( button );
            }
            else
                AppContainer.layout.OpenSchema( Schema.Path, Schema.SchemaType, button );           
        }

        private void Remove_Click( object sender, RoutedEventArgs e )
        {
            // The clear runs only when the user answers Yes. MessageBoxResult.Yes is passed as the
            // box's default result.
            if(AppContainer.ShowMessageBox( "Are you sure you want to remove the schema associated with this column? All items " +
                "in this column that are related to this schema will be removed and disconnected.", "Confirm Clear Schema",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes ) == MessageBoxResult.Yes )
            {
                // The clear is built as a ClearSchemaAction over Map and Column and run through
                // Map.Execute, rather than by changing the column directly.
                MapActions.ClearSchemaAction action = new MapActions.ClearSchemaAction( Map, Column );
                Map.Execute( action );
            }
        }
    }
}
