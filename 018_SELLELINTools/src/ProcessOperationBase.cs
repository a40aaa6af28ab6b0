/*
 * Runs one asynchronous process that callers may start more than once, with one private lock
 * guarding all of its state. Start either begins fresh work (new cancellation source, then
 * OnStartUp, then CreateTask) or, if work is already running, passes to HandleDuplication, which
 * acts on DuplicateMode. Subclasses supply the tasks through the abstract members and report the
 * end of work through Finish, CancelCleanUp or FaultCleanUp. Each of those three resets state and
 * raises its event only when no cancel-and-replace is pending and no RunMany task list exists.
 * Property setters raise PropertyChanged only on a real change, using event args cached in static
 * fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SELLELIN.Tools
{
	public abstract class ProcessOperationBase : ObservableObject
	{
		/// <summary>
		/// The single monitor for IsRunning, the task list, the cancellation sources and the
		/// pending flag; subclasses reach it through GetLock.
		/// </summary>
		object m_lock = new object();

		/// <summary>
		/// By default a duplicate start returns the current task, tasks use Task.Factory and Cancel
		/// is allowed.
		/// </summary>
		public ProcessOperationBase(DuplicateProcessMode mode = DuplicateProcessMode.ReturnCurrent)
		{
			this.DuplicateMode = mode;
			this.Factory = Task.Factory;
			this.AllowCancellation = true;
		}

		public TaskFactory Factory { get; set; }

		#region Properties

		/// <summary>
		/// Written only under the lock, in Start and CleanUp.
		/// </summary>
		public bool IsRunning
		{
			get { return this.m_running; }
			private set
			{
				if (this.m_running != value)
				{
					this.m_running = value;
					this.RaisePropertyChanged(_runningArgs);
				}
			}
		}			static PropertyChangedEventArgs _runningArgs = ObservableHelper.CreateArgs<ProcessOperationBase>(x => x.IsRunning);
		bool m_running;

		public DuplicateProcessMode DuplicateMode
		{
			get { return this.m_duplicateMode; }
			private set
			{
				if (this.m_duplicateMode != value)
				{
					this.m_duplicateMode = value;
					this.RaisePropertyChanged(_duplicateModeArgs);
				}
			}
		}			static PropertyChangedEventArgs _duplicateModeArgs = ObservableHelper.CreateArgs<ProcessOperationBase>(x => x.DuplicateMode);
		DuplicateProcessMode m_duplicateMode;

		public bool AllowCancellation
		{
			get { return this.m_cancellation; }
			set
			{
				if (this.m_cancellation != value)
				{
					this.m_cancellation = value;
					this.RaisePropertyChanged(_cancellationArgs);
				}
			}
		}			static PropertyChangedEventArgs _cancellationArgs = ObservableHelper.CreateArgs<ProcessOperationBase>(x => x.AllowCancellation);
		bool m_cancellation;

		/// <summary>
		/// While true, a start that is not running returns null, and RunMany or CancelAndReplace
		/// duplicates also return null.
		/// </summary>
		public bool IsLocked
		{
			get { return this.m_locked; }
			private set
			{
				if (this.m_locked != value)
				{
					this.m_locked = value;
					this.RaisePropertyChanged(_lockedArgs);
				}
			}
		}			static PropertyChangedEventArgs _lockedArgs = ObservableHelper.CreateArgs<ProcessOperationBase>(x => x.IsLocked);
		bool m_locked;

		public object Owner { get; set; }

		public object Context
		{
			get { return this.m_context; }
			set
			{
				if (this.m_context != value)
				{
					this.m_context = value;
					this.RaisePropertyChanged(_contextArgs);
				}
			}
		}			static PropertyChangedEventArgs _contextArgs = ObservableHelper.CreateArgs<ProcessOperationBase>(x => x.Context);
		object m_context;

		/// <summary>
		/// Set to 1 on a fresh start and to the list count in RunMany, so after the first duplicate
		/// it is 2 (original plus new); CleanUp sets it to 0.
		/// </summary>
		public int NumConcurrentTasks
		{
			get { return this.m_concurrentTasks; }
			set
			{
				if (this.m_concurrentTasks != value)
				{
					this.m_concurrentTasks = value;
					this.RaisePropertyChanged(_concurrentTasksArgs);
				}
			}
		}			static PropertyChangedEventArgs _concurrentTasksArgs = ObservableHelper.CreateArgs<ProcessOperationBase>(x => x.NumConcurrentTasks);
		int m_concurrentTasks;

		#endregion

		public void Lock()
		{
			this.IsLocked = true;
		}

		public void Unlock()
		{
			this.IsLocked = false;
		}

		public bool FailOnAnyFault { get; set; }

		#region Events

		public event EventHandler Started;
		public event EventHandler Cancelled;
		public event EventHandler<FaultedEventArgs> Faulted;

		#endregion

		/// <summary>
		/// Replaced on each fresh start and on each CancelAndReplace duplicate, so Cancel always
		/// signals the newest work.
		/// </summary>
		protected CancellationTokenSource m_cancelSource;
		protected object[] m_lastParams;
		protected CancellationTokenSource m_cancelJointTask;
		/// <summary>
		/// Set when CancelAndReplace cancels running work; the next completion call only clears it,
		/// so the cancelled task ending does not clean up while its replacement runs.
		/// </summary>
		bool m_cancelPending;

		protected abstract Task AppendTask();
		protected abstract Task CreateTask();
		protected abstract Task GetTask();
		protected abstract void SaveJointTask(List<Task> tasks);
		protected abstract void FireFinishedEvent(object result = null);
		protected abstract void OnCleanUp();

		/// <summary>
		/// Returns null when locked and not running. In ThowException mode the exception escapes
		/// and Started is not raised.
		/// </summary>
		protected Task Start(params object[] parameters)
		{
			bool raiseStarted = false;

			Task retTask = null;

			lock (this.m_lock)
			{
				if (this.IsRunning)
				{
					// Stored only for duplicate paths that start new work, so AppendTask or
					// CreateTask there can read the newest arguments.
					if (this.IsLocked == false && (this.DuplicateMode == DuplicateProcessMode.RunMany || this.DuplicateMode == DuplicateProcessMode.CancelAndReplace))
						this.m_lastParams = parameters;
					retTask = this.HandleDuplication(out raiseStarted);
				}
				else if (this.IsLocked == false)
				{
					this.m_lastParams = parameters;
					this.IsRunning = true;
					this.NumConcurrentTasks = 1;
					raiseStarted = true;
					// The new source exists before OnStartUp and CreateTask so both can read it.
					this.m_cancelSource = new CancellationTokenSource();
					this.OnStartUp();
					retTask = this.CreateTask();
				}
			}

			// Raised after the lock is released, so handlers run without holding it.
			if (raiseStarted)
				EventHandlerUtility.Raise(this.Started, this, EventArgs.Empty);

			return retTask;
		}

		/// <summary>
		/// A task that ran to completion triggers nothing here.
		/// </summary>
		protected virtual void HandleCancelOrFault(Task task)
		{
			if (task.IsCanceled)
				this.CancelCleanUp();
			else if (task.IsFaulted)
				this.FaultCleanUp(task.Exception);
		}

		/// <summary>
		/// Null unless RunMany duplicates occurred; while non-null every completion call skips
		/// CleanUp, and only ClearTaskList resets it.
		/// </summary>
		private List<Task> m_runningTasks;

		/// <summary>
		/// FireFinishedEvent runs outside the lock, with the result passed through unchanged.
		/// </summary>
		protected void Finish(object result = null)
		{
			bool willFireFinished = false;

			lock (this.m_lock)
			{
				if (this.m_cancelPending == false && this.m_runningTasks == null)
				{
					willFireFinished = true;
					this.CleanUp();
				}
				else
				{
					this.m_cancelPending = false;
				}
			}

			if (willFireFinished)
				this.FireFinishedEvent(result);
		}

		protected void CancelCleanUp()
		{
			lock (this.m_lock)
			{
				if (this.m_cancelPending == false && this.m_runningTasks == null)
				{
					this.CleanUp();
					EventHandlerUtility.Raise(this.Cancelled, this, EventArgs.Empty);
				}
				else
				{
					this.m_cancelPending = false;
				}
			}
		}

		protected void FaultCleanUp(Exception ex)
		{
			lock (this.m_lock)
			{
				if (this.m_cancelPending == false && this.m_runningTasks == null)
				{
					this.CleanUp();
					EventHandlerUtility.Raise(this.Faulted, this, new FaultedEventArgs(ex));
				}
				else
				{
					this.m_cancelPending = false;
				}
			}
		}

		/// <summary>
		/// Runs under the lock; clearing the sources and parameters leaves the next Start a fresh
		/// state.
		/// </summary>
		private void CleanUp()
		{
			this.NumConcurrentTasks = 0;
			this.IsRunning = false;
			this.m_cancelSource = null;
			this.m_cancelJointTask = null;
			this.m_lastParams = null;

			this.OnCleanUp();
		}

		private Task HandleDuplication(out bool raiseStarted)
		{
			raiseStarted = false;

			switch (this.DuplicateMode)
			{
				case DuplicateProcessMode.RunMany:
					if (this.IsLocked)
						return null;

					// The first duplicate seeds the list with the current task so the original is
					// counted: a second Start yields [original, new].
					if (this.m_runningTasks == null)
					{
						this.m_runningTasks = new List<Task>();
						this.m_runningTasks.Add(this.GetTask());
					}

					raiseStarted = true;

					// Each RunMany duplicate cancels the previous joint source before making a new
					// one.
					if (this.m_cancelJointTask != null)
						this.m_cancelJointTask.Cancel();

					this.m_cancelJointTask = new CancellationTokenSource();
					Task newTask = this.CreateTask();
					this.m_runningTasks.Add(newTask);
					this.NumConcurrentTasks = this.m_runningTasks.Count;
					this.SaveJointTask(this.m_runningTasks);
					return newTask;

				case DuplicateProcessMode.ThowException:
					throw new InvalidOperationException("This process has already been started.");

				case DuplicateProcessMode.CancelAndReplace:
					if (this.IsLocked)
						return null;

					// Only the first duplicate cancels and appends; later duplicates while the
					// cancel is pending get the current task.
					if (this.m_cancelPending == false)
					{
						this.m_cancelPending = true;
						this.m_cancelSource.Cancel();
						this.m_cancelSource = new CancellationTokenSource();
						Task task = this.AppendTask();
						return task;
					}
					else
						return this.GetTask();
				default:
					return this.GetTask();
			}
		}

		protected void ClearTaskList()
		{
			this.m_runningTasks = null;
		}

		/// <summary>
		/// Does nothing when not running; throws when cancellation is disallowed.
		/// </summary>
		public void Cancel()
		{
			lock (this.m_lock)
			{
				if (this.IsRunning)
				{
					if (this.AllowCancellation)
					{
						this.m_cancelSource.Cancel();
					}
					else
						throw new InvalidOperationException("Cancellation attempted when cancellations are not allowed!");
				}
			}
		}

		/// <summary>
		/// The task is taken under the lock but waited on outside it, so completion calls that take
		/// the lock can proceed.
		/// </summary>
		public void Wait()
		{
			Task task = null;

			lock (this.m_lock)
			{
				if (this.IsRunning)
					task = this.GetTask();
			}

			if (task != null)
				task.Wait();
		}

		/// <summary>
		/// Processes whose GetTask returns null are skipped; Task.WaitAll throws AggregateException
		/// if any task faulted or was cancelled.
		/// </summary>
		public static void WaitForAll(IEnumerable<ProcessOperationBase> procOps)
		{
			var x = from proc in procOps
					let task = proc.GetTask()
					where task != null
					select task;

			Task.WaitAll(x.ToArray());
		}

		public static void WaitForAll(params ProcessOperationBase[] procOps)
		{
			WaitForAll((IEnumerable<ProcessOperationBase>)procOps);
		}

		/// <summary>
		/// When not running, the action runs at once on the calling thread; otherwise it runs after
		/// the task ends, whatever its outcome.
		/// </summary>
		public void ContinueWith(Action action)
		{
			Task task = null;

			lock (this.GetLock())
			{
				if (this.IsRunning)
					task = this.GetTask();
			}

			if (task != null)
				task.ContinueWith(t => action());
			else
				action();
		}

		protected object GetLock()
		{
			return this.m_lock;
		}

		/// <summary>
		/// Without a task list num is ignored; with one, an index outside the list throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public Task GetTask(int num)
		{
			if (this.m_runningTasks == null)
				return this.GetTask();
			else
				return this.m_runningTasks[num];
		}

		protected virtual void OnStartUp()
		{
			
		}
	}
}
