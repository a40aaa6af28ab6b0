/*
 * Draws the network panel: a fixed cloud element followed by one SubnetView per Subnet, with at
 * most one selected subnet whose appliances are exposed for binding through ActiveAppliances.
 * Subnets come from three places: the machine's IPv4 interfaces in InitNew, a saved layout in
 * Import, or the settings dialog opened from the cloud. Every Subnet is built with the same object
 * and command factories created in the constructor. Select is the single place that changes the
 * selection and raises PropertyChanged. Collapse swaps the subnet list for a description of the
 * selected subnet, so a subnet must be selected first. Export writes the layout in the same
 * element and attribute shape that Import reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.Net.Sockets;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;
using System.Xml;

using SELLELIN.Tools;
using SELLELIN.valreNo.valreNoManager.Views;
using SELLELIN.valreNo.valreNoManager.ViewModels;
using SELLELIN.valreNo.valreNoManager.ManagerObjects;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Interaction logic for NetControl.xaml 
    /// </summary>
    public partial class NetControl : UserControl, System.ComponentModel.INotifyPropertyChanged, IXMLConvertable, IXMLExportable
    {
        #region Dependency Proporties

        /// <summary>
        /// Bubbling routed events raised by Collapse and Expand, so ancestor elements can react
        /// when the view switches.
        /// </summary>
        public static readonly RoutedEvent CollapsingEvent = EventManager.RegisterRoutedEvent(
            "Collapsing", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( NetControl ) );
        public static readonly RoutedEvent ExpandingEvent = EventManager.RegisterRoutedEvent(
            "Expanding", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( NetControl ) );
        /// <summary>
        /// Defaults to false. The setter is private, so only Collapse and Expand change it, which
        /// keeps it in step with the header being shown.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register(
            "IsCollapsed", typeof( bool ), typeof( NetControl ), new FrameworkPropertyMetadata( false ) );

        public bool IsCollapsed
        { 
            get { return (bool)GetValue( IsCollapsedProperty ); }
            private set { SetValue( IsCollapsedProperty, value ); }
        }

        #endregion

        public event RoutedEventHandler Collapsing
        {
            add { AddHandler( CollapsingEvent, value ); }
            remove { RemoveHandler( CollapsingEvent, value ); }
        }
        public event RoutedEventHandler Expanding
        {
            add { AddHandler( ExpandingEvent, value ); }
            remove { RemoveHandler( ExpandingEvent, value ); }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public NetControl()
        {
            InitializeComponent();

            // Both factories are passed to every Subnet this control creates, whether it comes
            // from interfaces, a layout or the dialog.
            factory = new ManagerObjects.MgrConfigObjectFactory();
            cmdFactory = new ManagerCommands.BrowseAppsCommandFactory( factory );
        }

        public void InitNew()
        {
            // Resets the panel to just the cloud element, which stays at index 0 of
            // subnets.Children; RemoveSubnet relies on real subnets starting at index 1.
            selectedSubnet = null;
            subnets.Children.Clear();
            subnets.Children.Add( netCloud );

            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach( NetworkInterface interf in interfaces )
            {
                // Each IPv4-capable interface contributes at most one subnet: the break leaves the
                // address loop after the first address that yields a valid Subnet, and the outer
                // loop moves on. Each new subnet is selected in turn, so the last one created ends
                // up selected.
                if( interf.Supports( NetworkInterfaceComponent.IPv4 ) )
                {
                    foreach( UnicastIPAddressInformation addrInfo in interf.GetIPProperties().UnicastAddresses )
                    {
                        if( addrInfo.IPv4Mask != null )
                        {
                            // an insanely evil way to check for empty IPAddress, 
                            // because IPAddress is very pure (no emptiness)
                            string strMask = addrInfo.IPv4Mask.ToString();
                            // Addresses with an all-zero mask are skipped because no network can
                            // be derived from them.
                            if( !string.IsNullOrEmpty( strMask ) && strMask != "0.0.0.0" )
                            {
                                // make a subnet out of it
                                byte[] maskbytes = addrInfo.IPv4Mask.GetAddressBytes();
                                byte[] ipbytes = addrInfo.Address.GetAddressBytes();
                                byte[] networkbytes = new byte[Math.Min( maskbytes.Length, ipbytes.Length )];
                                for( int i = 0; i < maskbytes.Length && i < ipbytes.Length; ++i )
                                {
                                    networkbytes[i] = (byte)( ipbytes[i] & maskbytes[i] );
                                }
                                IPAddress net = new IPAddress( networkbytes );

                                // If a Subnet fails validation or rejects its arguments, it is
                                // dropped silently and the next address on the same interface is
                                // tried.
                                try
                                {
                                    Subnet sn = new Subnet( this.Dispatcher, cmdFactory, factory );
                                    sn.SetMaskSubnet( strMask, net.ToString() );

                                    SubnetViewModel subnet = CreateSubnetControl( sn );
                                    Select( subnet );

                                    break;
                                }
                                catch( ValidationException )
                                { }
                                catch( ArgumentException )
                                { }
                            }
                        }
                    }
                }
            }
        }

        public void Import( XmlElement elem )
        {
            // Any exception while reading the layout falls back to InitNew, which clears the
            // subnets already added from it and rebuilds the panel from the local interfaces.
            try
            {
                // Each saved Subnet element becomes a view, in document order; if several are
                // marked IsSelected, the last one wins.
                foreach( XmlElement subnetElem in elem.SelectNodes( "Subnet" ) )
                {
                    Subnet sn = new Subnet( this.Dispatcher, subnetElem, cmdFactory, factory );
                    SubnetViewModel subnet = CreateSubnetControl( sn );

                    if( subnetElem.GetAttribute( "IsSelected" ) == "True" )
                    {
                        Select( subnet );
                    }
                }

                // Collapse runs only after the subnets are rebuilt, because it reads the selected
                // subnet.
                if( elem.GetAttribute( "Collapsed" ) == "True" )
                {
                    Collapse();
                }
            }
            catch( Exception )
            {
                // this should only happen if an invalid subnet is stored in the layout file
                InitNew();
            }
        }

        public XmlElement Export( XmlDocument doc )
        {
            XmlElement elem = doc.CreateElement( "Network" );

            // bool.ToString writes True or False, the exact text Import compares against.
            elem.SetAttribute( "Collapsed", IsCollapsed.ToString() );

            foreach( UIElement subnetElem in subnets.Children )
            {
                // The cloud element is not a SubnetView, so the cast filters it out and only real
                // subnets are written.
                SubnetView subnet = subnetElem as SubnetView;
                if( subnet != null )
                {
                    SubnetViewModel model = subnet.ViewModel;
                    if( model != null )
                    {
                        XmlElement subnetNode = model.Subnet.Export( doc );

                        // Marks the selected subnet so Import can restore the selection.
                        subnetNode.SetAttribute( "IsSelected", ( model == selectedSubnet ) ? "True" : "False" );

                        elem.AppendChild( subnetNode );
                    }
                }
            }

            return elem;
        }

        public void Shutdown()
        {
            // Disposes the Subnet behind every view still in the panel; the cast again skips the
            // cloud element.
            foreach( UIElement subnetElem in subnets.Children )
            {
                SubnetView subnet = subnetElem as SubnetView;
                if( subnet != null )
                {
                    if( subnet.ViewModel != null )
                    {
                        subnet.ViewModel.Subnet.Dispose();
                    }
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ApplianceImageViewModel> ActiveAppliances
        {
            get
            {
                // Null when nothing is selected, so bound views show no appliances.
                if( selectedSubnet != null )
                {
                    return selectedSubnet.Appliances;
                }
                else
                {
                    return null;
                }
            }
        }

        public Subnet SelectedSubnet
        {
            get
            {
                // Reads through selectedSubnet without a null check, so callers need a subnet to
                // be selected.
                return selectedSubnet.Subnet;
            }
        }

        #region Subnet Management

        // handles new subnet creation through the mouse
        private void Cloud_MouseUp( object sender, MouseButtonEventArgs e )
        {
            // create a temporary control with it
            SubnetSettingsControl control = new SubnetSettingsControl();
            // The new Subnet is added to the panel only if the dialog raises ChangesAccepted;
            // otherwise it is never attached.
            control.ChangesAccepted += NewSubnetCreated;

            Subnet net = new Subnet( this.Dispatcher, cmdFactory, factory );
            control.Subnet = net;

            App.MainWindow.OpenDialog( "Subnet Settings", control );
        }

        private void NewSubnetCreated( object sender, RoutedEventArgs e )
        {
            SubnetSettingsControl control = sender as SubnetSettingsControl;
            // Unsubscribes so this temporary control cannot add the subnet a second time, then
            // shows, selects and scans the new subnet.
            control.ChangesAccepted -= NewSubnetCreated;

            SubnetViewModel subnet = CreateSubnetControl( control.Subnet );
            Select( subnet );

            control.Subnet.ScanAsync();
        }

        private SubnetViewModel CreateSubnetControl( Subnet net )
        {
            SubnetViewModel model = new SubnetViewModel( net, App.MainWindow, this.Dispatcher );

            SubnetView view = new SubnetView();
            view.DataContext = model;
            view.MouseDoubleClick += new MouseButtonEventHandler( Subnet_DblClk );
            view.MouseUp += new MouseButtonEventHandler( Subnet_MouseUp );
            // All views share the SubnetMenu context menu, and its handlers find the clicked view
            // through the menu's PlacementTarget.
            view.ContextMenu = this.FindResource( "SubnetMenu" ) as ContextMenu;

            Storyboard sb = this.FindResource( "FadeIn" ) as Storyboard;
            if( sb != null )
            {
                // The view starts fully transparent so the FadeIn storyboard can animate it in; if
                // that resource is missing, the view appears at full opacity.
                view.Opacity = 0.0;
                sb.Begin( view );
            }

            // The view is appended after the cloud and any existing subnets, so panel order
            // matches creation order and the order Export writes.
            subnets.Children.Add( view );

            return model;
        }

        // selection code
        private void Subnet_MouseUp( object sender, MouseButtonEventArgs e )
        {
            if( e.ChangedButton == MouseButton.Left )
            {
                SubnetView subnetView = sender as SubnetView;
                if( subnetView != null )
                {
                    Select( subnetView.ViewModel );
                }
            }
        }

        public void Select( SubnetViewModel subnet )
        {
            // Selecting the current subnet again does nothing and raises no notification.
            if( selectedSubnet != subnet )
            {
                if( selectedSubnet != null )
                {
                    selectedSubnet.IsSelected = false;
                }
                this.selectedSubnet = subnet;
                if( subnet != null )
                {
                    subnet.IsSelected = true;
                }

                // Both properties derive from selectedSubnet, so both are announced together on
                // every change, including a change to null.
                if( PropertyChanged != null )
                {
                    this.PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( "ActiveAppliances" ) );
                    this.PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( "SelectedSubnet" ) );
                }
            }
        }

        private void Subnet_DblClk( object sender, MouseButtonEventArgs e )
        {
            SubnetView subnet = sender as SubnetView;

            SubnetSettingsControl control = new SubnetSettingsControl();
            control.Subnet = subnet.ViewModel.Subnet;
            control.ChangesAccepted += FinishSubnetEdit;

            App.MainWindow.OpenDialog( "Subnet Settings", control, false );
        }

        /// <summary>
        /// Runs after edits to an existing subnet are accepted: it unhooks itself from that dialog
        /// and starts a new scan of the subnet.
        /// </summary>
        private void FinishSubnetEdit( object sender, RoutedEventArgs e )
        {
            ( sender as SubnetSettingsControl ).ChangesAccepted -= FinishSubnetEdit;
            ( sender as SubnetSettingsControl ).Subnet.ScanAsync();
        }

        private void RemoveSubnet( object sender, RoutedEventArgs e )
        {
            MenuItem item = sender as MenuItem;
            ContextMenu menu = item.Parent as ContextMenu;
            SubnetView viewItem = menu.PlacementTarget as SubnetView;

            // The view is removed before a new selection is chosen, so Children[1] is then the
            // first remaining subnet after the cloud at index 0. For example, [cloud, A, B] with A
            // selected becomes [cloud, B] and B is selected, while [cloud, A] becomes [cloud] and
            // the selection is cleared.
            subnets.Children.Remove( viewItem );

            SubnetViewModel model = viewItem.ViewModel;
            if( model != null && model.IsSelected )
            {
                if( subnets.Children.Count > 1 )
                {
                    SubnetView newSelection = subnets.Children[1] as SubnetView;
                    Select( newSelection != null ? newSelection.ViewModel : null );
                }
                else
                {
                    Select( null );
                }
            }

            // The view model is disposed last, after any change of selection has been made.
            model.Dispose();
        }

        /// <summary>
        /// Scans the subnet whose view the shared context menu was opened on.
        /// </summary>
        private void ScanSubnet( object sender, RoutedEventArgs e )
        {
            MenuItem item = sender as MenuItem;
            ContextMenu menu = item.Parent as ContextMenu;
            SubnetView viewItem = menu.PlacementTarget as SubnetView;

            viewItem.ViewModel.Subnet.ScanAsync();
        }

        /// <summary>
        /// Stops a running scan on the subnet under the context menu.
        /// </summary>
        private void CancelScanSubnet( object sender, RoutedEventArgs e )
        {
            MenuItem item = sender as MenuItem;
            ContextMenu menu = item.Parent as ContextMenu;
            SubnetView viewItem = menu.PlacementTarget as SubnetView;
            Subnet subnet = viewItem.ViewModel.Subnet;

            if( subnet != null )
            {
                subnet.AbortScan();
            }
        }

        /// <summary>
        /// Opens the settings dialog for the subnet under the context menu without hooking
        /// ChangesAccepted, so no rescan follows.
        /// </summary>
        private void ShowSubnetProperties( object sender, RoutedEventArgs e )
        {
            MenuItem item = sender as MenuItem;
            ContextMenu menu = item.Parent as ContextMenu;
            SubnetView viewItem = menu.PlacementTarget as SubnetView;

            SubnetSettingsControl control = new SubnetSettingsControl();
            control.Subnet = viewItem.ViewModel.Subnet;

            App.MainWindow.OpenDialog(
                "Subnet Settings", control );
        }

        // view expanding/collapsing code
        void CollapseNetworkView( object sender, MouseButtonEventArgs e )
        {
            // Collapsing needs a selected subnet to describe, so the click is ignored when there
            // is none.
            if( e.ChangedButton == MouseButton.Left && selectedSubnet != null )
            {
                Collapse();
            }
        }

        void ExpandNetworkView( object sender, MouseButtonEventArgs e )
        {
            if( e.ChangedButton == MouseButton.Left )
            {
                Expand();
            }
        }

        public void Collapse()
        {
            // Reads the selected subnet, so a selection must exist before this is called; the
            // click and menu handlers check for one.
            Subnet n = selectedSubnet.Subnet;

            // The NetDescription resource is bound to the selected Subnet and replaces the normal
            // header while the subnet list is hidden.
            FrameworkElement template = this.FindResource( "NetDescription" ) as FrameworkElement;
            template.DataContext = n;

            Header.Child = template;

            subnets.Visibility = Visibility.Collapsed;

            IsCollapsed = true;

            // Raised after IsCollapsed is set, so handlers see the new state.
            this.RaiseEvent( new RoutedEventArgs( CollapsingEvent, this ) );
        }

        public void Expand()
        {
            // Puts back the NetHeader element that Collapse replaced.
            Header.Child = NetHeader;

            // show the subnets
            subnets.Visibility = Visibility.Visible;

            IsCollapsed = false;

            this.RaiseEvent( new RoutedEventArgs( ExpandingEvent, this ) );
        }

        private void NetDescription_Clicked( object sender, MouseButtonEventArgs e )
        {
            // A ClickCount above 1 limits this to double clicks.
            if( e.ChangedButton == MouseButton.Left && e.ClickCount > 1 )
            {
                // show the properties for the current network
                SubnetViewModel viewModel = selectedSubnet;

                SubnetSettingsControl control = new SubnetSettingsControl();
                control.Subnet = viewModel.Subnet;

                App.MainWindow.OpenDialog(
                    "Subnet Settings", control );
            }
        }

        void ShowProperties( object sender, RoutedEventArgs e )
        {
            // Without a selection there are no properties to show.
            if( selectedSubnet == null )
            {
                return;
            }

            // show the properties for the current network
            SubnetViewModel viewModel = selectedSubnet;

            SubnetSettingsControl control = new SubnetSettingsControl();
            control.Subnet = viewModel.Subnet;

            App.MainWindow.OpenDialog(
                "Subnet Settings", control );
        }

        void collapseExpandItem_Click( object sender, RoutedEventArgs e )
        {
            // Expanding always works; collapsing happens only when a subnet is selected.
            if( IsCollapsed )
            {
                Expand();
            }
            else if( selectedSubnet != null )
            {
                Collapse();
            }
        }

        /// <summary>
        /// Two overloads let the same scan be wired both to a mouse event and to a routed event
        /// such as a menu click.
        /// </summary>
        void ScanSelectedSubnet( object sender, MouseButtonEventArgs e )
        {
            if( selectedSubnet != null )
            {
                selectedSubnet.Subnet.ScanAsync();
            }
        }

        void ScanSelectedSubnet( object sender, RoutedEventArgs e )
        {
            if( selectedSubnet != null )
            {
                selectedSubnet.Subnet.ScanAsync();
            }
        }

        #endregion

        /// <summary>
        /// The one selected view model, or null; it is changed only through Select.
        /// </summary>
        SubnetViewModel selectedSubnet;

        /// <summary>
        /// Passed to every Subnet this control creates.
        /// </summary>
        IConfigObjectFactory factory;
        ICommandFactory cmdFactory;
    }
}
