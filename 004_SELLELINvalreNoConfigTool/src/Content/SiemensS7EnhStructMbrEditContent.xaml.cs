/*
 * Provides a WPF edit pane for one member of a structure definition on a Siemens S7 enhanced
 * device. It lists the fixed S7 type names plus the device's structure definitions in a sorted
 * type combo box, loads the member into text boxes, validates them, and converts them back into a
 * BinaryDataType with optional array dimensions. Initialize reads the member from DataContext and
 * picks add mode (empty name, edits the object itself) or edit mode (edits a clone). OK and the
 * "apply changes" prompt on host closing both go through DoComplete, which passes the result to
 * the caller's delegate. The m_closing flag stops the closing handler from prompting again when
 * the pane closes itself.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.DeviceClasses;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for SiemensS7EnhStructMbrEditContent.xaml
    /// </summary>
    public partial class SiemensS7EnhStructMbrEditContent : EditContent, IStructMbrEditContent, IPaneContent
    {
        /// <summary>
        /// True in add mode. GetOriginalXML then returns null, and DoComplete keeps the pane open
        /// after each successful add.
        /// </summary>
        private bool m_new = false;
        /// <summary>
        /// Set before the pane closes itself or while applying from the close prompt, so
        /// OnHostClosing skips its prompt; reset whenever applying fails so the pane stays open.
        /// </summary>
        private bool m_closing = false;
        private SiemensS7EnhDevInst m_device = null;
        private StructDef m_structDef = null;
        /// <summary>
        /// The member taken from DataContext. In edit mode it is left untouched and serves as the
        /// comparison baseline; in add mode m_structMbr starts out as this same object.
        /// </summary>
        private SiemensS7EnhStructMbr m_originalStructMbr = null;
        /// <summary>
        /// Working object that GetEditedStructMbr writes the control values into and that is handed
        /// to AddMember.
        /// </summary>
        private SiemensS7EnhStructMbr m_structMbr = null;
        /// <summary>
        /// Caller's delegate that adds or replaces the member; a false return rejects it and
        /// supplies the message shown to the user.
        /// </summary>
        private AddStructMemberDelegate AddMember = null;
        private ViewPane m_host = null;

        public SiemensS7EnhStructMbrEditContent()
        {
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            InitializeComponent();
        }

        /// <summary>
        /// Add mode: fills default control values and edits the DataContext object directly until
        /// the first successful add replaces it with a clone.
        /// </summary>
        public void InitializeNewContent()
        {
            m_new = true;
            this.DataType.Text = "BOOL";
            // 254 is also the upper limit that ValidateControls accepts for a string size.
            this.StringSize.Text = "254";
            this.xDim.Text = "0";
            this.yDim.Text = "0";
            this.zDim.Text = "0";
            m_structMbr = this.m_originalStructMbr;
            this.OkButton.Content = "Add";
            this.CancelButton.Content = "Done";
            this.name.Focus();
        }

        public void InitializeContent()
        {
            m_new = false;
            if (m_originalStructMbr != null)
            {
                // Editing a clone keeps the original unchanged, so DoComplete can compare against
                // it and a cancelled edit leaves it as it was.
                m_structMbr = (this.m_originalStructMbr.Clone() as SiemensS7EnhStructMbr);
                this.name.Text = m_structMbr.Name;
                // Structure members are stored with the type name "STRUCT", so the combo shows the
                // structure's own name instead; GetDataType maps that name back through the
                // device's StructDefs.
                if (m_structMbr.S7EnhDaType == "STRUCT")
                    DataType.Text = ((BinaryDataType)m_structMbr.Type).StructName;
                else
                    DataType.Text = m_structMbr.S7EnhDaType;
                // Reads m_structMbr, so it has to run after the clone above.
                SetArrayDimsControls();
                if (DataType.Text == "STRING")
                {
                    // STRING length is encoded in size -2 for S7
                    int size = m_structMbr.Type.ElementSize - 2;
                    // Example: an ElementSize of 82 shows 80; an ElementSize of 2 or less falls
                    // back to 254.
                    if (size >= 1)
                        StringSize.Text = size.ToString();
                    else
                        StringSize.Text = "254";
                }
                else StringSize.Text = "254";
                this.name.Focus();
            }
        }

        private void FillTypeList()
        {
            // The type list is built once per Initialize call: fifteen fixed S7 names followed by
            // the device's structure names.
            ComboBoxItem item = new ComboBoxItem();
            item = new ComboBoxItem();
            item.Content = "BOOL";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "BYTE";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "CHAR";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "DINT";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "DWORD";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "INT";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "REAL";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "S5TIME";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "S5COUNT";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "WORD"; 
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "DATE";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "DATE_AND_TIME";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "STRING";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "TIME";
            DataType.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "TIME_OF_DAY";
            DataType.Items.Add(item);

            // Skips any structure definition for which IsStructNested returns true for the parent
            // structure's name.
            foreach (StructDef sd in m_device.StructDefs)
            {
                // prevent nested structs
                if (sd.IsStructNested(m_structDef.Name))
                    continue;
                item = new ComboBoxItem();
                item.Content = sd.Name;
                DataType.Items.Add(item);
            }
            // Sorting by Content merges the fixed names and the structure names into one
            // alphabetical list.
            SortDescription sort = new SortDescription("Content", ListSortDirection.Ascending);
            DataType.Items.SortDescriptions.Add(sort);
        }

        /// <summary>
        /// XML for the contained data element.
        /// </summary>
        /// <returns></returns>
        public override XmlElement GetOriginalXML()
        {
            // There is no baseline for a new member, so callers receive null.
            if (m_new == true ||  m_originalStructMbr == null)
                return null;
            XmlDocument xmlDoc = new XmlDocument();
            return m_originalStructMbr.Export(xmlDoc);
        }

        /// <summary>
        /// XML for the edited data element.
        /// </summary>
        /// <returns></returns>
        public override XmlElement GetEditedXML()
        {
            // GetEditedStructMbr also writes the control values into m_structMbr, so this call
            // changes the working object; a validation failure yields null instead of an
            // exception.
            try
            {
                StructMbr member = GetEditedStructMbr();
                XmlDocument xmlDoc = new XmlDocument();
                return member.Export(xmlDoc);
            }
            catch(Exception)
            {
                return null;
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DoComplete();
        }

        /// <summary>
        /// Validates first, and ValidateControls throws ValidationException on the first bad field
        /// before anything is written; afterwards the name, type, S7 type name and array dimensions
        /// are copied from the controls.
        /// </summary>
        private StructMbr GetEditedStructMbr()
        {
            ValidateControls();
            m_structMbr.Name = name.Text;
            m_structMbr.Type = GetDataType();
            // A type built from a structure definition is recorded as "STRUCT"; InitializeContent
            // relies on this to show the structure name.
            if (m_structMbr.Type.BaseType == BaseType.STRUCT)
                m_structMbr.S7EnhDaType = "STRUCT";
            else m_structMbr.S7EnhDaType = DataType.Text;
            // DATE_AND_TIME keeps the { 8 } dimensions GetDataType set; every other type takes its
            // dimensions from the boxes, which gives null when X is 0.
            if (m_structMbr.S7EnhDaType != "DATE_AND_TIME")
                m_structMbr.Type.ArrayDims = GetArrayDims();
            return m_structMbr;
        }

        /// <summary>
        /// Applies the edit. Validation errors are shown and abort, an unchanged edit just closes
        /// the pane, and otherwise the delegate is called. On success, add mode stays open for the
        /// next member and edit mode closes the host.
        /// </summary>
        private void DoComplete()
        {
            StructMbr member = null;
            try
            {
                member = GetEditedStructMbr();
            }
            catch (Exception ex)
            {
                // Clearing m_closing makes the close prompt in OnHostClosing cancel its close, so
                // the user can correct the field.
                m_closing = false;
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                return;
            }

            // Edit mode compares the exported XML of the original and the edited member; if
            // CheckForChanges finds no difference the delegate is not called.
            if (!m_new)
            {
                XmlElement originalElem = GetOriginalXML();
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement editedElem = member.Export(xmlDoc);
                if (!CheckForChanges(originalElem, editedElem))
                {
                    // When called from the close prompt, m_closing is already set and the host is
                    // already closing, so it is not closed a second time.
                    if (!m_closing && this.m_host != null)
                    {
                        m_closing = true;
                        this.m_host.Close();
                    }
                    return;
                }
            }

            if (AddMember != null)
            {
                // add or update the member using the delegate
                string message;
                // In add mode the original and the edited argument are the same object until the
                // first successful add.
                if(AddMember(m_originalStructMbr, m_structMbr, m_new, out message))
                {
                    // The object just handed to the delegate is replaced by a clone with an empty
                    // name, so later edits go into a separate object. The controls keep their
                    // values.
                    m_structMbr = m_structMbr.Clone() as SiemensS7EnhStructMbr;
                    m_structMbr.Name = "";
                }
                else
                {
                    AppContainer.ShowMessageBox(message, "Error");
                    // Keeps the pane open; a close prompt that triggered this apply then cancels
                    // its close.
                    m_closing = false;
                    return;
                }
            }

            if (m_new)
            {
                // ready for the next new member
                m_structMbr = m_structMbr.Clone() as SiemensS7EnhStructMbr;
            }
            else
            {
                // Setting m_closing first makes the resulting Closing event skip the apply prompt.
                if (this.m_host != null)
                {
                    m_closing = true;
                    this.m_host.Close();
                }
            }
        }

        /// <summary>
        /// m_closing stays false here, so OnHostClosing still asks about unapplied changes.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (this.m_host != null)
            {
                this.m_host.Close();
            }
        }

        /// <summary>
        /// Set up the edit content for a new or existing data element.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="addMember"></param>
        public void Initialize(StructDef parent, AddStructMemberDelegate addMember)
        {
            // With a null parent nothing is set up and every field keeps its initial null.
            if (parent != null)
            {
                this.AddMember = addMember;
                // DataContext must already hold the member; anything that is not a
                // SiemensS7EnhStructMbr becomes null and the Name check below throws.
                m_originalStructMbr = this.DataContext as SiemensS7EnhStructMbr;
                m_structDef = parent;
                m_device = m_structDef.Parent as SiemensS7EnhDevInst;
                FillTypeList();
                // A null or empty name selects add mode; any other name selects edit mode.
                if (m_originalStructMbr.Name == null ||
                    String.IsNullOrEmpty(m_originalStructMbr.Name))
                    InitializeNewContent();
                else
                    InitializeContent();
            }
        }

        public ViewPane Host
        {
            get
            {
                return m_host;
            }
            set
            {
                // Subscribing here routes every close of the host, including OK and Cancel,
                // through OnHostClosing.
                m_host = value;
                if (value != null)
                    value.Closing += OnHostClosing;
            }
        }

        private void OnHostClosing(object sender, ClosingEventArgs e)
        {
            // Forced closes and closes started by the pane itself skip the prompt; otherwise the
            // prompt appears only when AnyChangesMade reports edits.
            if (!e.ForceClose && !m_closing)
            {
                if (AnyChangesMade())
                {
                    // Yes is the default button, so accepting the prompt applies the changes.
                    switch (AppContainer.ShowMessageBox("Do you want to apply your changes before closing?", "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes))
                    {
                        case MessageBoxResult.Yes:
                            // try applying the changes
                            m_closing = true;
                            DoComplete();
                            // In add mode a successful apply leaves m_closing set and this close
                            // proceeds; otherwise this close is cancelled and DoComplete closes the
                            // pane itself only when the apply succeeds.
                            if (m_new && m_closing)
                                break;
                            e.Cancel = true;
                            break;

                        case MessageBoxResult.No:
                            // closing without applying changes
                            break;

                        default:
                            // just cancel the close event
                            e.Cancel = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Throws ValidationException naming the first bad field and focuses that control. Each
        /// array dimension may be 0 to 65535, and an empty box counts as 0. A later dimension must
        /// be 0 when the one before it is 0; the check compares text, so only "0" or an empty box
        /// passes. Example: X=5, Y=0, Z=3 fails on Z; X=0, Y=2 fails on Y.
        /// </summary>
        private void ValidateControls()
        {
            // Expects the name box's Text to be bound; the binding's validation rule supplies the
            // error text.
            BindingExpression tboxExpr = name.GetBindingExpression(TextBox.TextProperty);
            if (tboxExpr.HasError)
            {
                name.SelectAll();
                name.Focus();
                throw new ValidationException(tboxExpr.ValidationError.ErrorContent.ToString());
            }
            if (this.DataType.Text == "STRING")
            {
                int ss;
                if (!int.TryParse(StringSize.Text, out ss))
                {
                    StringSize.Focus();
                    throw new ValidationException("String size must be an integer.");
                }
                // 1 to 254 characters; GetDataType later adds the two header bytes.
                if (ss < 1 || ss > 254)
                {
                    StringSize.Focus();
                    throw new ValidationException("String size must be >= 1 and <= 254.");
                }
            }
            int xd, yd;
            if (!int.TryParse(xDim.Text, out xd))
            {
                if (string.IsNullOrEmpty(xDim.Text))
                    xd = 0;
                else
                {
                    xDim.Focus();
                    throw new ValidationException("X Dimension must be an integer.");
                }
            }
            if (xd < 0 || xd > 65535)
            {
                xDim.Focus();
                throw new ValidationException("X Dimension must be >= 0 and <= 65535.");
            }
            // Starts at 0 so that when X is 0 the Z check below treats Y as 0.
            yd = 0;
            if (xd == 0)
            {
                if (yDim.Text != "0" && !string.IsNullOrEmpty(yDim.Text))
                {
                    yDim.Focus();
                    throw new ValidationException("If X Dimension is 0, Y Dimension must also be 0.");
                }
            }
            else
            {
                if (!int.TryParse(yDim.Text, out yd))
                {
                    if (string.IsNullOrEmpty(yDim.Text))
                        yd = 0;
                    else
                    {
                        yDim.Focus();
                        throw new ValidationException("Y Dimension must be an integer.");
                    }
                }
                if (yd < 0 || yd > 65535)
                {
                    yDim.Focus();
                    throw new ValidationException("Y Dimension must be >= 0 and <= 65535.");
                }
            }
            if (yd == 0)
            {
                if (zDim.Text != "0" && !string.IsNullOrEmpty(zDim.Text))
                {
                    zDim.Focus();
                    throw new ValidationException("If Y Dimension is 0, Z Dimension must also be 0.");
                }
            }
            else
            {
                int zd;
                if (!int.TryParse(zDim.Text, out zd))
                {
                    if (string.IsNullOrEmpty(zDim.Text))
                        zd = 0;
                    else
                    {
                        zDim.Focus();
                        throw new ValidationException("Z Dimension must be an integer.");
                    }
                }
                if (zd < 0 || zd > 65535)
                {
                    zDim.Focus();
                    throw new ValidationException("Z Dimension must be >= 0 and <= 65535.");
                }
            }
        }

        /// <summary>
        /// Copies up to three stored dimensions into the X, Y and Z boxes and shows 0 for each one
        /// missing; dimensions past the third are not shown. A DATE_AND_TIME member stored with { 8
        /// } shows 8 in X, but GetEditedStructMbr ignores the boxes for that type.
        /// </summary>
        private void SetArrayDimsControls()
        {
            if (m_structMbr.Type.ArrayDims == null || m_structMbr.Type.ArrayDims.Length == 0)
            {
                xDim.Text = "0";
                yDim.Text = "0";
                zDim.Text = "0";
                return;
            }
            if (m_structMbr.Type.ArrayDims.Length == 1)
            {
                xDim.Text = m_structMbr.Type.ArrayDims[0].ToString();
                yDim.Text = "0";
                zDim.Text = "0";
                return;
            }
            if (m_structMbr.Type.ArrayDims.Length == 2)
            {
                xDim.Text = m_structMbr.Type.ArrayDims[0].ToString();
                yDim.Text = m_structMbr.Type.ArrayDims[1].ToString();
                zDim.Text = "0";
                return;
            }
            if (m_structMbr.Type.ArrayDims.Length >= 3)
            {
                xDim.Text = m_structMbr.Type.ArrayDims[0].ToString();
                yDim.Text = m_structMbr.Type.ArrayDims[1].ToString();
                zDim.Text = m_structMbr.Type.ArrayDims[2].ToString();
            }
        }

        /// <summary>
        /// Maps the combo text to a BinaryDataType. Fixed types come from a Clone of a shared
        /// BinaryDataType instance before the caller sets ArrayDims on the result.
        /// </summary>
        private BinaryDataType GetDataType()
        {
            BinaryDataType type = null;
            StructDef found = null;
            switch(DataType.Text)
            {
                default:
                    // Any other text is looked up as a structure name and sized by its DataSize;
                    // text matching no structure falls back to BYTE.
                    if (m_device.StructDefs.TryGetValue(DataType.Text, out found))
                        type = new BinaryDataType(BinaryDataType.BinaryBaseType.STRUCT, DataType.Text, found.DataSize);
                    else
                        type = BinaryDataType.BYTE.Clone() as BinaryDataType;
                    break;
                case "BOOL":
                    type = new BinaryDataType(BinaryDataType.BinaryBaseType.BIT, 1);
                    break;
                case "BYTE":
                    type = BinaryDataType.BYTE.Clone() as BinaryDataType;
                    break;
                case "CHAR":
                    type = BinaryDataType.CHAR.Clone() as BinaryDataType;
                    break;
                case "DATE":
                case "WORD": // do not map this to INT16 (signed)
                case "S5TIME":
                case "S5COUNT":
                    type = BinaryDataType.WORD.Clone() as BinaryDataType;
                    break;
                case "DATE_AND_TIME":
                    // Modelled as a DATETIME element with fixed dimensions { 8 }, which
                    // GetEditedStructMbr keeps instead of reading the boxes.
                    type = new BinaryDataType(BinaryDataType.BinaryBaseType.DATETIME, 1);
                    type.ArrayDims = new int[] { 8 };
                    break;
                case "DINT":
                    type = BinaryDataType.INT32.Clone() as BinaryDataType;
                    break;
                case "TIME":
                case "TIME_OF_DAY":
                case "DWORD":
                    type = BinaryDataType.DWORD.Clone() as BinaryDataType;
                    break;
                case "INT":
                    type = BinaryDataType.INT16.Clone() as BinaryDataType;
                    break;
                case "REAL":
                    type = BinaryDataType.FLOAT32.Clone() as BinaryDataType;
                    break;
                case "STRING":
                    // STRING: a PLC STRING structure has two header bytes before the string bytes. So, the size of the type is the length + 2 bytes.
                    int ssize = 254;
                    // Example: a size of 80 gives an ElementSize of 82. A failed parse would set
                    // ssize to 0, not 254, but ValidateControls has already rejected non-integer
                    // text by this point.
                    int.TryParse(StringSize.Text, out ssize);
                    type = new BinaryDataType(BinaryDataType.BinaryBaseType.STRING, ssize + 2);
                    type.BaseType = BaseType.STRING;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Returns only the leading nonzero dimensions, and text that does not parse counts as 0.
        /// Examples: X=4, Y=3, Z=0 gives { 4, 3 }; X=4, Y=0, Z=7 gives { 4 }; X=0 gives null,
        /// meaning no array.
        /// </summary>
        private int[] GetArrayDims()
        {
            int xd = 0;
            int.TryParse(xDim.Text, out xd);
            if (xd > 0)
            {
                int yd = 0;
                int.TryParse(yDim.Text, out yd);
                if (yd > 0)
                {
                    int zd = 0;
                    int.TryParse(zDim.Text, out zd);
                    if (zd > 0)
                        return new int[] { xd, yd, zd };
                    else return new int[] { xd, yd };
                }
                else return new int[] { xd };
            }
            else return null;
        }

        /// <summary>
        /// Shows the string-size box only for STRING and hides all three dimension boxes for
        /// DATE_AND_TIME. Events that only remove a selection leave the visibility as it was.
        /// </summary>
        private void OnDataTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string s = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
                if (s == "STRING")
                    StringSizeSection.Visibility = Visibility.Visible;
                else
                    StringSizeSection.Visibility = Visibility.Collapsed;
                if (s == "DATE_AND_TIME")
                {
                    // can't have an array dimension
                    xDimSection.Visibility = Visibility.Collapsed;
                    yDimSection.Visibility = Visibility.Collapsed;
                    zDimSection.Visibility = Visibility.Collapsed;
                }
                else
                {
                    xDimSection.Visibility = Visibility.Visible;
                    yDimSection.Visibility = Visibility.Visible;
                    zDimSection.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
