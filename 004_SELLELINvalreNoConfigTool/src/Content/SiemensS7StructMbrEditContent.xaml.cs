/*
 * Provides a pane for adding or editing one member of a Siemens S7 struct definition, turning the
 * name, type, string size and up to three array dimensions into a SiemensS7StructMbr. Initialize
 * must run first: it takes the member from DataContext, fills the type list from the device's
 * struct definitions and picks new or edit mode. OK goes through DoComplete, which validates,
 * rebuilds the member and either hands it to the AddMember delegate or closes the host pane. In
 * new mode the pane stays open after each add so further members can be entered. The host's
 * closing event calls OnHostClosing, and the m_closing flag keeps that prompt from appearing again
 * when this content starts the close itself.
 */
namespace SELLELIN.valreNo.ConfigTool.Content
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using static SELLELIN.valreNo.EditModel.Config;
    using SELLELIN.valreNo.EditModel;
    using SELLELIN.valreNo.EditModel.DeviceClasses;
    using SELLELIN.valreNo.InterfaceControls;
    using SELLELIN.Controls.ViewPaneLibrary;

    public partial class SiemensS7StructMbrEditContent : EditContent, IStructMbrEditContent
    {
        public SiemensS7StructMbrEditContent()
        {
            // The pane is offered in both offline and online projects.
            DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;

            InitializeComponent();
        }

        /// <summary>
        /// New mode fills the controls with defaults. m_structMbr is the host's own instance, not a
        /// clone, so edits are written straight into the object passed in.
        /// </summary>
        public void InitializeNewContent()
        {
            m_new = true;

            DataType.Text = "BOOL";
            StringSize.Text = "254";
            xDim.Text = "0";
            yDim.Text = "0";
            zDim.Text = "0";

            m_structMbr = m_originalStructMbr;

            // The buttons are relabelled because in new mode OK adds a member and leaves the pane
            // open, so Cancel only ends the session.
            OkButton.Content = "Add";
            CancelButton.Content = "Done";

            name.Focus();
        }

        /// <summary>
        /// Edit mode works on a clone, so the host's member is unchanged until DoComplete accepts
        /// the edit. GetOriginalXML exports the untouched original for the change comparison.
        /// </summary>
        public void InitializeContent()
        {
            m_new = false;

            if (m_originalStructMbr != null)
            {
                m_structMbr = m_originalStructMbr.Clone() as SiemensS7StructMbr;

                name.Text = m_structMbr.Name;
                // A struct-typed member stores the literal "STRUCT" as its S7 type, so the combo
                // must show the referenced struct's name instead. GetEditedStructMbr writes it
                // back the same way.
                if (m_structMbr.S7DataType == "STRUCT")
                {
                    DataType.Text = m_structMbr.Type.StructName;
                }
                else
                {
                    DataType.Text = m_structMbr.S7DataType;
                }

                SetArrayDimsControls();

                if (DataType.Text == "STRING")
                {
                    // Reverses the +2 that GetDataType adds to string lengths, e.g. an ElementSize
                    // of 12 shows as 10. A result below 1 shows the default 254.
                    int size = m_structMbr.Type.ElementSize - 2;
                    if (size >= 1)
                    {
                        StringSize.Text = size.ToString();
                    }
                    else
                    {
                        StringSize.Text = "254";
                    }
                }
                else
                {
                    StringSize.Text = "254";
                }

                name.Focus();
            }
        }

        /// <summary>
        /// Requires m_device and m_structDef, which Initialize sets before calling this.
        /// </summary>
        private void FillTypeList()
        {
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

            // A device struct definition is offered as a member type only when its IsStructNested
            // check against the edited struct's name is false.
            foreach (StructDef sDef in m_device.StructDefs)
            {
                if (!sDef.IsStructNested(m_structDef.Name))
                {
                    item = new ComboBoxItem();
                    item.Content = sDef.Name;
                    DataType.Items.Add(item);
                }
            }

            // Sorting by Content puts the built-in names and struct names into one alphabetical
            // list, whatever order they were added in.
            SortDescription sd = new SortDescription("Content", ListSortDirection.Ascending);
            DataType.Items.SortDescriptions.Add(sd);
        }

        /// <summary>
        /// A new member has no prior state, so null is returned and there is nothing to compare
        /// against.
        /// </summary>
        public override XmlElement GetOriginalXML()
        {
            if (m_new || m_originalStructMbr == null)
            {
                return null;
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                return m_originalStructMbr.Export(doc);
            }
        }

        /// <summary>
        /// This also runs ValidateControls and writes the control values into m_structMbr, so
        /// calling it can move focus to a bad field and mutate the working member.
        /// </summary>
        public override XmlElement GetEditedXML()
        {
            try
            {
                StructMbr eStructMbr = GetEditedStructMbr();
                XmlDocument doc = new XmlDocument();
                return eStructMbr.Export(doc);
            }
            catch (Exception)
            {
                // the edited structMbr is in an invalid state, return null
                // this type of result is depended on by our parent DataContentHost obj.
                return null;
            }
        }

        void OnOK(object sender, RoutedEventArgs e)
        {
            DoComplete();
        }

        /// <summary>
        /// Validation runs first, so bad input throws before m_structMbr is changed at all.
        /// </summary>
        private StructMbr GetEditedStructMbr()
        {
            ValidateControls();

            m_structMbr.Name = name.Text;
            m_structMbr.Type = GetDataType();
            // For struct types the S7 name is fixed to "STRUCT" and the struct's name is carried
            // in the type, matching how InitializeContent reads it back.
            if (m_structMbr.Type.BaseType == BaseType.STRUCT)
            {
                m_structMbr.S7DataType = "STRUCT";
            }
            else
            {
                m_structMbr.S7DataType = DataType.Text;
            }

            // DATE_AND_TIME keeps the ArrayDims of { 8 } set by GetDataType, so the dimension
            // fields are not applied to it. Its dimension controls are hidden in any case.
            if (m_structMbr.S7DataType != "DATE_AND_TIME")
            {
                m_structMbr.Type.ArrayDims = GetArrayDims();
            }

            return m_structMbr;
        }

        /// <summary>
        /// Resetting m_closing to false on any failure is how OnHostClosing learns that applying
        /// the changes did not succeed, so it cancels the close.
        /// </summary>
        private void DoComplete()
        {
            StructMbr eStructMbr;

            try
            {
                eStructMbr = GetEditedStructMbr();
            }
            catch (Exception ex)
            {
                // if the environment is invalid, then just show the exception and return;
                // we don't want to close the tab yet
                m_closing = false;
                AppContainer.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }

            if (!m_new)
            {
                // if we're editing an existing structMbr and the changes were all rolled back, then just close the tab
                XmlElement originalXML = this.GetOriginalXML();
                XmlDocument doc = new XmlDocument();
                XmlElement eXML = eStructMbr.Export(doc);

                // When the comparison finds no difference, the pane closes without calling
                // AddMember.
                if (!CheckForChanges(originalXML, eXML))
                {
                    // if we're not already closing
                    if (!m_closing && m_host != null)
                    {
                        // close the tab;
                        // set flag to indicate closing so we don't prompt the user to save changes
                        m_closing = true;
                        m_host.Close();
                    }

                    return;
                }
            }

            // if the caller provided a delegate for adding the StructMbr, send what we have
            // to it and let it sort out how to add it
            if (AddMember != null)
            {
                string errorMessage;
                // The delegate receives the original member, the edited one and the new flag, and
                // reports a refusal through errorMessage.
                if (AddMember(m_originalStructMbr, m_structMbr, m_new, out errorMessage))
                {
                    // if the member was added ok, then we need to clone another basic structmbr to continue our stream of added members
                    m_structMbr = m_structMbr.Clone() as SiemensS7StructMbr;
                    // The blank name lets the next member start from the same type and dimensions.
                    // It also makes the edit show as changed from the last add.
                    m_structMbr.Name = "";
                }
                else
                {
                    // if the addition failed, then we'll want to show them the error message and stay in their editor
                    // we don't want to close this tab yet.
                    AppContainer.ShowMessageBox(errorMessage, "Error");

                    m_closing = false;

                    return;
                }
            }

            // In new mode m_closing is left as it was, so a close started from OnHostClosing goes
            // ahead after a successful add.
            if (m_new)
            {
                // we clone another structmbr here so that we continue to add "new" structmbrs
                m_structMbr = m_structMbr.Clone() as SiemensS7StructMbr;
            }
            else
            {
                // tell the containing host to close since we're all done.
                if (m_host != null)
                {
                    m_closing = true;

                    m_host.Close();
                }
            }
        }

        /// <summary>
        /// m_closing is not set here, so the close still passes through OnHostClosing and its
        /// prompt to apply changes.
        /// </summary>
        void OnCancel(object sender, RoutedEventArgs e)
        {
            if (m_host != null)
            {
                m_host.Close();
            }
        }

        /// <summary>
        /// Initializes this instance of the content class.
        /// </summary>
        /// <param name="parent">The parent structdef that the end user is editing;
        /// we can use this structdef to determine what other structs the user can reference
        /// in this list.</param>
        /// <param name="addMember">After a struct member is added in this content, it will be sent to the
        /// client to be placed in a structdef.</param>
        public void Initialize(StructDef parent, AddStructMemberDelegate addMember)
        {
            // With a null parent nothing is set up and the controls keep their XAML state.
            if (parent != null)
            {
                this.AddMember = addMember;

                // grab our existing structmbr for speed
                this.m_originalStructMbr = this.DataContext as SiemensS7StructMbr;
                this.m_structDef = parent;
                m_device = parent.Parent as SiemensS7DevInst;

                // setup our datatypes list
                FillTypeList();

                // see if we're going to init a new content, or init an existing structmbr
                if (string.IsNullOrEmpty(this.m_originalStructMbr.Name))
                {
                    InitializeNewContent();
                }
                else
                {
                    InitializeContent();
                }
            }
        }

        private void OnHostClosing(object sender, ClosingEventArgs e)
        {
            // Forced closes and closes that this content started itself skip the prompt.
            if (!e.ForceClose && !m_closing)
            {
                if (AnyChangesMade())
                {
                    MessageBoxResult result = AppContainer.ShowMessageBox("Do you want to apply your changes before closing?", "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
                    if (result == MessageBoxResult.Yes)
                    {
                        // For an existing member the close is cancelled even after Yes, because
                        // DoComplete closes the pane itself once the member is accepted, and
                        // m_closing keeps that close from asking again. A new member that was
                        // added lets this close go ahead.
                        this.m_closing = true;
                        this.DoComplete();

                        if (this.m_new && this.m_closing)
                        {
                            this.m_closing = false;
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        // No lets the close proceed and discards the edits.
                        return;
                    }
                    else
                    {
                        // Cancel, or dismissing the dialog, keeps the pane open.
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Each failure focuses the bad control and throws ValidationException, whose message
        /// DoComplete shows to the user.
        /// </summary>
        private void ValidateControls()
        {
            // The name box's binding validation decides whether the name is acceptable. Its error
            // text becomes the exception message.
            System.Windows.Data.BindingExpression be = name.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                name.SelectAll();
                name.Focus();
                throw new ValidationException(be.ValidationError.ErrorContent.ToString());
            }

            // Only STRING members need a length, and it must be 1 to 254, which GetDataType turns
            // into an element size of 3 to 256.
            if (DataType.Text == "STRING")
            {
                int nLength;
                if (!int.TryParse(StringSize.Text, out nLength))
                {
                    StringSize.Focus();
                    throw new ValidationException("String size must be an integer.");
                }
                else if (nLength < 1 || nLength > 254)
                {
                    StringSize.Focus();
                    throw new ValidationException("String size must be >= 1 and <= 254.");
                }
            }

            int nXDim;
            int nYDim;

            if (!int.TryParse(xDim.Text, out nXDim))
            {
                // A blank dimension counts as 0.
                if (string.IsNullOrEmpty(xDim.Text))
                {
                    nXDim = 0;
                }
                else
                {
                    xDim.Focus();
                    throw new ValidationException("X Dimension must be an integer.");
                }
            }
            if (nXDim < 0 || nXDim > 65535)
            {
                xDim.Focus();
                throw new ValidationException("X Dimension must be >= 0 and <= 65535.");
            }

            // Y stays 0 whenever X is 0, so the Z check below then also forces Z to 0. For
            // example, X=3, Y=0, Z=2 fails with the Y message.
            nYDim = 0;
            if (nXDim == 0)
            {
                if (yDim.Text != "0" && !string.IsNullOrEmpty(yDim.Text))
                {
                    yDim.Focus();
                    throw new ValidationException("If X Dimension is 0, Y Dimension must also be 0.");
                }
            }
            else
            {
                if (!int.TryParse(yDim.Text, out nYDim))
                {
                    if (string.IsNullOrEmpty(yDim.Text))
                    {
                        nYDim = 0;
                    }
                    else
                    {
                        yDim.Focus();
                        throw new ValidationException("Y Dimension must be an integer.");
                    }
                }
                if (nYDim < 0 || nYDim > 65535)
                {
                    yDim.Focus();
                    throw new ValidationException("Y Dimension must be >= 0 and <= 65535.");
                }
            }

            int nZDim;
            // Z is only parsed when Y is nonzero, so a 0 in a dimension means no further
            // dimensions can be set.
            if (nYDim == 0)
            {
                if (zDim.Text != "0" && !string.IsNullOrEmpty(zDim.Text))
                {
                    zDim.Focus();
                    throw new ValidationException("If Y Dimension is 0, Z Dimension must also be 0.");
                }
            }
            else
            {
                if (!int.TryParse(zDim.Text, out nZDim))
                {
                    if (string.IsNullOrEmpty(zDim.Text))
                    {
                        nZDim = 0;
                    }
                    else
                    {
                        zDim.Focus();
                        throw new ValidationException("Z Dimension must be an integer.");
                    }
                }

                if (nZDim < 0 || nZDim > 65535)
                {
                    zDim.Focus();
                    throw new ValidationException("Z Dimension must be >= 0 and <= 65535.");
                }
            }
        }

        /// <summary>
        /// Only the first three entries are shown. Missing dimensions show as 0.
        /// </summary>
        private void SetArrayDimsControls()
        {
            if (m_structMbr.Type.ArrayDims == null || m_structMbr.Type.ArrayDims.Length == 0)
            {
                xDim.Text = "0";
                yDim.Text = "0";
                zDim.Text = "0";
            }
            else if (m_structMbr.Type.ArrayDims.Length == 1)
            {
                xDim.Text = m_structMbr.Type.ArrayDims[0].ToString();
                yDim.Text = "0";
                zDim.Text = "0";
            }
            else if (m_structMbr.Type.ArrayDims.Length == 2)
            {
                xDim.Text = m_structMbr.Type.ArrayDims[0].ToString();
                yDim.Text = m_structMbr.Type.ArrayDims[1].ToString();
                zDim.Text = "0";
            }
            else if (m_structMbr.Type.ArrayDims.Length >= 3)
            {
                xDim.Text = m_structMbr.Type.ArrayDims[0].ToString();
                yDim.Text = m_structMbr.Type.ArrayDims[1].ToString();
                zDim.Text = m_structMbr.Type.ArrayDims[2].ToString();
            }
        }

        /// <summary>
        /// Called only after ValidateControls, so a STRING size here is already an integer from 1
        /// to 254.
        /// </summary>
        private BinaryDataType GetDataType()
        {
            BinaryDataType dt = null;
            StructDef structDef;

            switch (DataType.Text)
            {
                case "BOOL":
                    {
                        dt = new BinaryDataType(BinaryDataType.BinaryBaseType.BYTE_BOOL, 1);
                        break;
                    }

                case "BYTE":
                    {
                        // Presets are taken through Clone, and the caller then sets ArrayDims on
                        // whatever is returned.
                        dt = BinaryDataType.BYTE.Clone() as BinaryDataType;
                        break;
                    }

                case "CHAR":
                    {
                        dt = BinaryDataType.CHAR.Clone() as BinaryDataType;
                        break;
                    }

                case "DINT":
                    {
                        dt = BinaryDataType.INT32.Clone() as BinaryDataType;
                        break;
                    }

                // TIME and TIME_OF_DAY share the DWORD layout.
                case "DWORD":
                case "TIME":
                case "TIME_OF_DAY":
                    {
                        dt = BinaryDataType.DWORD.Clone() as BinaryDataType;
                        break;
                    }

                case "INT":
                    {
                        dt = BinaryDataType.INT16.Clone() as BinaryDataType;
                        break;
                    }

                case "REAL":
                    {
                        dt = BinaryDataType.FLOAT32.Clone() as BinaryDataType;
                        break;
                    }

                case "STRING":
                    {
                        int nLength = 254;
                        int.TryParse(StringSize.Text, out nLength);

                        // The element size is the character count plus 2, e.g. the default 254
                        // gives 256.
                        dt = new BinaryDataType(BinaryDataType.BinaryBaseType.STRING, nLength + 2);
                        dt.BaseType = BaseType.INT32;

                        break;
                    }

                case "DATE_AND_TIME":
                    {
                        dt = new BinaryDataType(BinaryDataType.BinaryBaseType.DATETIME, 1);
                        dt.ArrayDims = new int[] { 8 };

                        break;
                    }

                // S5TIME, S5COUNT and DATE share the WORD layout.
                case "WORD":
                case "S5TIME":
                case "S5COUNT":
                case "DATE":
                    {
                        dt = BinaryDataType.WORD.Clone() as BinaryDataType;
                        break;
                    }

                default:
                    {
                        // Any other text is looked up as a device struct definition, and its
                        // DataSize gives the type's size. A name that matches no definition falls
                        // back to BYTE.
                        if (m_device.StructDefs.TryGetValue(DataType.Text, out structDef))
                        {
                            dt = new BinaryDataType(BinaryDataType.BinaryBaseType.ANY_NUM, DataType.Text, structDef.DataSize);
                        }
                        else
                        {
                            dt = BinaryDataType.BYTE.Clone() as BinaryDataType;
                        }

                        break;
                    }
            }

            return dt;
        }

        /// <summary>
        /// Dimensions stop at the first value that is not positive, e.g. X=5, Y=0, Z=7 gives { 5 }.
        /// X of 0 gives null, meaning not an array. A blank or non-numeric field reads as 0.
        /// </summary>
        private int[] GetArrayDims()
        {
            int xDim;
            int.TryParse(this.xDim.Text, out xDim);

            if (xDim > 0)
            {
                int yDim;
                int.TryParse(this.yDim.Text, out yDim);

                if (yDim > 0)
                {
                    int zDim;
                    int.TryParse(this.zDim.Text, out zDim);

                    if (zDim > 0)
                    {
                        return new int[] { xDim, yDim, zDim };
                    }
                    else
                    {
                        return new int[] { xDim, yDim };
                    }
                }
                else
                {
                    return new int[] { xDim };
                }
            }

            return null;
        }

        /// <summary>
        /// A selection with no added item leaves the visibility as it was.
        /// </summary>
        private void OnDataTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string type = (e.AddedItems[0] as ComboBoxItem).Content.ToString();

                if (type == "STRING")
                {
                    StringSizeSection.Visibility = Visibility.Visible;
                }
                else
                {
                    StringSizeSection.Visibility = Visibility.Collapsed;
                }

                // DATE_AND_TIME carries its own fixed array layout, so the dimension inputs are
                // hidden.
                if (type == "DATE_AND_TIME")
                {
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

        /// <summary>
        /// Whether this content adds a new struct member
        /// </summary>
        private bool m_new;

        /// <summary>
        /// True while this content closes its own pane or applies changes from the closing prompt,
        /// so OnHostClosing does not ask again. Failures set it back to false.
        /// </summary>
        private bool m_closing;

        /// <summary>
        /// The device that owns the struct definitions
        /// </summary>
        private SiemensS7DevInst m_device;

        /// <summary>
        /// The struct being edited; its name limits which struct definitions FillTypeList offers.
        /// </summary>
        private StructDef m_structDef;

        /// <summary>
        /// The structMbr that was passed to us from the host
        /// </summary>
        private SiemensS7StructMbr m_originalStructMbr;

        /// <summary>
        /// The structMbr that actually gets edited
        /// </summary>
        private SiemensS7StructMbr m_structMbr;

        /// <summary>
        /// The delegate we use when we are finished editing and there are changes to save
        /// after the end-user indicates they are finished
        /// </summary>
        private AddStructMemberDelegate AddMember;

        /// <summary>
        /// Gets or sets the host of this Content
        /// </summary>
        public ViewPane Host
        {
            get
            {
                return m_host;
            }
            // Setting the host attaches OnHostClosing, so closing the pane can run the
            // apply-changes prompt.
            set
            {
                m_host = value;

                // attach to the closing event for the host
                if (value != null)
                {
                    (value as ViewPane).Closing += OnHostClosing;
                }
            }
        }

        private ViewPane m_host;
    }
}
