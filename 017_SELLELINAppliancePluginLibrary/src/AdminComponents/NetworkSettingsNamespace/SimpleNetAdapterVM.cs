#region

using System.Linq;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.CommBase;

#endregion

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace {
  /// <summary>
  /// ViewModel for the simple version of the ObjectEditControl of a NetworkAdapterSettings object
  /// </summary>
  /// <threadsafety static="false" instance="false"/>
  public class SimpleNetAdapterVM : ViewModelBase {
    /// <summary>
    /// Backing settings object; Restore reads it and the parameterless SaveSettings writes it back.
    /// </summary>
    private NetworkAdapterSettings m_curSettings;

    private string m_simpleIP;
    private string m_simpleSubnet;
    private string m_simpleGateway;

    private bool m_useDHCP;

    private bool m_useDHCPForDNS;
    private string m_simpleDNS;
    private bool m_showSuffix;
    private string m_dnsSuffix;

    private bool m_showWins;
    private bool m_winsEnabled;
    private string m_simpleWINS;

    private GatewayEntry m_oldGateway;

    public SimpleNetAdapterVM( NetworkAdapterSettings settings ) {
      m_curSettings = settings;
      EditBehavior = new DataEditBehavior( this );
      ValidationBehavior = new ValidationBehavior( this );
      ValidationBehavior.RegisterValidation( "SimpleIPAddress", ValidateSimpleIP );
      ValidationBehavior.RegisterValidation( "SimpleSubnetMask", ValidateSimpleSubnet );
      ValidationBehavior.RegisterValidation( "SimpleGateway", ValidateSimpleGateway );
      ValidationBehavior.RegisterValidation( "SimpleDNSAddress", ValidateSimpleDNS );
      ValidationBehavior.RegisterValidation( "SimpleWINS", ValidateSimpleWINS );
      RestoreSettings();
    }

    /// <summary>
    /// Get or set the Simple IP address.
    /// </summary>
    public string SimpleIPAddress {
      get { return m_simpleIP; }
      set {
        if ( this.m_simpleIP != value ) {
          m_simpleIP = value;
          OnPropertyChanged( "SimpleIPAddress" );
        }
      }
    }

    /// <summary>
    /// Get or set the Simple SubnetMask.
    /// </summary>
    public string SimpleSubnetMask {
      get { return m_simpleSubnet; }
      set {
        if ( this.m_simpleSubnet != value ) {
          m_simpleSubnet = value;
          OnPropertyChanged( "SimpleSubnetMask" );
        }
      }
    }

    /// <summary>
    /// Get or set the Simple Default Gateway address
    /// </summary>
    public string SimpleGateway {
      get { return m_simpleGateway; }
      set {
        if ( this.m_simpleGateway != value ) {
          m_simpleGateway = value;
          // "..." is taken as an empty address (four empty octets) and stored as null, so
          // validation and save skip the gateway.
          if ( m_simpleGateway == "..." )
            m_simpleGateway = null;
          OnPropertyChanged( "SimpleGateway" );
        }
      }
    }

    /// <summary>
    /// Returns whether the current settings were DHCP.
    /// This is used to determine whether to add the placehodler or not.
    /// </summary>
    public bool WasDHCP {
      get { return m_curSettings.EnableDHCP; }
    }

    /// <summary>
    /// Returns whether the current settings were DHCP for DNS.
    /// This is used to determine whether to add the placehodler or not.
    /// </summary>
    public bool WasEnableDHCPForDNS {
      get { return m_curSettings.EnableDHCPForDNS; }
    }


    /// <summary>
    /// Get or set the EnableDHCP boolean.
    /// </summary>
    public bool UseDHCP {
      get { return m_useDHCP; }
      set {
        if ( this.m_useDHCP != value ) {
          m_useDHCP = value;
          // Switching to a fixed address also forces DNS to static, since DHCP for DNS needs a
          // DHCP address.
          if ( UseStaticIP )
            UseDHCPForDNS = false;

          // Notification order differs by direction; the property that becomes true is raised
          // last, which bound views may rely on.
          if ( m_useDHCP ) {
            OnPropertyChanged( "UseStaticIP" );
            OnPropertyChanged( "UseDHCP" );
          } else {
            OnPropertyChanged( "UseDHCP" );
            OnPropertyChanged( "UseStaticIP" );
          }
        }
      }
    }

    /// <summary>
    /// Get or set the EnableDHCP boolean (inverse of UseDHCP).
    /// </summary>
    public bool UseStaticIP {
      get { return !UseDHCP; }
      set {
        UseDHCP = !value;
      }
    }

    /// <summary>
    /// Get or set the EnableDHCPForDNS boolean.
    /// </summary>
    public bool UseDHCPForDNS {
      get { return m_useDHCPForDNS; }
      set {
        if ( this.m_useDHCPForDNS != value ) {
          m_useDHCPForDNS = value;
          // Same ordering rule as UseDHCP: the property that becomes true is raised last.
          if ( m_useDHCPForDNS ) {
            OnPropertyChanged( "IsDNSStatic" );
            OnPropertyChanged( "UseDHCPForDNS" );
          } else {
            OnPropertyChanged( "UseDHCPForDNS" );
            OnPropertyChanged( "IsDNSStatic" );
          }
        }
      }
    }

    /// <summary>
    /// Get or set the IsDNSStatic boolean (inverse of UseDHCPForDNS).
    /// </summary>
    public bool IsDNSStatic {
      get { return !UseDHCPForDNS; }
      set {
        UseDHCPForDNS = !value;
      }
    }

    /// <summary>
    /// Get or set the Simple DNS address.
    /// </summary>
    public string SimpleDNSAddress {
      get { return m_simpleDNS; }
      set {
        if ( this.m_simpleDNS != value ) {
          m_simpleDNS = value;
          // Same empty-address rule as SimpleGateway: "..." becomes null.
          if ( m_simpleDNS == "..." )
            m_simpleDNS = null;
          OnPropertyChanged( "SimpleDNSAddress" );
        }
      }
    }

    /// <summary>
    /// Get or set the ability to show the DNSSuffix.
    /// </summary>
    public bool ShowDNSSuffix {
      get { return m_showSuffix; }
      set {
        if ( this.m_showSuffix != value ) {
          m_showSuffix = value;
          OnPropertyChanged( "ShowDNSSuffix" );
        }
      }
    }

    /// <summary>
    /// Get or set the DNS Suffix.
    /// </summary>
    public string DNSSuffix {
      get { return m_dnsSuffix; }
      set {
        if ( this.m_dnsSuffix != value ) {
          m_dnsSuffix = value;
          OnPropertyChanged( "DNSSuffix" );
        }
      }
    }

    /// <summary>
    /// Get or set the whether WINS is to be shown.
    /// </summary>
    public bool ShowWINS {
      get { return m_showWins; }
      set {
        if ( this.m_showWins != value ) {
          m_showWins = value;
          OnPropertyChanged( "ShowWINS" );
        }
      }
    }

    /// <summary>
    /// Get or set whether WINS Address is enabled.
    /// </summary>
    public bool IsWINSEnabled {
      get { return m_winsEnabled; }
      set {
        if ( this.m_winsEnabled != value ) {
          m_winsEnabled = value;
          OnPropertyChanged( "IsWINSEnabled" );
        }
      }
    }

    /// <summary>
    /// Get or set the Simple WINS value
    /// </summary>
    public string SimpleWINS {
      get { return m_simpleWINS; }
      set {
        if ( this.m_simpleWINS != value ) {
          m_simpleWINS = value;
          OnPropertyChanged( "SimpleWINS" );
        }
      }
    }

    //Observer functions
    public static string ValidateSimpleIP( ViewModelBase vmBase ) {
      // Validators are static and cast the base view model; a different view model type would make
      // vm null.
      var vm = vmBase as SimpleNetAdapterVM;

      //Enable checking if there is no dhcp
      if ( vm.UseStaticIP ) {
        string mResult = IPValidator.Validate( vm.SimpleIPAddress );
        if ( mResult != null )
          return string.Format( "IP Address: {0}", mResult );
        return null;
      }
      return null;
    }

    public static string ValidateSimpleSubnet( ViewModelBase vmBase ) {
      var vm = vmBase as SimpleNetAdapterVM;

      //Enable checking if there is no dhcp
      if ( vm.UseStaticIP ) {
        string mResult = IPValidator.Validate( vm.SimpleSubnetMask );
        if ( mResult != null )
          return string.Format( "Subnet Mask: {0}", mResult );
        return null;
      }
      return null;
    }

    public static string ValidateSimpleGateway( ViewModelBase vmBase ) {
      var vm = vmBase as SimpleNetAdapterVM;

      //Enable checking if there is no dhcp
      if ( vm.UseStaticIP ) {
        // Gateway is optional: null or empty passes, while a fixed IP and mask must be valid.
        if ( string.IsNullOrEmpty( vm.SimpleGateway ) )
          return null;

        string mResult = IPValidator.Validate( vm.SimpleGateway );
        if ( mResult != null )
          return string.Format( "Default Gateway: {0}", mResult );
        return null;
      }
      return null;
    }

    public static string ValidateSimpleDNS( ViewModelBase vmBase ) {
      var vm = vmBase as SimpleNetAdapterVM;

      //Enable checking if there is no dhcp
      if ( !vm.UseDHCPForDNS ) {
        // Name server is optional and is checked whenever DNS is static, even when the address is
        // a fixed one.
        if ( string.IsNullOrEmpty( vm.SimpleDNSAddress ) )
          return null;

        string mResult = IPValidator.Validate( vm.SimpleDNSAddress );
        if ( mResult != null )
          return string.Format( "DNS Server: {0}", mResult );
        return null;
      }
      return null;
    }

    /// <summary>
    /// WINS is checked only while enabled; once enabled, an empty value goes to IPValidator like
    /// any other.
    /// </summary>
    public static string ValidateSimpleWINS( ViewModelBase vmBase ) {
      var vm = vmBase as SimpleNetAdapterVM;

      //Enable checking if WINS is enabled
      if ( vm.IsWINSEnabled ) {
        string mResult = IPValidator.Validate( vm.SimpleWINS );
        if ( mResult != null )
          return string.Format( "WINS Server: {0}", mResult );
        return null;
      }
      return null;
    }

    // cancel function, restores settings
    private bool OnCancelEdit() {
      RestoreSettings();
      return true;
    }

    // endedit function, saves settings
    private bool OnEndEdit() {

      // Clears address fields only when the adapter switches from fixed to DHCP; an adapter that
      // was already DHCP keeps whatever values it held.
      if ( !WasDHCP && UseDHCP ) {
        SimpleIPAddress = null;
        SimpleSubnetMask = null;
      }
      // Same for the name server: a typed server is dropped only on a switch to DHCP for DNS,
      // before SaveSettings reads the fields.
      if ( !WasEnableDHCPForDNS && UseDHCPForDNS ) {
        SimpleDNSAddress = null;
      }

      SaveSettings();
      return true;
    }

    #region Public

    /// <summary>
    /// Save the settings using the current settings in the ViewModel.
    /// </summary>
    public void SaveSettings() {
      SaveSettings( m_curSettings );
    }

    /// <summary>
    /// Save the settings in the parameter NetworkAdapterSettings object based on the vm settings.
    /// </summary>
    /// <param name="settings">object to save into</param>
    public void SaveSettings( NetworkAdapterSettings settings ) {
      // Every list on the target is cleared and rebuilt from the view model, so any second IP,
      // gateway or search-path entry in settings is lost on save.
      settings.EnableDHCP = UseDHCP;
      settings.EnableDHCPForDNS = UseDHCPForDNS;
      settings.DNSDomain = DNSSuffix;
      settings.IPEntries.Clear();
      settings.DNSSearchPath.Clear();
      settings.GatewayEntries.Clear();

      // With a fixed address, one IP entry is always added, even when the address or mask is null
      // or empty.
      if ( !UseDHCP ) {
        settings.IPEntries.Add( new IPEntry( SimpleIPAddress, SimpleSubnetMask ) );
      }

      if ( !UseDHCPForDNS && !string.IsNullOrEmpty( SimpleDNSAddress ) ) {
        settings.DNSSearchPath.Add( SimpleDNSAddress );
      }

      // Gateway is saved whatever the DHCP mode, with metric 0; null or empty saves no gateway
      // entry.
      if ( !string.IsNullOrEmpty( SimpleGateway ) ) {
        settings.GatewayEntries.Add( new GatewayEntry( SimpleGateway, 0 ) );
      }
      // An empty WINS string is stored as null, so restoring it leaves IsWINSEnabled false.
      settings.WINSPrimaryServer = string.IsNullOrEmpty( SimpleWINS ) ? null : SimpleWINS;
    }

    /// <summary>
    /// Restore the settings from the current settings in the current VM.
    /// </summary>
    public void RestoreSettings() {
      // UseDHCP goes first because its setter may reset UseDHCPForDNS; restoring DNS mode after
      // keeps the stored value.
      UseDHCP = m_curSettings.EnableDHCP;
      UseDHCPForDNS = m_curSettings.EnableDHCPForDNS;
      IPEntry oldIP = m_curSettings.IPEntries.FirstOrDefault();
      if ( oldIP != null ) {
        SimpleIPAddress = oldIP.IPAddress;
        SimpleSubnetMask = oldIP.SubnetMask;
      } else {
        SimpleIPAddress = null;
        SimpleSubnetMask = null;
      }

      // First gateway is kept in a field as well as copied to SimpleGateway.
      m_oldGateway = m_curSettings.GatewayEntries.FirstOrDefault();
      if ( m_oldGateway != null ) {
        SimpleGateway = m_oldGateway.Gateway;
      } else {
        SimpleGateway = null;
      }

      SimpleDNSAddress = m_curSettings.DNSSearchPath.FirstOrDefault();
      DNSSuffix = m_curSettings.DNSDomain;

      SimpleWINS = m_curSettings.WINSPrimaryServer;
      // WINS counts as enabled exactly when a primary server is stored.
      IsWINSEnabled = !string.IsNullOrEmpty( SimpleWINS );
    }

    #endregion
  }
}
