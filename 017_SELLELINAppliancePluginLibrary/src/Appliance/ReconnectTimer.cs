using System;
using System.Threading;
using System.Threading.Tasks;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
  /// <summary>
  /// Drives a reconnect: waits the expected delay (e.g. while the appliance restarts), then calls
  /// the retry function until it succeeds or the reconnect duration has passed, and then calls the
  /// fail action.
  /// </summary>
  public class ReconnectTimer
  {
    /// <summary>
    /// Time allowed for the retries when a caller gives none.
    /// </summary>
    public static readonly TimeSpan DefaultReconnectDuration = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Pause between two retries.
    /// </summary>
    public static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(5);

    private readonly object m_sync = new object();
    private CancellationTokenSource m_stop;
    private DateTime m_end;

    public ReconnectTimer()
    {
      ReconnectDuration = DefaultReconnectDuration;
    }

    /// <summary>
    /// Time to wait before the first retry.
    /// </summary>
    public TimeSpan ReconnectDelay { get; private set; }

    /// <summary>
    /// Time during which retries are made once the delay has passed.
    /// </summary>
    public TimeSpan ReconnectDuration { get; set; }

    /// <summary>
    /// Time left until the first retry (the whole delay while no reconnect runs).
    /// </summary>
    public TimeSpan Remaining
    {
      get
      {
        lock (m_sync)
        {
          if (m_stop == null)
          {
            return ReconnectDelay;
          }
          TimeSpan left = m_end - ReconnectDuration - DateTime.Now;
          return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
      }
    }

    public void SetReconnectDelay(TimeSpan delay)
    {
      ReconnectDelay = delay;
    }

    public void SetDefaultReconnectDuration()
    {
      ReconnectDuration = DefaultReconnectDuration;
    }

    /// <summary>
    /// Start retrying in the background.
    /// </summary>
    /// <param name="retry">Returns true when the connection is back</param>
    /// <param name="fail">Called once when the duration passed without success</param>
    /// <param name="cancellation">Ends the retries without calling fail</param>
    public void StartReconnect(Func<bool> retry, Action fail, CancellationToken cancellation)
    {
      CancellationTokenSource stop;
      lock (m_sync)
      {
        if (m_stop != null)
        {
          m_stop.Cancel();
        }
        stop = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        m_stop = stop;
        m_end = DateTime.Now + ReconnectDelay + ReconnectDuration;
      }
      TimeSpan delay = ReconnectDelay;
      DateTime end = m_end;

      Task.Factory.StartNew(() =>
      {
        CancellationToken token = stop.Token;
        if (token.WaitHandle.WaitOne(delay))
        {
          return;
        }
        while (!token.IsCancellationRequested)
        {
          if (retry())
          {
            return;
          }
          if (DateTime.Now >= end)
          {
            break;
          }
          if (token.WaitHandle.WaitOne(RetryInterval))
          {
            return;
          }
        }
        if (!token.IsCancellationRequested)
        {
          Finish(stop);
          fail();
        }
      }, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// End the retries (the connection is back).
    /// </summary>
    public void StopReconnect()
    {
      lock (m_sync)
      {
        if (m_stop != null)
        {
          m_stop.Cancel();
          m_stop = null;
        }
      }
    }

    private void Finish(CancellationTokenSource stop)
    {
      lock (m_sync)
      {
        if (m_stop == stop)
        {
          m_stop = null;
        }
      }
    }
  }
}
