/*
 * Holds seven observable appliance figures. Each setter compares the new value with the stored one
 * and raises PropertyChanged only on a real change, using a static, prebuilt args object per
 * property. UpdateApplianceStatus copies a module status response into these setters, so an
 * identical repeated response raises no notifications. SystemLimitValue is a plain name/value pair
 * with no change notification.
 */
using System;
using System.ComponentModel;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
  /// <summary>
  /// The appliance's running figures (clock, uptime, memory in KB, disk in MB, CPU), refreshed
  /// from each module status the heartbeat and the load fetch.
  /// </summary>
  public class ApplianceStatus : ObservableObject
  {
    /// <summary>
    /// Created once for the type and reused on every change to Uptime, instead of allocating new
    /// args on each raise.
    /// </summary>
    static PropertyChangedEventArgs _uptimeArgs = ObservableHelper.CreateArgs<ApplianceStatus>(x => x.Uptime);
    private TimeSpan m_uptime;

    static PropertyChangedEventArgs _currentTimeArgs = ObservableHelper.CreateArgs<ApplianceStatus>(x => x.CurrentTime);
    private DateTime m_currentTime;

    static PropertyChangedEventArgs _freeMemoryArgs = ObservableHelper.CreateArgs<ApplianceStatus>(x => x.FreeMemory);
    private int m_freeMemory;

    static PropertyChangedEventArgs _availableMemoryArgs = ObservableHelper.CreateArgs<ApplianceStatus>(x => x.AvailableMemory);
    private int m_availableMemory;

    static PropertyChangedEventArgs _freeDiskSpaceArgs = ObservableHelper.CreateArgs<ApplianceStatus>(x => x.FreeDiskSpace);
    private int m_freeDiskSpace;

    static PropertyChangedEventArgs _availableDiskSpaceArgs = ObservableHelper.CreateArgs<ApplianceStatus>(x => x.AvailableDiskSpace);
    private int m_availableDiskSpace;

    static PropertyChangedEventArgs _percentCPUArgs = ObservableHelper.CreateArgs<ApplianceStatus>(x => x.PercentCPU);
    private int m_percentCPU;

    public TimeSpan Uptime
    {
      get { return m_uptime; }
      set
      {
        // Skipping equal values keeps repeated heartbeats from raising events and refreshing
        // bindings.
        if (m_uptime != value)
        {
          m_uptime = value;
          RaisePropertyChanged(_uptimeArgs);
        }
      }
    }

    public DateTime CurrentTime
    {
      get { return m_currentTime; }
      set
      {
        if (m_currentTime != value)
        {
          m_currentTime = value;
          RaisePropertyChanged(_currentTimeArgs);
        }
      }
    }

    public int FreeMemory
    {
      get { return m_freeMemory; }
      set
      {
        if (m_freeMemory != value)
        {
          m_freeMemory = value;
          RaisePropertyChanged(_freeMemoryArgs);
        }
      }
    }

    public int AvailableMemory
    {
      get { return m_availableMemory; }
      set
      {
        if (m_availableMemory != value)
        {
          m_availableMemory = value;
          RaisePropertyChanged(_availableMemoryArgs);
        }
      }
    }

    public int FreeDiskSpace
    {
      get { return m_freeDiskSpace; }
      set
      {
        if (m_freeDiskSpace != value)
        {
          m_freeDiskSpace = value;
          RaisePropertyChanged(_freeDiskSpaceArgs);
        }
      }
    }

    public int AvailableDiskSpace
    {
      get { return m_availableDiskSpace; }
      set
      {
        if (m_availableDiskSpace != value)
        {
          m_availableDiskSpace = value;
          RaisePropertyChanged(_availableDiskSpaceArgs);
        }
      }
    }

    public int PercentCPU
    {
      get { return m_percentCPU; }
      set
      {
        if (m_percentCPU != value)
        {
          m_percentCPU = value;
          RaisePropertyChanged(_percentCPUArgs);
        }
      }
    }

    /// <summary>
    /// Takes the figures of a module status response.
    /// </summary>
    public void UpdateApplianceStatus(GetModuleStatusResponse response)
    {
      // A null response leaves every figure unchanged and raises nothing.
      if (response == null)
      {
        return;
      }

      // The assignment order fixes the order of PropertyChanged events: PercentCPU first,
      // CurrentTime last.
      PercentCPU = response.PercentCPU;
      FreeMemory = response.FreeMemory;
      // The Available properties receive the response's Total values. For example, TotalMemory
      // 4096 and FreeMemory 1024 give AvailableMemory 4096 and FreeMemory 1024 (both in KB).
      AvailableMemory = response.TotalMemory;
      FreeDiskSpace = response.FreeDiskSpace;
      AvailableDiskSpace = response.TotalDiskSpace;
      Uptime = response.Uptime;
      CurrentTime = response.CurrentTime;
    }
  }

  /// <summary>
  /// One system limit of the appliance (name and value as the appliance reports them).
  /// </summary>
  public class SystemLimitValue
  {
    /// <summary>
    /// Name and Value are kept as the raw strings the appliance sends, with no parsing or change
    /// notification.
    /// </summary>
    public string Name { get; set; }

    public string Value { get; set; }
  }
}
