/*
 * Helpers for TPL tasks: they turn an AggregateException into a StatusResult or a message, make
 * completed or delayed tasks, and chain a Task-returning step with Then.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools
{
public static class TaskUtility
{
	public static StatusResult GenerateStatus(this AggregateException aggregateException,String errMsg = "An error occurred", String cancelledMsg = "Operation was canelled")
	{
		aggregateException = aggregateException.Flatten();

		// All returns true on an empty list, so an aggregate with no inner exceptions also counts
		// as cancelled.
		if(aggregateException.InnerExceptions.All(e => e is OperationCanceledException))
			return new StatusResult(StatusResult.Type.Cancelled, cancelledMsg);

		// errMsg is joined without a separator, and each inner message is followed by a space.
		return new StatusResult(StatusResult.Type.Error, errMsg + GenerateMessage(aggregateException));
	}

	public static String FlattenAndGenerateMessage(this AggregateException aggregateException, String separator = " ")
	{
		return GenerateMessage(aggregateException.Flatten(), separator);
	}

	public static String GenerateMessage(this AggregateException aggregateException, String separator = " ")
	{
		var ret = new StringBuilder();
		foreach(var e in aggregateException.InnerExceptions)
			ret.Append(e.Message + separator);

		return ret.ToString();
	}

	public static Task<T> GenerateTaskWithValue<T>(T value)
	{
		// Completes synchronously with no scheduling, unlike Immediate, which queues a delegate
		// and finishes later.
		var src = new TaskCompletionSource<T>();
		src.SetResult(value);
		return src.Task;
	}
	public static Task<T> Immediate<T>(T value)
	{
		return Task.Factory.StartNew<T>(() => value);
	}

	public static Task Immediate()
	{
		return Task.Factory.StartNew(() => { });
	}

	public static Task<T> Delay<T>(TimeSpan time, T value)
	{
		// The value travels as the source's AsyncState and is read back by FinishDelay when the
		// timer fires.
		var src = new TaskCompletionSource<T>(value);

		// run the timer
		Wait<TaskCompletionSource<T>>.For(time, src, FinishDelay);

		return src.Task;
	}
	private static void FinishDelay<T>(TaskCompletionSource<T> task)
	{
		task.SetResult((T)task.Task.AsyncState);
	}
	public static Task Delay(TimeSpan time)
	{
		// Blocks a thread-pool thread in Thread.Sleep for the whole delay.
		return Task.Factory.StartNew(() => Thread.Sleep(time));
	}

	public static Task<T2> Then<T1,T2>(this Task<T1> first, Func<T1, Task<T2>> next)
	{
		if (first == null) throw new ArgumentNullException("first");
		if (next == null) throw new ArgumentNullException("next");

		var tcs = new TaskCompletionSource<T2>();

		first.ContinueWith(delegate 
		{
			// Passing InnerExceptions rather than the AggregateException keeps the result from
			// nesting one aggregate inside another.
			if (first.IsFaulted)
				tcs.TrySetException(first.Exception.InnerExceptions);
			else if (first.IsCanceled)
				tcs.TrySetCanceled();
			else
				try
				{
					var t = next.Invoke(first.Result);
					// A null Task from next cancels the result instead of faulting it.
					if (t == null)
						tcs.TrySetCanceled();
					else
						t.ContinueWith(delegate 
						{
							if (t.IsFaulted) 
								tcs.TrySetException(t.Exception.InnerExceptions);
							else if (t.IsCanceled)
								tcs.TrySetCanceled();
							else
								tcs.TrySetResult(t.Result);
						}, TaskContinuationOptions.ExecuteSynchronously);
				}
				catch(Exception exc)
				{
					// Exceptions thrown synchronously by next fault the result instead of escaping
					// the continuation.
					tcs.TrySetException(exc);
				}
		}, TaskContinuationOptions.ExecuteSynchronously);

		return tcs.Task;
	}
}
}
