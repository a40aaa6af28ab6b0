/*
 * Opens, or brings back, the panes that edit or show triggers, endpoints, message paths, database
 * transactions, logs and status views on the active page. Panes for existing items and
 * single-instance views first ask ActivePage.TryActivatePane for a pane matching a content type
 * and key. Only on notFound do they build content, wrap editable content in an EditDialog, create
 * the pane, link the content back to it through Host and open it. New-item methods skip that
 * lookup. The existing-item editors share a lock step: when edit mode is asked for and the pane is
 * reported foundButNotOpen, the dialog already in it acquires its locks, while a freshly built
 * dialog gets the request through OpenInEditMode instead. All transaction editors go through
 * OpenNewTransactionPane or OpenTransactionPane, which place a fixed-size pane at the top of the
 * view area, centred horizontally.
 */
using Newtonsoft.Json.Schema;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Content.AdapterControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Visitors;

using System;
using System.Windows;
using System.Windows.Controls;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Layout
    {
    /// <summary>
    /// Object to help with positioning and adding panes to window
    /// </summary>
    public partial class PaneManager : IDisplayContentService, IConfigToolCommand, IXMLConvertable, IXMLExportable
        {
        /// <summary>
        /// Refreshes the automation view only if there is an active page holding a pane found under
        /// AutomationConfigContent with a null key, and that pane's content really is an
        /// AutomationConfigContent; in any other case it does nothing.
        /// </summary>
        public void UpdateAutomationPane ()
            {
            if (ActivePage != null)
                {
                ViewPane pane = ActivePage.FindPaneFromKeys(typeof(AutomationConfigContent), null);
                if (pane != null)
                    {
                    AutomationConfigContent automationPane = pane.Content as AutomationConfigContent;
                    if (automationPane != null)
                        {
                        // Devices are updated on the container first, so OpenAutomationTree runs
                        // only after that update.
                        AppContainer.UpdateAutomationDevices();
                        automationPane.OpenAutomationTree();
                        }
                    }
                }
            }
        /// <summary>
        /// Opens a pane for a trigger that does not exist yet under parent. No lookup is made, so
        /// each call that gets past initialization builds another pane; when InitializeNewContent
        /// reports false it returns null and opens nothing. openFromRight picks OpenPaneFromRight
        /// over OpenPane.
        /// </summary>
        public ViewPane OpenTriggerNewPane(Adapter parent, bool openFromRight = false)
            {
            TriggerEditContent triggerContent = new TriggerEditContent();
            if (triggerContent.InitializeNewContent(parent) == false)
                {
                return null;
                }
            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = triggerContent;
            // The pane must exist before Host can point at it, and Host is set before the pane is
            // opened, so the dialog is linked to its pane before OpenPane or OpenPaneFromRight
            // runs.
            ViewPane unsavedPane = CreateContentPane("New Trigger", @"Images\triggers.png", new System.Windows.Size(13, 13), editDialog, true);
            // Serialize is cleared on this unsaved pane; the pane for an existing trigger keeps
            // whatever CreateContentPane gave it.
            unsavedPane.Serialize = false;
            editDialog.Host = unsavedPane;
            if (openFromRight)
                {
                ActivePage.OpenPaneFromRight(unsavedPane);
                }
            else
                {
                ActivePage.OpenPane(unsavedPane);
                }
            return unsavedPane;
            }


        /// <summary>
        /// Opens or reuses the editor for an existing trigger; a null trigger gives null. The
        /// lookup key combines the content type with TriggerEditContent's key for trigger.Path, so
        /// a second call for the same path skips the build branch and only reaches the lock check
        /// below.
        /// </summary>
        public ViewPane OpenTriggerEditPane(Trigger trigger, bool openInEditMode, bool openFromRight = false)
            {
            if (trigger == null)
                {
                return null;
                }
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(TriggerEditContent), TriggerEditContent.CreateKeyContent(trigger.Path)), out ViewPane viewPane);
            // Content is built only when no matching pane exists; if InitializeContent fails here,
            // null is returned and nothing is opened.
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                TriggerEditContent triggerContent = new TriggerEditContent();
                if (triggerContent.InitializeContent(trigger) == false)
                    {
                    return null;
                    }
                EditDialog editDialog = new EditDialog();
                // For a freshly built dialog the edit request travels through OpenInEditMode,
                // since the AcquireLocks branch below never runs for notFound.
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = triggerContent;
                viewPane = CreateContentPane("Trigger: " + trigger.Path, @"Images\triggers.png", new System.Windows.Size(13, 13), editDialog, true);
                editDialog.Host = viewPane;
                if (openFromRight)
                    {
                    ActivePage.OpenPaneFromRight(viewPane);
                    }
                else
                    {
                    ActivePage.OpenPane(viewPane);
                    }
                }
            // only need to acquire the lock if the pane is already open and the user opens it for editing.
            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
                {
                // The content is cast with as, so a pane holding anything other than an EditDialog
                // is returned without locks; any status other than foundButNotOpen also skips
                // locking.
                EditDialog existDialog = viewPane.Content as EditDialog;
                if (existDialog != null)
                    {
                    existDialog.AcquireLocks();
                    }
                }
            return viewPane;
            }

        /// <summary>
        /// Refuses a new endpoint once the configuration holds the maximum. The visitor walks
        /// AppContainer.Config and counts endpoints; with MaxEndpoints at 64 and 64 counted, 64
        /// &gt;= 64 shows the error and returns null, while 63 counted carries on. Below the limit
        /// it follows the same build, Host and open steps as OpenTriggerNewPane.
        /// </summary>
        public ViewPane OpenNewEndpointPane(Adapter parent, bool openFromRight = false)
            {
            ConfigObjectCountVisitor endpointCount = new ConfigObjectCountVisitor();
            // The count is taken by visiting the whole configuration on every call, before any
            // content is built.
            AppContainer.Config.accept(endpointCount);
            if (endpointCount.EndpointCount >= SystemLimits.Instance.MaxEndpoints)
                {
                AppContainer.ShowMessageBox("Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.", "Error");
                return null;
                }
            EndpointContent endpointContent = new EndpointContent();
            if (endpointContent.InitializeNewContent(parent) == false)
                {
                return null;
                }
            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = endpointContent;
            ViewPane unsavedPane = CreateContentPane("New Endpoint", @"Images\endpoint.png", new System.Windows.Size(13, 13), editDialog, true);
            unsavedPane.Serialize = false;
            editDialog.Host = unsavedPane;
            if (openFromRight)
                {
                ActivePage.OpenPaneFromRight(unsavedPane);
                }
            else
                {
                ActivePage.OpenPane(unsavedPane);
                }
            return unsavedPane;
            }

        /// <summary>
        /// Same find-or-build and lock flow as OpenTriggerEditPane, keyed by EndpointContent's key
        /// for endpoint.Path and returning null for a null endpoint or failed initialization.
        /// </summary>
        public ViewPane OpenEndpointPane(Endpoint endpoint, bool openInEditMode, bool openFromRight = false)
            {
            if (endpoint == null)
                {
                return null;
                }
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(EndpointContent), EndpointContent.CreateKeyContent(endpoint.Path)), out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                EndpointContent endpointContent = new EndpointContent();
                if (endpointContent.InitializeContent(endpoint) == false)
                    {
                    return null;
                    }
                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = endpointContent;
                viewPane = CreateContentPane("Endpoint: " + endpoint.Path, @"Images\endpoint.png", new System.Windows.Size(13, 13), editDialog, true);
                editDialog.Host = viewPane;
                if (openFromRight)
                    {
                    ActivePage.OpenPaneFromRight(viewPane);
                    }
                else
                    {
                    ActivePage.OpenPane(viewPane);
                    }
                }
            // only need to acquire the lock if the pane is already open and the user opens it for editing.
            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
                {
                EditDialog existDialog = viewPane.Content as EditDialog;
                if (existDialog != null)
                    {
                    existDialog.AcquireLocks();
                    }
                }
            return viewPane;
            }

        /// <summary>
        /// Shows the database table selector for path, building one and opening it from the right
        /// only when the lookup reports notFound. path only forms the lookup key; the new
        /// DBTableSelector is not given it here.
        /// </summary>
        public ViewPane OpenDBSelectorPane(string path)
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(DBTableSelector), DBTableSelector.CreateKeyContent(path), out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                DBTableSelector contentPaneItem = new DBTableSelector();
                viewPane = CreateContentPane("Database Enumeration", contentPaneItem, true, 450.0, 385.0);
                viewPane.Serialize = false;
                ActivePage.OpenPaneFromRight(viewPane);
                // Host is set after the pane is opened, unlike the edit dialogs, which are linked
                // before opening.
                contentPaneItem.Host = viewPane;
                }
            return viewPane;
            }
        /// <summary>
        /// Import and update schema selectors are looked up with the same content type and the same
        /// JSONSchemaSelector key for path, so a selector opened by either method for a path is the
        /// pane the other one returns, keeping the title it was created with.
        /// </summary>
        public ViewPane OpenDBImportSchemasPane(string path)
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(JSONSchemaSelector), JSONSchemaSelector.CreateKeyContent(path), out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                JSONSchemaSelector contentPaneItem = new JSONSchemaSelector();
                viewPane = CreateContentPane("Select Database Schema to Import", contentPaneItem, true, 450.0, 985.0);
                viewPane.Serialize = false;
                ActivePage.OpenPane(viewPane, false);
                contentPaneItem.Host = viewPane;
                }
            return viewPane;
            }

        /// <summary>
        /// Differs from OpenDBImportSchemasPane only in the title given to a newly built pane.
        /// </summary>
        public ViewPane OpenDBUpdateSchemasPane(string path)
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(JSONSchemaSelector), JSONSchemaSelector.CreateKeyContent(path), out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                JSONSchemaSelector contentPaneItem = new JSONSchemaSelector();
                viewPane = CreateContentPane("Select Database schema to use in updating the JSON schema", contentPaneItem, true, 450.0, 985.0);
                viewPane.Serialize = false;
                ActivePage.OpenPane(viewPane, false);
                contentPaneItem.Host = viewPane;
                }
            return viewPane;
            }



        /// <summary>
        /// Opens an unsaved message path editor of the given type with no lookup and no
        /// openFromRight choice; the pane always goes through OpenPane.
        /// </summary>
        public ViewPane OpenNewMessagePathPane(MessagePathType mpType)
            {
            string title = "New Message Path";
            MessagePathContent mpContent = new MessagePathContent();
            mpContent.InitializeNewContent(mpType);
            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = mpContent;
            ViewPane unsavedPane = CreateContentPane(title, @"Images\transfer-lists.png", new System.Windows.Size(16.0, 16.0), editDialog, true);
            unsavedPane.Serialize = false;
            editDialog.Host = unsavedPane;
            ActivePage.OpenPane(unsavedPane);
            return unsavedPane;
            }

        /// <summary>
        /// Find-or-build editor for the message path at path; the key and the loaded content both
        /// come from the path string, and the lock step matches the trigger editor's.
        /// </summary>
        public ViewPane OpenMessagePathPane(string path, bool openInEditMode)
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(MessagePathContent), MessagePathContent.CreateKeyContent(path)), out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                string title = "Message Path: " + path;
                MessagePathContent mpContent = new MessagePathContent();
                mpContent.InitializeContent(path);
                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = mpContent;
                viewPane = CreateContentPane(title, @"Images\transfer-lists.png", new System.Windows.Size(16.0, 16.0), editDialog, true);
                editDialog.Host = viewPane;
                ActivePage.OpenPane(viewPane);
                }
            // only need to acquire the lock if the pane is already open and the user opens it for editing.
            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
                {
                EditDialog existDialog = viewPane.Content as EditDialog;
                if (existDialog != null)
                    {
                    existDialog.AcquireLocks();
                    }
                }
            return viewPane;
            }

        /// <summary>
        /// A ControllerManager is built up front only to supply the lookup key; if a match is
        /// found, this instance is dropped. Otherwise the layout's CreateContentPaneLeft creates
        /// the pane, whose result becomes Host with Serialize cleared. Nothing is returned to the
        /// caller.
        /// </summary>
        public void OpenControllerManager()
            {
            ControllerManager contentPaneItem = new ControllerManager();
            if (ActivePage.TryActivatePane(typeof(ControllerManager), contentPaneItem.GetKeyContent(), out ViewPane viewPane) == PanePage.ActivePaneStatus.notFound)
                {
                // The pane is made through AppContainer.layout rather than by an
                // ActivePage.OpenPane call here.
                contentPaneItem.Host = AppContainer.layout.CreateContentPaneLeft("Controllers", @"Images\rack.gif", new System.Windows.Size(16.0, 16.0), contentPaneItem, true, 337.0, 300.0);
                contentPaneItem.Host.Serialize = false;
                }
            }

        /// <summary>
        /// Same pattern as OpenControllerManager, with the pane created through
        /// CreateContentPaneCenter.
        /// </summary>
        public void OpenTransactionManager()
            {
            TransactionManager transManager = new TransactionManager();
            if (ActivePage.TryActivatePane(typeof(TransactionManager), transManager.GetKeyContent(), out ViewPane viewPane) == PanePage.ActivePaneStatus.notFound)
                {
                transManager.Host = AppContainer.layout.CreateContentPaneCenter("Transactions", @"Images\transfer-lists.png", new System.Windows.Size(16.0, 16.0), transManager, true, 500.0, 300.0);
                transManager.Host.Serialize = false;
                }
            }
        /// <summary>
        /// Same pattern as OpenControllerManager, with the pane created through
        /// CreateContentPaneRight.
        /// </summary>
        public void OpenDBAppManager()
            {
            DBAppManager dbAppManager = new DBAppManager();
            if (ActivePage.TryActivatePane(typeof(DBAppManager), dbAppManager.GetKeyContent(), out ViewPane viewPane) == PanePage.ActivePaneStatus.notFound)
                {
                dbAppManager.Host = AppContainer.layout.CreateContentPaneRight("Databases/Applications", @"Images\schemaicon.png", new System.Windows.Size(16.0, 16.0), dbAppManager, true, 337.0, 300.0);
                dbAppManager.Host.Serialize = false;
                }
            }


        /// <summary>
        /// Wraps transaction content that the caller has already initialized in a new dialog, with
        /// no lookup. xPos is half the spare width: a view 1000 wide and a pane 700 wide give 500 -
        /// 350 = 150. When the pane is wider than the view, say 600 and 700, xPos starts at -50,
        /// the first test moves it to 600 - 700 = -100, and the second clamps it to 0, so the pane
        /// sits at the left edge and runs past the right one.
        /// </summary>
        public ViewPane OpenNewTransactionPane(IEditableContent transaction, double width, double height)
            {
            string title = "New Transaction";
            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = transaction;
            // ActualWidth is read at call time; a view area not yet laid out reports 0, which
            // clamps xPos to 0.
            FrameworkElement canvasFrame = AppContainer.configWindow.GetViewArea();
            double xPos = canvasFrame.ActualWidth / 2.0 - width / 2.0;
            double yPos = 0;
            if (xPos + width > canvasFrame.ActualWidth)
                {
                xPos = canvasFrame.ActualWidth - width;
                }
            if (xPos < 0)
                {
                xPos = 0;
                }
            // The pane is created with an empty title and Title is set afterwards; yPos stays 0,
            // so the pane sits at the top of the view area.
            ViewPane unsavedPane = CreatePositionedPane("", @"Images\transfer-lists.png", new System.Windows.Size(16.0, 16.0), xPos, yPos, width, height, editDialog);
            unsavedPane.Title = title;
            editDialog.Host = unsavedPane;
            ActivePage.OpenPane(unsavedPane, false);
            return unsavedPane;
            }

        /// <summary>
        /// Shared find-or-build for existing transactions. createTrans is invoked only when no pane
        /// matches keyContent, so content is created and loaded only for a pane that is about to be
        /// built. Callers form keyContent with EditDialog.CreateKeyContent over the content type
        /// and that type's key for the path, the same shape the trigger and endpoint editors use.
        /// </summary>
        public ViewPane OpenTransactionPane(Func<IEditableContent> createTrans, string path, string[] keyContent, bool openInEditMode, double width, double height)
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(EditDialog), keyContent, out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                string title = "Transaction: " + path;
                IEditableContent transaction = createTrans();
                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = transaction;
                FrameworkElement canvasFrame = AppContainer.configWindow.GetViewArea();
                // Same centring and clamping as OpenNewTransactionPane, applied only to a newly
                // built pane; a found pane keeps its position.
                double xPos = canvasFrame.ActualWidth / 2.0 - width / 2.0;
                double yPos = 0;
                if (xPos + width > canvasFrame.ActualWidth)
                    {
                    xPos = canvasFrame.ActualWidth - width;
                    }
                if (xPos < 0)
                    {
                    xPos = 0;
                    }
                viewPane = CreatePositionedPane("", @"Images\transfer-lists.png", new System.Windows.Size(16.0, 16.0), xPos, yPos, width, height, editDialog);
                viewPane.Title = title;
                editDialog.Host = viewPane;
                ActivePage.OpenPane(viewPane, false);
                }
            // only need to acquire the lock if the pane is already open and the user opens it for editing.
            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
                {
                EditDialog existDialog = viewPane.Content as EditDialog;
                if (existDialog != null)
                    {
                    existDialog.AcquireLocks();
                    }
                }
            return viewPane;
            }

        /// <summary>
        /// Each new-transaction method initializes its own content before handing it over and fixes
        /// the pane size, here 700 wide and 550 high.
        /// </summary>
        public ViewPane OpenNewDBInsertTransactionPane()
            {
            DBInsertTransactionContent dbInsertTrans = new DBInsertTransactionContent();
            dbInsertTrans.InitializeNewContent();
            return OpenNewTransactionPane(dbInsertTrans, 700, 550);
            }
        /// <summary>
        /// The lambda captures path, so building and loading the content waits until
        /// OpenTransactionPane has found no open pane for the key.
        /// </summary>
        public ViewPane OpenDBInsertTransactionPane(string path, bool openInEditMode)
            {
            return OpenTransactionPane(() =>
                 {
                     DBInsertTransactionContent dbInsertTrans = new DBInsertTransactionContent();
                     dbInsertTrans.InitializeContent(path);
                     return dbInsertTrans;
                 },
                path,
                EditDialog.CreateKeyContent(typeof(DBInsertTransactionContent), DBInsertTransactionContent.CreateKeyContent(path)),
                openInEditMode,
                700,
                550);
            }

        public ViewPane OpenNewDBUpdateTransactionPane()
            {
            DBUpdateTransactionContent dbUpdateTrans = new DBUpdateTransactionContent();
            dbUpdateTrans.InitializeNewContent();
            return OpenNewTransactionPane(dbUpdateTrans, 700, 550);
            }

        public ViewPane OpenDBUpdateTransactionPane(string path, bool openInEditMode)
            {
            return OpenTransactionPane(() =>
            {
                DBUpdateTransactionContent dbUpdateTrans = new DBUpdateTransactionContent();
                dbUpdateTrans.InitializeContent(path);
                return dbUpdateTrans;
            },
            path,
            EditDialog.CreateKeyContent(typeof(DBUpdateTransactionContent), DBUpdateTransactionContent.CreateKeyContent(path)),
            openInEditMode,
            700,
            550);
            }

        /// <summary>
        /// Select transaction panes are wider, 750 by 550.
        /// </summary>
        public ViewPane OpenNewDBSelectTransactionPane()
            {
            DBSelectTransactionContent dbSelectTrans = new DBSelectTransactionContent();
            dbSelectTrans.InitializeNewContent();
            return OpenNewTransactionPane(dbSelectTrans, 750, 550);
            }
        public ViewPane OpenDBSelectTransactionPane(string path, bool openInEditMode)
            {
            return OpenTransactionPane(() =>
            {
                DBSelectTransactionContent dbSelectTrans = new DBSelectTransactionContent();
                dbSelectTrans.InitializeContent(path);
                return dbSelectTrans;
            },
            path,
            EditDialog.CreateKeyContent(typeof(DBSelectTransactionContent), DBSelectTransactionContent.CreateKeyContent(path)),
            openInEditMode,
            750,
            550);
            }

        /// <summary>
        /// ProcTransactionContent panes use the largest size here, 780 by 750.
        /// </summary>
        public ViewPane OpenNewProcTransactionPane()
            {
            ProcTransactionContent procTrans = new ProcTransactionContent();
            procTrans.InitializeNewContent();
            return OpenNewTransactionPane(procTrans, 780, 750);
            }
        public ViewPane OpenProcTransactionPane(string path, bool openInEditMode)
            {
            return OpenTransactionPane(() =>
            {
                ProcTransactionContent procTrans = new ProcTransactionContent();
                procTrans.InitializeContent(path);
                return procTrans;
            },
            path,
            EditDialog.CreateKeyContent(typeof(ProcTransactionContent), ProcTransactionContent.CreateKeyContent(path)),
            openInEditMode,
            780,
            750);
            }


        public ViewPane OpenNewAppOutboundTransactionPane()
            {
            AppOutboundTransactionContent appTrans = new AppOutboundTransactionContent();
            appTrans.InitializeNewContent();
            return OpenNewTransactionPane(appTrans, 700, 550);
            }
        public ViewPane OpenAppOutboundTransactionPane(string path, bool openInEditMode)
            {
            return OpenTransactionPane(() =>
            {
                AppOutboundTransactionContent appTrans = new AppOutboundTransactionContent();
                appTrans.InitializeContent(path);
                return appTrans;
            },
            path,
            EditDialog.CreateKeyContent(typeof(AppOutboundTransactionContent), AppOutboundTransactionContent.CreateKeyContent(path)),
            openInEditMode,
            700,
            550);
            }

        public ViewPane OpenNewAppInboundTransactionPane()
            {
            AppInboundTransactionContent appTrans = new AppInboundTransactionContent();
            appTrans.InitializeNewContent();
            return OpenNewTransactionPane(appTrans, 700, 550);
            }
        public ViewPane OpenAppInboundTransactionPane(string path, bool openInEditMode)
            {
            return OpenTransactionPane(() =>
            {
                AppInboundTransactionContent appTrans = new AppInboundTransactionContent();
                appTrans.InitializeContent(path);
                return appTrans;
            },
            path,
            EditDialog.CreateKeyContent(typeof(AppInboundTransactionContent), AppInboundTransactionContent.CreateKeyContent(path)),
            openInEditMode,
            700,
            550);
            }

        /// <summary>
        /// AppBiDirTransactionContent panes use 750 by 750.
        /// </summary>
        public ViewPane OpenNewAppBiDirTransactionPane()
            {
            AppBiDirTransactionContent appTrans = new AppBiDirTransactionContent();
            appTrans.InitializeNewContent();
            return OpenNewTransactionPane(appTrans, 750, 750);
            }
        public ViewPane OpenAppBiDirTransactionPane(string path, bool openInEditMode)
            {
            return OpenTransactionPane(() =>
            {
                AppBiDirTransactionContent appTrans = new AppBiDirTransactionContent();
                appTrans.InitializeContent(path);
                return appTrans;
            },
            path,
            EditDialog.CreateKeyContent(typeof(AppBiDirTransactionContent), AppBiDirTransactionContent.CreateKeyContent(path)),
            openInEditMode,
            750,
            750);
            }

        public ViewPane OpenNewAppGetDataTransactionPane()
            {
            AppGetDataTransactionContent appTrans = new AppGetDataTransactionContent();
            appTrans.InitializeNewContent();
            return OpenNewTransactionPane(appTrans, 750, 550);
            }

        public ViewPane OpenAppGetDataTransactionPane(string path, bool openInEditMode)
            {
            return OpenTransactionPane(() =>
            {
                AppGetDataTransactionContent appTrans = new AppGetDataTransactionContent();
                appTrans.InitializeContent(path);
                return appTrans;
            },
            path,
            EditDialog.CreateKeyContent(typeof(AppGetDataTransactionContent), AppGetDataTransactionContent.CreateKeyContent(path)),
            openInEditMode,
            700,
            550);

            }

        /// <summary>
        /// Single-instance status view looked up by content type with a null key. After creation
        /// Width is set to NaN, which WPF treats as automatic sizing, so the 660 passed to
        /// CreateContentPane does not fix the final width.
        /// </summary>
        public ViewPane OpenTriggersStatusPane()
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(TriggersStatusContent), null, out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                TriggersStatusContent triggersStatus = new TriggersStatusContent();
                viewPane = CreateContentPane("Triggers Status", @"Images\triggers.png", new System.Windows.Size(13, 13), triggersStatus, true, 660, 220);
                triggersStatus.Host = viewPane;
                viewPane.Width = Double.NaN;
                ActivePage.OpenPane(viewPane);
                }
            return viewPane;
            }
        /// <summary>
        /// Same as OpenTriggersStatusPane for endpoints, with Host set and Width also reset to
        /// automatic.
        /// </summary>
        public ViewPane OpenEndpointsStatusPane()
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(EndpointsStatusContent), null, out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                EndpointsStatusContent endpointsStatus = new EndpointsStatusContent();
                viewPane = CreateContentPane("Endpoints Status", @"Images\endpoint.png", new System.Windows.Size(13, 13), endpointsStatus, true, 750, 220);
                endpointsStatus.Host = viewPane;
                viewPane.Width = Double.NaN;
                ActivePage.OpenPane(viewPane);
                }
            return viewPane;
            }

        /// <summary>
        /// Unlike the trigger and endpoint status panes, no Host is set and the width passed in is
        /// left in place.
        /// </summary>
        public ViewPane OpenPathStatusPane()
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(MessagePathsStatusContent), null, out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                MessagePathsStatusContent pathsStatus = new MessagePathsStatusContent();
                viewPane = CreateContentPane("Message Paths", @"Images\transfer-lists.png", new System.Windows.Size(16.0, 16.0), pathsStatus, true, 400, 180);
                ActivePage.OpenPane(viewPane);
                }
            return viewPane;
            }

        /// <summary>
        /// Log panes are keyed by both log type and path, so different log types for the same path
        /// are found and opened separately; title is used only when a new pane is built.
        /// </summary>
        public ViewPane OpenLogPane(LogType type, string path, string title)
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(LogContent), LogContent.CreateKeyContent(type, path), out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                LogContent logContent = new LogContent();
                logContent.InitializeContent(type, path);
                viewPane = CreateContentPane(title, @"Images\log.png", new System.Windows.Size(16.0, 16.0), logContent, true, 642, 500);
                logContent.Host = viewPane;
                ActivePage.OpenPane(viewPane);
                }
            // These minimums are applied after the branch, so they are set on a found pane as well
            // as a new one.
            viewPane.MinWidth = 652;
            viewPane.MinContentHeight = 545;
            return viewPane;
            }

        /// <summary>
        /// Single-instance active errors view; like OpenPathStatusPane, it sets no Host on its
        /// content.
        /// </summary>
        public ViewPane OpenActiveErrorsPane()
            {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(ActiveErrorsContent), null, out ViewPane viewPane);
            if (status == PanePage.ActivePaneStatus.notFound)
                {
                ActiveErrorsContent activeErrors = new ActiveErrorsContent();
                viewPane = CreateContentPane("Active Errors", @"Images\Error.png", new System.Windows.Size(16.0, 16.0), activeErrors, true, 400, 150);
                ActivePage.OpenPane(viewPane);
                }
            return viewPane;
            }

        /// <summary>
        /// Builds a bare ViewPane around a wizard Frame without CreateContentPane or any lookup, so
        /// every call creates a new pane. It is right-aligned at a fixed 250 by 350 with Serialize
        /// cleared, and yPos becomes its top margin; for example, 120 places it 120 units below the
        /// top of its container.
        /// </summary>
        public ViewPane OpenWizardPane(Frame content, double yPos)
            {
            ViewPane wizardPane = new ViewPane();
            wizardPane.HorizontalAlignment = HorizontalAlignment.Right;
            wizardPane.Width = 250;
            wizardPane.Height = 350;
            wizardPane.Serialize = false;
            wizardPane.Margin = new Thickness(0, yPos, 0, 0);
            wizardPane.Content = content;
            ActivePage.OpenPane(wizardPane, false);
            return wizardPane;
            }

        }
    }
