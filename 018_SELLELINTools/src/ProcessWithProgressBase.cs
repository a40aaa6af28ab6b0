/*
 * Runs a user-supplied worker with typed arguments, a progress reporter and a cancellation token,
 * and exposes progress through an event. The generic base builds a Progress<T> in OnStartUp whose
 * callback raises ProgressReported; each arity variant passes that reporter and
 * m_cancelSource.Token to its worker. Each variant's Start packs its arguments into an object
 * array for the inherited Start, and InvokeWorker or StartTask casts them back out of m_lastParams
 * by position. The Action constructor sets only m_delegateWorker and the Func constructor only
 * m_taskWorker, and each picks the matching ProcessType.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools
{
	/// <summary>
	/// Shared by every arity variant; subclasses read ProgressReporter, which stays null until
	/// OnStartUp has run.
	/// </summary>
	public abstract class ProcessWithProgressBase<ProgressArgsType> : ProcessBase, IProgressReporter<ProgressArgsType>
	{
		private IProgress<ProgressArgsType> m_progress;

		public ProcessWithProgressBase(ProcessType procType, DuplicateProcessMode dupMode)
			: base(procType, dupMode)
		{}

		public event ContraVarEventHandler<IEventArgs<ProgressArgsType>> ProgressReported;

		protected override void OnStartUp()
		{
			// Progress<T> captures the SynchronizationContext current at this call and posts each
			// report there, or to the thread pool if there is none, so ProgressReported handlers
			// may run on a different thread from the worker.
			m_progress = new Progress<ProgressArgsType>(OnReportProgress);
		}

		private void OnReportProgress(ProgressArgsType progressArgs)
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot cause a NullReferenceException.
			var reported = ProgressReported;
			if(reported != null)
				reported(this, new EventArgs<ProgressArgsType>(progressArgs));
		}

		/// <summary>
		/// The same instance is handed to the worker on every call until the next OnStartUp
		/// replaces it.
		/// </summary>
		protected IProgress<ProgressArgsType> ProgressReporter { get { return m_progress; } }
	}


	/// <summary>
	/// Variant whose worker takes only the progress reporter and the token.
	/// </summary>
	public class ProcessWithProgress<ProgressArgsType> : ProcessWithProgressBase<ProgressArgsType>
	{
		private Action<IProgress<ProgressArgsType>, CancellationToken> m_delegateWorker;
		private Func<IProgress<ProgressArgsType>, CancellationToken, Task> m_taskWorker;

		/// <summary>
		/// The Action form marks the process as ProcessType.Delegate; duplicate starts default to
		/// ReturnCurrent.
		/// </summary>
		public ProcessWithProgress(Action<IProgress<ProgressArgsType>, CancellationToken> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
			: base(ProcessType.Delegate, duplicateMode)
		{
			m_delegateWorker = worker;
		}

		/// <summary>
		/// The Func form marks the process as ProcessType.Task, and the Task it returns is what
		/// StartTask hands back.
		/// </summary>
		public ProcessWithProgress(Func<IProgress<ProgressArgsType>, CancellationToken, Task> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
			: base(ProcessType.Task, duplicateMode)
		{
			m_taskWorker = worker;
		}

		public Task Start()
		{
			return Start(new object[0]);
		}

		protected override void InvokeWorker()
		{
			// Runs the worker synchronously; m_delegateWorker is null if the Func constructor was
			// used.
			m_delegateWorker(ProgressReporter, m_cancelSource.Token);
		}

		protected override Task StartTask()
		{
			// Returns the worker's own Task unchanged, so its faults and cancellation reach
			// whoever awaits it.
			return m_taskWorker(ProgressReporter, m_cancelSource.Token);
		}
	}

	public class ProcessWithProgress<Arg1Type, ProgressArgsType> : ProcessWithProgressBase<ProgressArgsType>
	{
		private Action<Arg1Type, IProgress<ProgressArgsType>, CancellationToken> m_delegateWorker;
		private Func<Arg1Type, IProgress<ProgressArgsType>, CancellationToken, Task> m_taskWorker;

		public ProcessWithProgress(Action<Arg1Type, IProgress<ProgressArgsType>, CancellationToken> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent) 
			: base(ProcessType.Delegate, duplicateMode)
		{
			m_delegateWorker = worker;
		}

		public ProcessWithProgress(Func<Arg1Type, IProgress<ProgressArgsType>, CancellationToken, Task> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
			: base(ProcessType.Task, duplicateMode)
		{
			m_taskWorker = worker;
		}

		public Task Start(Arg1Type arg1)
		{
			// The base prefix matters here: if Arg1Type were object or object[], an unqualified
			// call would bind to Start(Arg1Type) above and recurse.
			return base.Start(new object[] { arg1 });
		}

		protected override void InvokeWorker()
		{
			m_delegateWorker(GetParameter(), ProgressReporter, m_cancelSource.Token);
		}

		protected override Task StartTask()
		{
			return m_taskWorker(GetParameter(), ProgressReporter, m_cancelSource.Token);
		}

		private Arg1Type GetParameter()
		{
			// Index 0 is arg1 in the order Start packed it; a value-type Arg1Type is unboxed here,
			// and a mismatched slot throws InvalidCastException.
			return (Arg1Type)m_lastParams[0];
		}
	}

	/// <summary>
	/// Two-argument variant; the array order in Start fixes which slot each getter reads.
	/// </summary>
	public class ProcessWithProgress<Arg1Type, Arg2Type, ProgressArgsType> : ProcessWithProgressBase<ProgressArgsType>
	{
		private Action<Arg1Type, Arg2Type, IProgress<ProgressArgsType>, CancellationToken> m_delegateWorker;
		private Func<Arg1Type, Arg2Type, IProgress<ProgressArgsType>, CancellationToken, Task> m_taskWorker;

		public ProcessWithProgress(Action<Arg1Type, Arg2Type, IProgress<ProgressArgsType>, CancellationToken> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent) 
			: base(ProcessType.Delegate, duplicateMode)
		{
			m_delegateWorker = worker;
		}

		public ProcessWithProgress(Func<Arg1Type, Arg2Type, IProgress<ProgressArgsType>, CancellationToken, Task> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
			: base(ProcessType.Task, duplicateMode)
		{
			m_taskWorker = worker;
		}

		public Task Start(Arg1Type arg1, Arg2Type arg2)
		{
			// Slots 0 and 1 match GetParameter1 and GetParameter2 below; reordering either side
			// swaps the arguments.
			return Start(new object[] { arg1, arg2 });
		}

		protected override void InvokeWorker()
		{
			m_delegateWorker(GetParameter1(), GetParameter2(), ProgressReporter, m_cancelSource.Token);
		}

		protected override Task StartTask()
		{
			return m_taskWorker(GetParameter1(), GetParameter2(), ProgressReporter, m_cancelSource.Token);
		}

		private Arg1Type GetParameter1()
		{
			return (Arg1Type)m_lastParams[0];
		}

		private Arg2Type GetParameter2()
		{
			return (Arg2Type)m_lastParams[1];
		}
	}

	/// <summary>
	/// Three-argument variant, packed the same way, with slot 2 for arg3.
	/// </summary>
	public class ProcessWithProgress<Arg1Type, Arg2Type, Arg3Type, ProgressArgsType> : ProcessWithProgressBase<ProgressArgsType>
	{
		private Action<Arg1Type, Arg2Type, Arg3Type, IProgress<ProgressArgsType>, CancellationToken> m_delegateWorker;
		private Func<Arg1Type, Arg2Type, Arg3Type, IProgress<ProgressArgsType>, CancellationToken, Task> m_taskWorker;

		public ProcessWithProgress(Action<Arg1Type, Arg2Type, Arg3Type, IProgress<ProgressArgsType>, CancellationToken> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent) 
			: base(ProcessType.Delegate, duplicateMode)
		{
			m_delegateWorker = worker;
		}

		public ProcessWithProgress(Func<Arg1Type, Arg2Type, Arg3Type, IProgress<ProgressArgsType>, CancellationToken, Task> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
			: base(ProcessType.Task, duplicateMode)
		{
			m_taskWorker = worker;
		}

		public Task Start(Arg1Type arg1, Arg2Type arg2, Arg3Type arg3)
		{
			return Start(new object[] { arg1, arg2, arg3 });
		}

		protected override void InvokeWorker()
		{
			m_delegateWorker(GetParameter1(), GetParameter2(), GetParameter3(), ProgressReporter, m_cancelSource.Token);
		}

		protected override Task StartTask()
		{
			// The token is read from m_cancelSource at call time, so the worker gets whichever
			// source is current then.
			return m_taskWorker(GetParameter1(), GetParameter2(), GetParameter3(), ProgressReporter, m_cancelSource.Token);
		}

		private Arg1Type GetParameter1()
		{
			return (Arg1Type)m_lastParams[0];
		}

		private Arg2Type GetParameter2()
		{
			return (Arg2Type)m_lastParams[1];
		}

		private Arg3Type GetParameter3()
		{
			return (Arg3Type)m_lastParams[2];
		}
	}

	/// <summary>
	/// Four-argument variant; Start packs arg1 to arg4 into slots 0 to 3.
	/// </summary>
	public class ProcessWithProgress<Arg1Type, Arg2Type, Arg3Type, Arg4Type, ProgressArgsType> : ProcessWithProgressBase<ProgressArgsType>
	{
		private Action<Arg1Type, Arg2Type, Arg3Type, Arg4Type, IProgress<ProgressArgsType>, CancellationToken> m_delegateWorker;
		private Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, IProgress<ProgressArgsType>, CancellationToken, Task> m_taskWorker;

		public ProcessWithProgress(Action<Arg1Type, Arg2Type, Arg3Type, Arg4Type, IProgress<ProgressArgsType>, CancellationToken> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent) 
			: base(ProcessType.Delegate, duplicateMode)
		{
			m_delegateWorker = worker;
		}

		public ProcessWithProgress(Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, IProgress<ProgressArgsType>, CancellationToken, Task> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
			: base(ProcessType.Task, duplicateMode)
		{
			m_taskWorker = worker;
		}

		public Task Start(Arg1Type arg1, Arg2Type arg2, Arg3Type arg3, Arg4Type arg4)
		{
			return Start(new object[] { arg1, arg2, arg3, arg4 });
		}

		protected override void InvokeWorker()
		{
			m_delegateWorker(GetParameter1(), GetParameter2(), GetParameter3(), GetParameter4(), ProgressReporter, m_cancelSource.Token);
		}

		protected override Task StartTask()
		{
			return m_taskWorker(GetParameter1(), GetParameter2(), GetParameter3(), GetParameter4(), ProgressReporter, m_cancelSource.Token);
		}

		private Arg1Type GetParameter1()
		{
			return (Arg1Type)m_lastParams[0];
		}

		private Arg2Type GetParameter2()
		{
			return (Arg2Type)m_lastParams[1];
		}

		private Arg3Type GetParameter3()
		{
			return (Arg3Type)m_lastParams[2];
		}

		private Arg4Type GetParameter4()
		{
			// Index 3 is arg4; an m_lastParams shorter than four entries throws
			// IndexOutOfRangeException.
			return (Arg4Type)m_lastParams[3];
		}
	}
}
