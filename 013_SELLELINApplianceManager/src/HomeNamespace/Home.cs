/*
 * Keeps the appliance list, persists it through the serializer, and runs two timers that keep
 * connections alive. Init loads saved appliances and starts connecting each. StartHeartbeat then
 * pings each connected appliance every 30 seconds and, every ConnectDelay, starts a connect on
 * disconnected ones. The list is shared with the timer threads, so changes take its lock and the
 * callbacks work on copies; Dispose stops the timers, saves or clears the records, and disposes
 * each appliance.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Linq;

using SELLELIN.ApplianceManager.ApplianceNamespace;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using System.Threading;
#endregion NameSpaces

namespace SELLELIN.ApplianceManager.HomeNamespace {
  public class Home
     : IApplianceManager, IDisposable {
    static public readonly TimeSpan HEARTBEAT_DURATION = TimeSpan.FromSeconds(30);
    private System.Threading.Timer m_heartbeatTimer;
    private System.Threading.Timer m_connectTimer;
    private TimeSpan m_connectDelay;
    public void Init()
    {
      IEnumerable<Appliance> appliances = ServicesContainer.Serializer.LoadAll<Appliance>(HomeNavTarget.SerializationCategory, null);
      appliances.ForEach(app => app.Connect.Start());
      // Filled under the list lock because the timer callbacks copy the list from thread-pool
      // threads.
      lock (m_appliances) m_appliances.AddAll(appliances);
    }
    #region IApplianceManager Members
    public TimeSpan ConnectDelay {
      get { return m_connectDelay; }
      set {
        if (m_connectDelay != value) {
          m_connectDelay = value;
          if (Heartbeat) {
            // A due time of 0 fires OnConnect at once and then at the new period; while the
            // heartbeat is off, the new delay only takes effect at the next StartHeartbeat.
            m_connectTimer.Change(0, m_connectDelay.TotalMilliseconds.RoundToInt());
          }
        }
      }
    }
    public bool Heartbeat {
      get { return m_heartbeat; }
      set {
        if (m_heartbeat != value) {
          if (value) {
            StartHeartbeat();
          } else {
            StopHeartbeat();
          }
        }
      }
    }
    public void StartHeartbeat() {
      // The guard stops a second start from creating extra timers; if ConnectDelay is still zero,
      // the connect timer fires once immediately and does not repeat.
      if (Heartbeat) return;
      m_heartbeat = true;
      m_heartbeatTimer = new System.Threading.Timer(OnHeartbeat, null, HEARTBEAT_DURATION, HEARTBEAT_DURATION);
      m_connectTimer = new System.Threading.Timer(OnConnect, null, ConnectDelay, ConnectDelay);
    }
    public void StopHeartbeat() {
      if (!Heartbeat) return;
      m_heartbeat = false;
      m_heartbeatTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
      m_heartbeatTimer.Dispose();
      m_heartbeatTimer = null;
      m_connectTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
      m_connectTimer.Dispose();
      m_connectTimer = null;
    }
    #endregion
    #region heartbeat members
    bool m_heartbeat;
    private void OnHeartbeat(Object state) {
      // Runs on a thread-pool thread while the UI may change the same collection, so it enumerates
      // a copy taken under the list lock.
      IAppliance[] snapshot;
      lock (m_appliances) snapshot = m_appliances.ToArray();
      var apps = snapshot.Where(app => !app.IsDisconnected);
      apps.ForEach(app =>{app.Heartbeat();});
    }
    private void OnConnect(Object state) {
      IAppliance[] snapshot;
      lock (m_appliances) snapshot = m_appliances.ToArray();
      // Skips appliances whose Reconnect is running, so a tick does not start a second connect
      // beside it.
      var apps = snapshot.Where(app => app.IsDisconnected && !app.Reconnect.IsRunning);
      apps.ForEach(app => app.Connect.Start());
    }
    #endregion

    public IAppliance CreateAppliance(IPAddress host)
    {
      return new Appliance(host);
    }

    public IEnumerable<IAppliance> Appliances {get{return m_appliances;}}
    /// <summary>
    /// The collection is also the lock object for every guarded access in this class.
    /// </summary>
    private IList<IAppliance> m_appliances = new ObservableCollection<IAppliance>();
    private IAppliance m_curAppliance;
    public IAppliance CurrentAppliance { get { return m_curAppliance; } set { m_curAppliance = value; } }
    public bool AddAppliance(IAppliance app)
    {
      // Only the concrete Appliance type is accepted, since the serializer calls store Appliance
      // records; disconnected appliances are rejected as well.
      if (!(app is Appliance)) return false;
      if (!app.IsDisconnected)
      {
        IAppliance matched = m_appliances.FirstOrDefault(a => a.Host.Equals(app.Host));
        if (matched != null)
        {
          matched.Dispose();
          matched.Host = null;
        }
        bool isOldApp;
        lock (m_appliances)
        {
          // With no match, matched is null and Remove returns false, so isOldApp chooses between
          // rewriting every record and appending only the new one.
          isOldApp = m_appliances.Remove(matched); // maybe replacing an old one
          m_appliances.Add(app);
        }
        if (isOldApp)
          ServicesContainer.Serializer.SaveAll<Appliance>(HomeNavTarget.SerializationCategory, m_appliances.Cast<Appliance>());
        else
          ServicesContainer.Serializer.SaveAnother<Appliance>(HomeNavTarget.SerializationCategory, app as Appliance);
        return true;
      }
      return false;
    }

    public void ClearApplianceList()
    {
      lock (m_appliances) m_appliances.Clear();
      ServicesContainer.Serializer.ClearRecords<Appliance>(HomeNavTarget.SerializationCategory);
    }

    public void RemoveAppliance(IAppliance app)
    {
      if (app != null)
      {
        lock (m_appliances) m_appliances.Remove(app);
        // Only connected appliances are disposed here; the remaining list is then saved in full.
        if (!app.IsDisconnected) app.Dispose();
        ServicesContainer.Serializer.SaveAll<Appliance>(HomeNavTarget.SerializationCategory, m_appliances.Cast<Appliance>());
      }
    }

    public void DisconnectAppliances()
    {
      m_appliances.ForEach(app => app.Disconnect.Start());
    }
    #region IDisposable Members

    public void Dispose()
    {
      StopHeartbeat();
      // An empty list clears the stored records rather than saving nothing.
      if (m_appliances.Any()) 
        ServicesContainer.Serializer.SaveAll<Appliance>(HomeNavTarget.SerializationCategory, m_appliances.Cast<Appliance>());
      else 
        ServicesContainer.Serializer.ClearRecords<Appliance>(HomeNavTarget.SerializationCategory);
      m_appliances.ForEach(app => app.Dispose());
    }

    #endregion
  }
}
