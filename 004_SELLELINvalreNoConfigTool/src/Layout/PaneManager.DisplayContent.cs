/*
 * Opens view-model content and the certificate manager as panes, and closes panes on request.
 * Three DisplayContent overloads pass nulls to the fourth. It builds a pane that is not serialized
 * and adds it. It then links the content's optional behaviors to this manager and the message-box
 * service. Next it applies any display arguments for template, alignment, position and size. A
 * Closed handler added last disposes of the content. CloseUserFunctoidPanes searches the panes of
 * every page and closes those whose key content names the functoid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;

using SELLELIN.valreNo.ConfigTool.Content;


namespace SELLELIN.valreNo.ConfigTool.Layout
{
    public partial class PaneManager : IDisplayContentService, IConfigToolCommand, IXMLConvertable, IXMLExportable
    {
        #region Custom Panes

        /// <summary>
        /// Returns null when no page is active. Otherwise it returns the CertManagerContent pane
        /// already on the active page, or opens a new 1020 by 530 one. The content's Host is set
        /// before the pane is opened.
        /// </summary>
        public ViewPane OpenCertManagerPane()
        {
            if (this.ActivePage != null)
            {
                // TryActivatePane fills pane. Only the notFound status creates a new pane; any
                // other status returns the pane it gave back.
                if (this.ActivePage.TryActivatePane(typeof(CertManagerContent), null, out ViewPane pane) is PanePage.ActivePaneStatus.notFound)
                {
                    var content = new CertManagerContent();
                    pane = CreateContentPane("Certificate Manager", @"Images\Certificate.png", new Size(13, 13), content, true, 1020, 530);

                    content.Host = pane;
                    this.ActivePage.OpenPane(pane, true);
                }
                return pane;
            }
            return null;
        }

        #endregion

        public static void ClosePane(ViewPane pane)
        {
            pane.Close();
        }

        #region IDisplayContentService

        public object DisplayContent(ViewModelBase content)
        {
            return DisplayContent(content, null, null);
        }

        public object DisplayContent(ViewModelBase content, DisplayArgs args)
        {
            return DisplayContent(content, null, args);
        }

        public object DisplayContent(ViewModelBase content, Action<ViewModelBase, object> callback)
        {
            return DisplayContent(content, callback, null);
        }

        public object DisplayContent(ViewModelBase content, Action<ViewModelBase, object> callback, DisplayArgs args)
        {
            // With a null args, or with AllowResize false, the pane is created with resize off.
            ViewPane pane = CreateContentPane(content.DisplayName, content, args?.AllowResize == true);
            pane.Serialize = false;
            AddPane(pane);

            if (content.HasNotifyBehavior)
            {
                content.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
            }

            if (content.HasQueryBehavior)
            {
                content.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            }

            if (content.HasClosableBehavior)
            {
                content.ClosableBehavior.IsOpen = true;
                // The lambda captures this pane, so a close request from the view model closes the
                // pane that shows it.
                content.ClosableBehavior.RequestClose += (sender, e) => pane.Close();
            }

            if (content.HasDisplayBehavior)
            {
                content.DisplayBehavior.DisplayService = this;
                // This runs on each change of the flag. When children exist, child 0 opens as a
                // modal child of this pane. When none remain, nothing is done here.
                content.DisplayBehavior.HasDisplayedChildrenChanged += (sender, e) =>
                {
                    IDisplayBehavior display = content.DisplayBehavior;
                    if (display.HasDisplayedChildren)
                    {
                        pane.OpenModalChild(display.GetChild(0) as ViewPane);
                    }
                };
            }

            if (callback != null)
            {
                // The callback receives the content and its pane. It is subscribed before the
                // disposing handler below, so it runs first in the Closed event.
                pane.Closed += (sender, e) => callback(content, pane);
            }

            if (args != null)
            {
                if (!string.IsNullOrEmpty(args.Template))
                {
                    pane.ContentTemplate = AppContainer.configWindow.TryFindResource(args.Template) as DataTemplate;
                }

                if (args.HasHorizontalAlignment)
                {
                    pane.HorizontalAlignment = args.HorizontalAlignment;
                }

                if (args.HasVerticalAlignment)
                {
                    pane.VerticalAlignment = args.VerticalAlignment;
                }

                if (!args.AutoPosition)
                {
                    // args.X and args.Y are in configWindow coordinates, so View's top-left in
                    // that window is subtracted. For example, View at (200, 50) and args at (300,
                    // 80) give offsets (100, 30).
                    Point configWindowTopLeft = View.TranslatePoint(new Point(0, 0), AppContainer.configWindow);

                    pane.XOffset = args.X - configWindowTopLeft.X;
                    pane.YOffset = args.Y - configWindowTopLeft.Y;
                    pane.UpdateLayout();                       // rerender for Measure/Arrange

                    // UpdateLayout comes first so the visibility check uses the new offsets. A
                    // pane under 40 percent visible, or with its top off screen, is centred with
                    // zero offsets instead.
                    if (pane.GetVisiblePercentage(View) < 40 || pane.IsTopOffScreen)           // correct position if dialog is out of view
                    {
                        pane.XOffset = 0;
                        pane.YOffset = 0;
                        pane.HorizontalAlignment = HorizontalAlignment.Center;
                        pane.VerticalAlignment = VerticalAlignment.Center;
                    }
                }

                if (!args.AutoSize)
                {
                    pane.Width = args.Width;
                    pane.Height = args.Height;
                }
            }

            // close extends closable behavior if present
            pane.Closed += (sender, e) =>
            {
                // IsOpen is cleared whenever the content has closable behavior, and the content is
                // disposed only if DisposeOnClose is set. Content without that behavior is always
                // disposed.
                if (content.HasClosableBehavior)
                {
                    content.ClosableBehavior.IsOpen = false;
                    if (content.ClosableBehavior.DisposeOnClose)
                    {
                        content.Dispose();
                    }
                }
                else
                {
                    content.Dispose();
                }
            };

            return pane;
        }

        /// <summary>
        /// Closes all open user-functoid panes with the specified functoid name
        /// </summary>
        /// <remarks>
        /// If no pane is open this a no-op.
        /// </remarks>
        public void CloseUserFunctoidPanes(string functoidName)
        {
            // The matches are closed only after both loops finish, so no pane is closed while the
            // pages' pane lists are still being enumerated.
            List<ViewPane> toClose = new List<ViewPane>();
            foreach (PanePage page in AllPages)
            {
                foreach (ViewPane openPane in page.OpenPanes)
                {
                    if (!(openPane.Content is IKeyContent relevantContent))
                    {
                        continue;
                    }

                    string[] content = relevantContent.GetKeyContent();
                    // Key content with fewer than two entries never matches. Entry 1 is compared
                    // with ordinal, case-sensitive equality, so keys such as {"a", "Sum"} match
                    // the functoid name "Sum".
                    if (content.Length >= 2 && content[1] == functoidName)
                    { 
                        toClose.Add(openPane);
                    }
                }
            }

            toClose.ForEach(pane => pane.Close());
        }

        #endregion

        #region Files/Project

        public static readonly Version LAYOUT_VERSION = new Version(3, 1);
        #endregion
    }
}
