/*
 * Simulates progress on a timer. Run reports 0, then a thread-pool Timer fires every Interval,
 * adds a fixed step to Progress and reports it until it reaches 100, where it clamps and stops.
 * Percent mode splits the duration into 100/PercentReportInterval ticks; Duration mode ticks every
 * DurationReportInterval.
 */
using System;
using System.Threading;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools.ProgressNamespace
{
	public class ProgressTimer
	{
		public enum ProgressReportMethod
		{
			Percent,
			Duration,
			// Paced by duration: the caller has no real progress to report.
			Indeterminate = Duration
		}

		private Timer m_timer;
		private IProgress<IProgressPercentage> m_progress;
		private TimeSpan m_duration;
		private double m_progressInterval;

		public ProgressTimer()
		{
			DurationReportInterval = TimeSpan.FromSeconds(1);
			ReportMethod = ProgressReportMethod.Duration;
		}

		public ProgressReportMethod ReportMethod { get; set; }

		public Boolean IsRunning { get; private set; }

		public TimeSpan Interval { get; private set; }

		public double Progress { get; private set; }

		public double PercentReportInterval { get; set; }

		public TimeSpan DurationReportInterval { get; set; }

		public void Run(IProgress<IProgressPercentage> progress, TimeSpan duration)
		{
			IsRunning = true;

			m_progress = progress;
			m_duration = duration;
			Progress = 0;

			m_progress.Report(new ProgressPercentageArgs(Progress));

			switch(ReportMethod)
			{
				case ProgressReportMethod.Percent:
					Interval = TimeSpan.FromTicks(duration.Ticks / (long)(100 / PercentReportInterval));
					break;
				case ProgressReportMethod.Duration:
					Interval = DurationReportInterval;
					break;
			}

			// The tick count uses integer division: 10.5 s over 1 s gives 10, so a step of 10. A
			// duration shorter than Interval gives 0 and an infinite step, which reaches 100 on
			// the first tick.
			m_progressInterval = 100d/(m_duration.Ticks/Interval.Ticks);
			// A due time of zero fires the first step at once, so with a step of 10 the ticks at 0
			// to 9 s report 10 to 100.
			m_timer = new Timer(OnReportProgress, null, TimeSpan.Zero, Interval);
		}

		private void OnReportProgress(object state)
		{
			UpdateProgress();

			if(Progress >= 100)
			{
				Progress = 100;
				Stop();
			}

			// This is still sent after Stop, so the final 100 is reported.
			m_progress.Report(new ProgressPercentageArgs(Progress));
		}

		private void UpdateProgress()
		{
			switch(ReportMethod)
			{
				case ProgressReportMethod.Percent:
					Progress += PercentReportInterval;
					break;

				case ProgressReportMethod.Duration:
					Progress += m_progressInterval;
					break;
			}
		}

		public void Pause()
		{
			if(IsRunning)
				m_timer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		public void Continue()
		{
			if(IsRunning)
				m_timer.Change(TimeSpan.Zero, Interval);
		}

		public void Stop()
		{
			if(m_timer != null)
				m_timer.Change(Timeout.Infinite, Timeout.Infinite);

			m_timer = null;
			IsRunning = false;
		}
	}
}
