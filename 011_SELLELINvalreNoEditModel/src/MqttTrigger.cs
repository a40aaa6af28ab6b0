/*
 * Holds the settings of an MQTT subscription trigger that belongs to an MQTT adapter, and moves
 * them to and from XML. The parent-only constructor fills in defaults. It takes the client ID and
 * subscribe topic from the adapter's device ID when the adapter is Azure-bound, and otherwise
 * makes a random client ID. The XML constructor reads ClientID and SubscribeTopic from the trigger
 * element, and the connection and Lwt options from a Message child. Export writes that same layout
 * back. Clone builds a trigger with fresh defaults and then lets CopySettings overwrite every MQTT
 * field.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel;

public class MqttTrigger : Trigger
{
  #region PRIVATE VARIABLES
  private string clientID;
  private string subscribeTopic;

  private int keepAliveInterval; // Integer >= 0
  /// <summary>
  /// Only the QualityOfService setter and CopySettings write this field.
  /// </summary>
  private int qualityOfService; // 0-2
  private bool enableRetained;
  private bool cleanSession;
  private int maxInflight; // Integer >= 10

  private bool enableLwt;
  private int lwtQos; // 0-2
  private bool enableLwtRetained;
  private string will;
  private string testament;
  #endregion

  #region OVERRIDES
  /// <summary>
  /// Every MQTT trigger reports the Application adapter type, whatever its settings.
  /// </summary>
  public override AdapterType GetAdapterType()
  {
    return AdapterType.Application;
  }
  #endregion

  #region PUBLIC ACCESSORS
  public string ClientID { get => clientID; set => clientID = value; }
  public string SubscribeTopic { get => subscribeTopic; set => subscribeTopic = value; }
  public int KeepAliveInterval { get => keepAliveInterval; set => keepAliveInterval = value; }
  /// <summary>
  /// Out-of-range values are dropped without error and the previous value stays. For example,
  /// setting 3 after 1 leaves 1.
  /// </summary>
  public int QualityOfService { get => qualityOfService; set { if (value >= 0 && value <= 2) { qualityOfService = value; } } }
  public bool EnableRetained { get => enableRetained; set => enableRetained = value; }
  public bool CleanSession { get => cleanSession; set => cleanSession = value; }
  public int MaxInflight { get => maxInflight; set => maxInflight = value; }

  public bool EnableLwt { get => enableLwt; set => enableLwt = value; }
  /// <summary>
  /// Uses the same 0-2 rule as QualityOfService: a rejected value leaves lwtQos unchanged.
  /// </summary>
  public int LwtQos { get => lwtQos; set { if (value >= 0 && value <= 2) { lwtQos = value; } } }
  public bool EnableLwtRetained { get => enableLwtRetained; set => enableLwtRetained = value; }
  public string Will { get => will; set => will = value; }
  public string Testament { get => testament; set => testament = value; }
  #endregion

  #region OVERRIDES
  /// <summary>
  /// This string matches the Type attribute that Export writes.
  /// </summary>
  public override string GetTriggerType()
  {
    return "MqttTrigger";
  }
  #endregion

  #region CONSTRUCTORS
  public MqttTrigger(Adapter parent) : base(parent)
  {
    // The defaults below depend on the adapter's CloudIoT, HostStr and DeviceID, which are read
    // through this cast.
    var mqttAdapter = parent as MqttAdapter;
    // Stays false unless the Azure device-based defaults were applied, so the random fallback runs
    // only in that case.
    var bDone = false;

    // Set the default values, if there are none
    if ((mqttAdapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_MICROSOFT_AZURE))
      || ((mqttAdapter.CloudIoT.Equals(MqttAdapter.CLOUD_IOT_NONE))
        && (mqttAdapter.HostStr.EndsWith(MqttAdapter.AZURE_HOSTNAME_POSTFIX))))
    {
      // Reached for an adapter marked Azure, or for one marked with no cloud whose host ends in
      // the Azure host suffix. A device ID is still required. For example, DeviceID dev1 gives
      // ClientID dev1 and topic devices/dev1/messages/devicebound/#.
      if (!string.IsNullOrEmpty(mqttAdapter.DeviceID))
      {
        ClientID = mqttAdapter.DeviceID;
        SubscribeTopic = $"devices/{mqttAdapter.DeviceID}/messages/devicebound/#";
        bDone = true;
      }
    }

    if (!bDone)
    {
      // Guid text has 36 characters including four hyphens. Removing the hyphens leaves 32 hex
      // digits after the prefix, so each new trigger gets its own client ID.
      var uniqueClientId = Guid.NewGuid().ToString();
      uniqueClientId = uniqueClientId.Replace("-", "");

      ClientID = $"UniqueTriggerClientId_{uniqueClientId}";
      SubscribeTopic = "mqtt/subscribeTopic/name";
    }

    // These are the same defaults the XML constructor uses when the element has no Message child.
    KeepAliveInterval = 60;
    QualityOfService = 0;
    EnableRetained = false;
    CleanSession = true;
    MaxInflight = 20;

    EnableLwt = false;
    LwtQos = 0;
    EnableLwtRetained = false;
    Will = "";
    Testament = "";
  }

  public MqttTrigger(Adapter parent, XmlElement elem, IConfigObjectFactory factory) : base(parent, elem, factory)
  {
    // Get the mqtt trigger attributes
    var clientID = elem.GetAttribute("ClientID");
    // GetAttribute returns an empty string for a missing attribute, so an absent ClientID and an
    // empty one both lead to a generated ID.
    if (!string.IsNullOrEmpty(clientID))
    {
      ClientID = clientID;
    }
    else
    {
      var uniqueClientId = Guid.NewGuid().ToString();
      uniqueClientId = uniqueClientId.Replace("-", "");
      // The prefix here differs from the UniqueTriggerClientId_ prefix used by the parent-only
      // constructor.
      ClientID = $"UniqueEndpointClientId_{uniqueClientId}";
    }

    var subscribeTopic = elem.GetAttribute("SubscribeTopic");
    if (!string.IsNullOrEmpty(subscribeTopic))
    {
      SubscribeTopic = subscribeTopic;
    }
    else
    {
      // Unlike the parent-only constructor, no Azure device-based topic is derived here.
      SubscribeTopic = "mqtt/subscribeTopic/name";
    }

    // Get the mqtt trigger message most used fields
    var messageElem = elem.SelectSingleNode("Message") as XmlElement;
    if (messageElem != null)
    {
      // Preset so that a missing or unparsable attribute below leaves these three at their
      // defaults.
      KeepAliveInterval = 60;
      CleanSession = true;
      MaxInflight = 20;

      // If TryParse fails it writes 0 or false to the local; the property is assigned only on
      // success, so it keeps the default set above. For example, an unparsable KeepAliveInterval
      // leaves 60.
      var keepAliveInterval = 60;
      if (int.TryParse(messageElem.GetAttribute("KeepAliveInterval"), out keepAliveInterval))
      {
        KeepAliveInterval = keepAliveInterval;
      }

      var qualityOfService = 0;
      // A value that parses but lies outside 0-2, such as 5, is still dropped by the setter, so
      // the property keeps its earlier value.
      if (int.TryParse(messageElem.GetAttribute("QualityOfService"), out qualityOfService))
      {
        QualityOfService = qualityOfService;
      }

      var enableRetained = false;
      // bool.TryParse accepts True or False in any letter case, which covers what Export writes.
      if (bool.TryParse(messageElem.GetAttribute("EnableRetained"), out enableRetained))
      {
        EnableRetained = enableRetained;
      }

      var cleanSession = true;
      if (bool.TryParse(messageElem.GetAttribute("CleanSession"), out cleanSession))
      {
        CleanSession = cleanSession;
      }

      var maxInflight = 20;
      if (int.TryParse(messageElem.GetAttribute("MaxInflight"), out maxInflight))
      {
        MaxInflight = maxInflight;
      }

      var enableLwt = false;
      if (bool.TryParse(messageElem.GetAttribute("EnableLwt"), out enableLwt))
      {
        EnableLwt = enableLwt;
      }

      var lwtQos = 0;
      if (int.TryParse(messageElem.GetAttribute("LwtQos"), out lwtQos))
      {
        LwtQos = lwtQos;
      }

      var enableLwtRetained = false;
      if (bool.TryParse(messageElem.GetAttribute("EnableLwtRetained"), out enableLwtRetained))
      {
        EnableLwtRetained = enableLwtRetained;
      }

      // Copied as given. A missing attribute yields an empty string, the same as the default.
      Will = messageElem.GetAttribute("Will");
      Testament = messageElem.GetAttribute("Testament");
    }
    else
    {
      // Without a Message child, every connection and Lwt option gets its default.
      KeepAliveInterval = 60;
      QualityOfService = 0;
      EnableRetained = false;
      CleanSession = true;
      MaxInflight = 20;

      EnableLwt = false;
      LwtQos = 0;
      EnableLwtRetained = false;
      Will = "";
      Testament = "";
    }
  }
  #endregion

  /// <summary>
  /// Puts Type, ClientID and SubscribeTopic on the base element and every other option on a Message
  /// child, the layout the XML constructor reads.
  /// </summary>
  public override XmlElement Export(string elemName, XmlDocument doc)
  {
    // Get the base xml trigger element
    var elem = base.Export(elemName, doc);

    // Add mqtt-trigger (non-message) attributes
    elem.SetAttribute("Type", "MqttTrigger");
    elem.SetAttribute("ClientID", clientID);
    elem.SetAttribute("SubscribeTopic", subscribeTopic);

    // Create a message child element and add attributes
    var messageElem = doc.CreateElement("Message");
    // Integers are written with invariant-culture formatting, and booleans through ToString as
    // True or False.
    messageElem.SetAttribute("KeepAliveInterval", KeepAliveInterval.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
    messageElem.SetAttribute("QualityOfService", QualityOfService.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
    messageElem.SetAttribute("EnableRetained", EnableRetained.ToString());
    messageElem.SetAttribute("CleanSession", CleanSession.ToString());
    messageElem.SetAttribute("MaxInflight", MaxInflight.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
    messageElem.SetAttribute("EnableLwt", EnableLwt.ToString());
    messageElem.SetAttribute("LwtQos", LwtQos.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
    messageElem.SetAttribute("EnableLwtRetained", EnableLwtRetained.ToString());
    messageElem.SetAttribute("Will", Will);
    messageElem.SetAttribute("Testament", Testament);

    // Add the message child element to this element
    elem.AppendChild(messageElem);

    // Return the final element
    return elem;
  }
  /// <summary>
  /// The new trigger first gets fresh defaults, possibly with a new random client ID. CopySettings
  /// then replaces them all, so the clone ends up with this trigger's client ID and topic.
  /// </summary>
  public override object Clone()
  {
    var newTrigger = new MqttTrigger(this.Adapter);
    newTrigger.CopySettings(this);
    return newTrigger;
  }

  /// <summary>
  /// Writes the backing fields directly, so no setter runs. The direct cast throws
  /// InvalidCastException if the trigger is not an MqttTrigger.
  /// </summary>
  public override void CopySettings(Trigger trigger)
  {
    // Copy the base properties and the MQTT properties
    base.CopySettings(trigger);

    var azureTrigger = (MqttTrigger)trigger;
    this.clientID = azureTrigger.clientID;
    this.subscribeTopic = azureTrigger.subscribeTopic;
    this.keepAliveInterval = azureTrigger.keepAliveInterval;
    this.qualityOfService = azureTrigger.qualityOfService;
    this.enableRetained = azureTrigger.enableRetained;
    this.cleanSession = azureTrigger.cleanSession;
    this.maxInflight = azureTrigger.maxInflight;
    this.enableLwt = azureTrigger.enableLwt;
    this.lwtQos = azureTrigger.lwtQos;
    this.enableLwtRetained = azureTrigger.enableLwtRetained;
    this.will = azureTrigger.will;
    this.testament = azureTrigger.testament;
  }

  /// <summary>
  /// Only ASCII, XML and JSON schemas are accepted; every other SchemaType falls through to false.
  /// </summary>
  public override bool IsSchemaTypeCompatible(SchemaType schemaType)
  {
    switch (schemaType)
    {
      case SchemaType.ASCII:
      case SchemaType.XML:
      case SchemaType.JSON: return true;
    }

    return false;
  }
}
