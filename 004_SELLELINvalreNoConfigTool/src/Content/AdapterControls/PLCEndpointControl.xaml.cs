/*
 * Edits an automation endpoint's flow-control settings: a request tag, a response tag and a retry
 * delay, all bound to whatever ConfigObject Load places in DataContext. Tag names arrive either by
 * typing or by dragging a tag from the automation schema view that OpenTagList opens. Drops are
 * wired to the two text boxes on Loaded and removed on Unloaded through the shared drag-drop
 * manager. The drop handlers refuse unsuitable tags at once with a message box, while Valid
 * repeats the type checks by name against the configuration when flow control is enabled, and adds
 * the writeability and retry-delay checks. ReadOnly swaps the three fields' IsEnabled bindings out
 * and back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class PLCEndpointControl : UserControl, ICustomContent
    {
        /// <summary>
        /// IsEnabled bindings saved when ReadOnly turns on and restored when it turns off; each
        /// stays null until ReadOnly has first been set to true.
        /// </summary>
        BindingBase m_requestTagBinding;
        BindingBase m_responseTagBinding;
        BindingBase m_retryDelayBinding;
        bool m_readOnly;

        public PLCEndpointControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the request box is tested for an existing subscription; both boxes are always
        /// subscribed and unsubscribed together, so its state stands for the pair, and a repeated
        /// Loaded does not subscribe them a second time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribe to drop events only if we haven't already subscribed
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(requestTag, typeof(SchemaDragObj)))
            {
                // Request and response drops go to separate handlers because only the response tag
                // must also be writeable.
                AppContainer.dragDropManager.SubscribeDrop(requestTag, typeof(SchemaDragObj), OnTagDrop);
                AppContainer.dragDropManager.SubscribeDrop(responseTag, typeof(SchemaDragObj), OnResponseTagDrop);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Needed in case user switches adapter types.
            AppContainer.dragDropManager.UnsubscribeDrop(requestTag);
            AppContainer.dragDropManager.UnsubscribeDrop(responseTag);
        }

        public bool ReadOnly
        {
            get
            {
                return m_readOnly;
            }
            set
            {
                if (value && m_readOnly) return;

                m_readOnly = value;

                // The flow-control switch has no saved binding, so it is simply set from the flag
                // in both directions.
                enableFlowControl.IsEnabled = !value;

                // Setting IsEnabled directly replaces the binding, so each binding is captured
                // first. The read-only switch must therefore go on before it goes off, or
                // GetBindingExpression returns null and this line throws. Setting it to true while
                // it is already true changes nothing, so the saved bindings are kept.
                if (value)
                {
                    m_requestTagBinding = requestTag.GetBindingExpression(UserControl.IsEnabledProperty).ParentBindingBase;
                    requestTag.IsEnabled = false;

                    m_responseTagBinding = responseTag.GetBindingExpression(UserControl.IsEnabledProperty).ParentBindingBase;
                    responseTag.IsEnabled = false;

                    m_retryDelayBinding = retryDelay.GetBindingExpression(UserControl.IsEnabledProperty).ParentBindingBase;
                    retryDelay.IsEnabled = false;
                }
                else
                {
                    // The null checks cover turning ReadOnly off before it was ever turned on;
                    // nothing was saved then, so each field keeps its current IsEnabled binding or
                    // value.
                    if (m_requestTagBinding != null) requestTag.SetBinding(UserControl.IsEnabledProperty, m_requestTagBinding);
                    if (m_responseTagBinding != null) responseTag.SetBinding(UserControl.IsEnabledProperty, m_responseTagBinding);
                    if (m_retryDelayBinding != null) retryDelay.SetBinding(UserControl.IsEnabledProperty, m_retryDelayBinding);
                }
            }
        }

        public void Load(ConfigObject obj)
        {
            // Need to wipe out the data context first, so bindings refresh properly.
            DataContext = null;
            DataContext = obj;
        }

        /// <summary>
        /// Returns false with the first failing rule's text in message; with the flow-control box
        /// unchecked every check is skipped and the method succeeds. The order is: both tags
        /// present, tags different, both names resolve through validateTag, request INT32 or INT16,
        /// same base type as the response, request not an array, response INT32 or INT16 and not an
        /// array, response writeable, then retry delay a non-negative integer. For example, request
        /// "A" of INT32 and response "B" of INT16 stops at the type-match rule.
        /// </summary>
        public bool Valid(out string message)
        {
            if (enableFlowControl.IsChecked == true)
            {
                if (String.IsNullOrEmpty(requestTag.Text))
                {
                    message = "The request tag was not specified for your Automation endpoint.";
                    return false;
                }
                if (String.IsNullOrEmpty(responseTag.Text))
                {
                    message = "The response tag was not specified for your Automation endpoint.";
                    return false;
                }
                // String equality here is exact and ordinal, so names differing only in case or
                // surrounding spaces pass this check.
                if (requestTag.Text == responseTag.Text)
                {
                    message = "The request tag and response tag are the same. These must be different tags.";
                    return false;
                }
                // A ValidationException from either lookup is caught below and its own message
                // becomes the failure text.
                try
                {
                    UITagSchema requestTI = AppContainer.Config.validateTag(requestTag.Text);
                    UITagSchema responseTI = AppContainer.Config.validateTag(responseTag.Text);

                    // Tag types need to be Int32's or Int16's, and they need to match.
                    if (!(requestTI.TagInst.Type.BaseType == SELLELIN.valreNo.EditModel.Config.BaseType.INT32 ||
                          requestTI.TagInst.Type.BaseType == SELLELIN.valreNo.EditModel.Config.BaseType.INT16))
                    {
                        message = "The request tag must be of type INT32 or INT16.";
                        return false;
                    }
                    // The request type is already limited to INT32 or INT16 at this point, so a
                    // matching response is limited to the same two types.
                    if (requestTI.TagInst.Type.BaseType != responseTI.TagInst.Type.BaseType)
                    {
                        message = "The response tag type must match the request tag type.";
                        return false;
                    }
                    if (requestTI.TagInst.Type.ArrayDims != null)
                    {
                        message = "The request tag cannot be an array.";
                        return false;
                    }
                }
                catch(ValidationException ex)
                {
                    message = ex.Message;
                    return false;
                }
                try
                {
                    UITagSchema responseTI = AppContainer.Config.validateTag(responseTag.Text);
                    
                    if (!(responseTI.TagInst.Type.BaseType == SELLELIN.valreNo.EditModel.Config.BaseType.INT32 ||
                          responseTI.TagInst.Type.BaseType == SELLELIN.valreNo.EditModel.Config.BaseType.INT16))
                    {
                        message = "The response tag must be of type INT32 or INT16.";
                        return false;

                    }
                    if (responseTI.TagInst.Type.ArrayDims != null)
                    {
                        message = "The response tag cannot be an array.";
                        return false;
                    }
                }
                catch (ValidationException ex)
                {
                    message = ex.Message;
                    return false;
                }

                // The response tag is the output, so besides its type it must resolve to a TagInst
                // marked Writeable; a path that resolves to something other than a TagInst fails
                // here as well.
                var tagInst = AppContainer.Config.ResolvePath(responseTag.Text) as TagInst;
                if (tagInst == null || !tagInst.Writeable)
                {
                    message = "The response tag specified has not been configured as a writeable tag so it cannot be used as an output.\n"
                            + "To make it writeable, go to the Tag List, right-click on the tag and select \"Make tag writeable\".";
                    return false;
                }
                int delay;
                // TryParse accepts an optionally signed whole number, so "-5" parses and is then
                // refused by the next check, while "2.5" or an empty box fails here.
                if (!Int32.TryParse(retryDelay.Text, out delay))
                {
                    message = "Retry delay must be an integer value.";
                    return false;
                }
                if (delay < 0)
                {
                    message = "Retry delay must be greater than or equal to 0.";
                    return false;
                }
            }            
            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        { }

        /// <summary>
        /// Acts only when the drop lands on a TextBox, comes from an automation schema and has an
        /// MbrTag as its first entry; any other drop is ignored without a message. Only that first
        /// entry is used even if several were dragged. A tag that is missing, not INT32 or INT16,
        /// or an array is refused with a message box and the box text is left unchanged; otherwise
        /// the tag name is written into the box and focus moves there.
        /// </summary>
        public void OnTagDrop(SELLELIN.Tools.DragDropUtility.DropArgs args)
        {
            TextBox tb = args.SubscribedElement as TextBox;
            SchemaDragObj schemaDragObj = args.Data as SchemaDragObj;

            if (tb != null && schemaDragObj != null && schemaDragObj.ParentSchema is UIAutomationSchema && schemaDragObj.Entries.Any() && schemaDragObj.Entries[0] is MbrTag)
            {
                MbrTag mbrTag = schemaDragObj.Entries[0] as MbrTag;

                if (mbrTag.TagInst == null)
                {
                    AppContainer.ShowMessageBox("The tag dropped into the request tag field could not be found!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (mbrTag.TagInst.Type.BaseType != SELLELIN.valreNo.EditModel.Config.BaseType.INT32 &&
                    mbrTag.TagInst.Type.BaseType != SELLELIN.valreNo.EditModel.Config.BaseType.INT16)
                {
                    AppContainer.ShowMessageBox("The tag dropped into the request tag field is not of type INT32 or INT16!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (mbrTag.TagInst.Type.ArrayDims != null)
                {
                    AppContainer.ShowMessageBox("The tag dropped into the request tag field is an array and should not be!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                tb.Text = schemaDragObj.Entries[0].Name;
                tb.Focus();
            }
        }

        /// <summary>
        /// Same checks as OnTagDrop plus the Writeable test, so a tag dropped here already
        /// satisfies the type, array and writeability rules that Valid applies to the response tag.
        /// </summary>
        public void OnResponseTagDrop(SELLELIN.Tools.DragDropUtility.DropArgs args)
        {
            TextBox tb = args.SubscribedElement as TextBox;
            SchemaDragObj schemaDragObj = args.Data as SchemaDragObj;

            if (tb != null && schemaDragObj != null && schemaDragObj.ParentSchema is UIAutomationSchema && schemaDragObj.Entries.Any() && schemaDragObj.Entries[0] is MbrTag)
            {
                MbrTag mbrTag = schemaDragObj.Entries[0] as MbrTag;

                if (mbrTag.TagInst == null)
                {
                    AppContainer.ShowMessageBox("The tag dropped into the status tag field could not be found!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (mbrTag.TagInst.Type.BaseType != SELLELIN.valreNo.EditModel.Config.BaseType.INT32 &&
                    mbrTag.TagInst.Type.BaseType != SELLELIN.valreNo.EditModel.Config.BaseType.INT16)
                {
                    AppContainer.ShowMessageBox("The tag dropped into the status tag field is not of type INT32 or INT16!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (mbrTag.TagInst.Type.ArrayDims != null)
                {
                    AppContainer.ShowMessageBox("The tag dropped into the status tag field is an array and should not be!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (!mbrTag.TagInst.Writeable)
                {
                    AppContainer.ShowMessageBox("The tag dropped into the status tag field has not been configured as a writeable tag.\n"
                                              + "To make it writeable, go to the Tag List, right-click on the tag and select \"Make tag writeable\".", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                
                tb.Text = schemaDragObj.Entries[0].Name;
                tb.Focus();
            }
        }

        /// <summary>
        /// Opens the automation schema view, passing the button, so tags can then be dragged from
        /// it into the two boxes.
        /// </summary>
        private void OpenTagList(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenAutomationSchema(OpenTagListButton);
        }
    }
}
