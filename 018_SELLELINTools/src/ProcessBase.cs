/*
 * Runs a worker that returns no result as a tracked process, either as a synchronous method on the
 * task factory or as a method that starts and returns its own task. A continuation wraps each
 * run's task and reports cancellation, fault or completion through the base class before the
 * stored task ends, so anyone awaiting that task sees the handled state. A restart is chained
 * after the previous task, and a joint run ends only once all collected tasks have ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SELLELIN.Tools
{
	/// <summary>
	/// Runs a worker without a result as a tracked process; ProcessType tells whether InvokeWorker
	/// or StartTask is called.
	/// </summary>
	public abstract class ProcessBase : ProcessOperationBase
	{
		private ProcessType m_type;
		private Task m_task;

		public ProcessBase(ProcessType procType, DuplicateProcessMode duplicateMode)
			: base(duplicateMode)
		{
			m_type = procType;
		}

		public event EventHandler Finished;

		protected abstract void InvokeWorker();
		protected abstract Task StartTask();

		private Task RunWorker()
		{
			CancellationToken token = m_cancelSource.Token;
			if (m_type == ProcessType.Delegate)
				return Factory.StartNew(InvokeWorker, token);
			return Factory.StartNew(() => StartTask(), token).Unwrap();
		}

		/// <summary>
		/// Keeps the task that ends once the worker has ended and its end was handled.
		/// </summary>
		private Task SetTask(Task work)
		{
			m_task = work.ContinueWith(t =>
			{
				if (t.IsCanceled || t.IsFaulted)
					HandleCancelOrFault(t);
				else
					Finish();
				// Returning t and unwrapping it gives a task that copies the worker's outcome, so
				// a cancelled or faulted run still shows as cancelled or faulted to anyone
				// awaiting m_task.
				return t;
			}, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default).Unwrap();
			return m_task;
		}

		protected override Task CreateTask()
		{
			return SetTask(RunWorker());
		}

		protected override Task AppendTask()
		{
			// The new run starts only after the previous task has ended, whatever its outcome.
			return SetTask(m_task.ContinueWith(t => RunWorker(), TaskScheduler.Default).Unwrap());
		}

		protected override Task GetTask()
		{
			return m_task;
		}

		protected override void SaveJointTask(List<Task> tasks)
		{
			CancellationToken jointToken = m_cancelJointTask.Token;

			m_task = Task.Factory.ContinueWhenAll(tasks.ToArray(), ended =>
			{
				var last = ended[ended.Length - 1];
				lock (GetLock())
				{
					// If the joint token has been cancelled, nothing is reported and the task list
					// is left as it is.
					if (jointToken.IsCancellationRequested)
						return last;
					ClearTaskList();
				}

				// With FailOnAnyFault, the first faulted task in list order decides the outcome
				// even when the last task succeeded. For example, with three tasks where the
				// second faulted and the last succeeded, the fault is reported; without
				// FailOnAnyFault, Finish is called.
				var faulted = ended.FirstOrDefault(t => t.IsFaulted);
				if (FailOnAnyFault && faulted != null)
					HandleCancelOrFault(faulted);
				else if (last.IsCanceled || last.IsFaulted)
					HandleCancelOrFault(last);
				else
					Finish();
				return last;
			}, jointToken).Unwrap();
		}

		protected override void FireFinishedEvent(object result = null)
		{
			EventHandlerUtility.Raise(Finished, this, EventArgs.Empty);
		}

		protected override void OnCleanUp()
		{
		}
	}
}
