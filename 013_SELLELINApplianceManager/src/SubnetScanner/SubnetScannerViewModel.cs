/*
 * Drives a network scan for appliances. The user picks one of four subnet kinds, and Scan hands
 * that subnet's addresses to a ProcessWithProgress that runs DoScan on a worker. DoScan pings the
 * addresses in parallel, creates an appliance for each responder, then connects to those
 * appliances in parallel. Successful appliances are added to the bound collection and to the
 * appliance manager on the UI thread. Progress is split evenly, with pinging filling the first
 * half and connecting the second. The counters behind it are shared across worker threads and
 * guarded by m_lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

using MvvmPearls.Metadata;
using MvvmPearls.Threading;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;

using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.ApplianceManager.SubnetScanner
{
  internal class SubnetScannerViewModel : ViewModelBase
  {
    /// <summary>
    /// Limits on concurrency: MAX_PINGS is the PLINQ degree of parallelism for pinging, and
    /// MAX_CONNECTS is the Parallel.ForEach limit for connecting.
    /// </summary>
    public const int MAX_PINGS = 10;
    public const int MAX_CONNECTS = 5;

    #region Fields
    private static PropertyChangedEventArgs _selectedSubnetArgs;
    private ISubnet m_selectedSubnet;

    private static PropertyChangedEventArgs _timeoutArgs;
    private double m_timeout;

    private static PropertyChangedEventArgs _scanProgressArgs;
    private double m_scanProgress;

    private static PropertyChangedEventArgs _foundAppTextArgs;
    private string m_foundAppText;

    private static PropertyChangedEventArgs _foundAppsTextBrushArgs;

    private static PropertyChangedEventArgs _hasResultsArgs;
    private bool m_hasResults;

    private ObservableCollection<IAppliance> m_found = new ObservableCollection<IAppliance>();

    private IApplianceManager m_mgr;
    private IPingService m_ping;
    /// <summary>
    /// Counters shared by the ping and connect workers; increments happen under m_lock and feed
    /// CalculateProgress.
    /// </summary>
    private int m_pings = 0;
    private int m_totalPings = 0;
    private int m_monitors = 0;
    private int m_totalMonitors = 0;
    private object m_lock = new object();
    #endregion

    static SubnetScannerViewModel()
    {
      _selectedSubnetArgs = ObservableHelper.CreateArgs<SubnetScannerViewModel>(x => x.SelectedSubnet);
      _timeoutArgs = ObservableHelper.CreateArgs<SubnetScannerViewModel>(x => x.Timeout);
      _scanProgressArgs = ObservableHelper.CreateArgs<SubnetScannerViewModel>(x => x.ScanProgressPercent);
      _foundAppTextArgs = ObservableHelper.CreateArgs<SubnetScannerViewModel>(x => x.FoundAppliancesText);
      _foundAppsTextBrushArgs = ObservableHelper.CreateArgs<SubnetScannerViewModel>(x => x.FoundAppliancesTextBrush);
      _hasResultsArgs = ObservableHelper.CreateArgs<SubnetScannerViewModel>(x => x.HasResults);
    }

    public SubnetScannerViewModel()
    {
      ClosableBehavior = new DefaultClosableBehavior();

      m_mgr = ServicesContainer.ApplianceManager;
      m_ping = ServicesContainer.Ping;

      // Timeout is kept in milliseconds, so the default of 2 seconds becomes 2000.
      TimeSpan ts = TimeSpan.FromSeconds(2);
      this.Timeout = ts.TotalMilliseconds;

      // MaskSubnet is first in this array, so it is the subnet selected by default.
      Subnets = new ISubnet[] { new MaskSubnet(), new WildcardSubnet(), new AddrRangeSubnet(), new CIDRSubnet() };
      SelectedSubnet = Subnets.First();

      ScanProcess = new ProcessWithProgress<IEnumerable<IPAddress>, ProgressPercentageArgs>(DoScan, DuplicateProcessMode.Throw);
      // Progress reports raised by DoScan reach ScanProgressPercent through this handler.
      ScanProcess.ProgressReported += ScanProcess_ProgressReported;

      FoundAppliancesText = "0 appliances found";
      HasResults = false;
    }

    private void ScanProcess_ProgressReported(object sender, IEventArgs<ProgressPercentageArgs> e)
    {
      ScanProgressPercent = e.Value.CompletionPercent;
    }

    #region Properties
    public IEnumerable<ISubnet> Subnets { get; private set; }

    /// <summary>
    /// The subnet that has been selected by the user.
    /// </summary>
    public ISubnet SelectedSubnet
    {
      get { return m_selectedSubnet; }
      set
      {
        if (m_selectedSubnet != value)
        {
          m_selectedSubnet = value;
          RaisePropertyChanged(_selectedSubnetArgs);
        }
      }
    }

    /// <summary>
    /// The amount of time the system should wait for an appliance to respond before timing out.
    /// </summary>
    public double Timeout
    {
      get { return m_timeout; }
      set
      {
        if (m_timeout != value)
        {
          m_timeout = value;
          RaisePropertyChanged(_timeoutArgs);
        }
      }
    }

    public bool CanScan
    {
      // Scanning is allowed only when no scan is running, a subnet is selected and its validation reports no error.
      get { return !ScanProcess.IsRunning && SelectedSubnet != null && SelectedSubnet.Error == null; }
    }

    [Command(Preview = "CanScan")]
    public void Scan()
    {
      // Addresses is lazy. DoScan enumerates it twice, once for Count and once in the parallel
      // query.
      ScanProcess.Start(SelectedSubnet.Addresses);
    }

    [Command]
    public void Cancel()
    {
      ScanProcess.Cancel();
    }

    public ProcessWithProgress<IEnumerable<IPAddress>, ProgressPercentageArgs> ScanProcess
    {
      get;
      private set;
    }

    public double ScanProgressPercent
    {
      get { return m_scanProgress; }
      private set
      {
        if (m_scanProgress != value)
        {
          m_scanProgress = value;
          RaisePropertyChanged(_scanProgressArgs);
        }
      }
    }

    public IEnumerable<IAppliance> FoundAppliances
    {
      get { return m_found; }
    }

    public string FoundAppliancesText
    {
      get { return m_foundAppText; }
      private set
      {
        if (m_foundAppText != value)
        {
          m_foundAppText = value;
          RaisePropertyChanged(_foundAppTextArgs);
        }
      }
    }

    public Brush FoundAppliancesTextBrush
    {
      get
      {
        // Gray text is used until the first scan sets HasResults; the HasResults setter also
        // raises the change for this brush.
        if (!HasResults)
          return Brushes.Gray;
        else
          return Brushes.Black;
      }
    }

    public bool HasResults
    {
      get { return m_hasResults; }
      private set
      {
        if (m_hasResults != value)
        {
          m_hasResults = value;
          RaisePropertyChanged(_hasResultsArgs);
          // The brush is computed from HasResults, so its change is raised together with it.
          RaisePropertyChanged(_foundAppsTextBrushArgs);
        }
      }
    }
    #endregion

    #region Private Methods
    private void DoScan(IEnumerable<IPAddress> addresses, IProgress<ProgressPercentageArgs> progress, CancellationToken cancel)
    {
      m_pings = 0;
      m_monitors = 0;
      // The connect total starts at 1 so the connect half of the progress has a non-zero range
      // while pinging. It is replaced by the real appliance count after pinging.
      m_totalMonitors = 1;
      m_totalPings = addresses.Count();
      // Found-list and text state is bound to the view, so it is reset on the UI thread.
      Execute.OnUIThread(() =>
      {
        ScanProgressPercent = 0;
        HasResults = true;
        m_found.Clear();
        FoundAppliancesText = "0 appliances found";
      });

      try
      {
        // Ping the subnet
        // Create appliance for addresses that have responded to pings
        ParallelQuery<IPAddress> found = addresses.AsParallel().WithCancellation(cancel).WithDegreeOfParallelism(MAX_PINGS).Where(addr => Ping(addr, progress));
        List<IAppliance> apps = found.Select(addr => m_mgr.CreateAppliance(addr)).ToList();

        // If a cancel arrives after pinging finishes, the connect phase is skipped.
        if (cancel.IsCancellationRequested)
          return;

        m_totalMonitors = apps.Count();
        // With no responding addresses, the connect phase is skipped entirely.
        if (m_totalMonitors > 0)
          Parallel.ForEach(apps, new ParallelOptions() { MaxDegreeOfParallelism = MAX_CONNECTS, CancellationToken = cancel }, app => Connect(app, progress, cancel));
      }
      catch (OperationCanceledException)
      {
      }
    }

    private bool Ping(IPAddress addr, IProgress<ProgressPercentageArgs> progress)
    {
      bool response = m_ping.Ping(addr.ToString());
      IncrementPing(progress);
      return response;
    }

    /// <summary>
    /// Cancelling the scan token cancels this appliance's connect. Wait blocks the worker thread,
    /// so MAX_CONNECTS also bounds how many connects are in flight.
    /// </summary>
    private void Connect(IAppliance app, IProgress<ProgressPercentageArgs> progress, CancellationToken token)
    {
      token.Register(() => app.Connect.Cancel());
      Task<StatusResult> task = app.Connect.Start();
      task.Wait();
      FinishConnect(task.Result, app, progress);
    }

    private void FinishConnect(StatusResult result, IAppliance app, IProgress<ProgressPercentageArgs> progress)
    {
      // Only successful connects are recorded, but the connect counter advances for every
      // appliance so progress can reach 100.
      if (result.Successful)
      {
        Execute.OnUIThread(() =>
        {
          m_found.Add(app);
          // The text reads singular for exactly one appliance; three gives "3 appliances found".
          if (m_found.Count == 1)
            FoundAppliancesText = "1 appliance found";
          else
            FoundAppliancesText = String.Format("{0} appliances found", m_found.Count);

          m_mgr.AddAppliance(app);
        });
      }
      IncrementMonitor(progress);
    }

    private void IncrementPing(IProgress<ProgressPercentageArgs> progress)
    {
      lock (m_lock)
      {
        ++m_pings;
      }

      CalculateProgress(progress);
    }

    private void IncrementMonitor(IProgress<ProgressPercentageArgs> progress)
    {
      lock (m_lock)
      {
        ++m_monitors;
      }

      CalculateProgress(progress);
    }

    /// <summary>
    /// Each counter is mapped from its 0..total range onto 0..50, and the two are summed. Pinging
    /// therefore covers 0 to 50 and connecting covers 50 to 100. The counters are read here without
    /// the lock.
    /// </summary>
    private void CalculateProgress(IProgress<ProgressPercentageArgs> progress)
    {
      double pings = MathUtility.Translate(m_pings, 0, m_totalPings, 0, 50);
      double appStuff = MathUtility.Translate(m_monitors, 0, m_totalMonitors, 0, 50);
      progress.Report(new ProgressPercentageArgs(pings + appStuff));
    }
    #endregion
  }
}
