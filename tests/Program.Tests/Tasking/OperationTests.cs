/*
 * Exercises the tasking library: an Operation runs a worker delegate on a task and raises
 * Finished, Cancelled or Faulted, and a second Start during a run is handled by its duplicate
 * mode. Workers block on ManualResetEventSlim gates so a test can act while a run is still in
 * progress, then release them. OperationWithProgress and ProcessWithProgress deliver reports
 * through Progress<T>, which posts them, so those tests wait on events rather than on the task
 * alone. OperationWithStatus turns progress and a StatusResult into Message and error state, and
 * AggregateOperation shows its highest-priority running member. Every wait is bounded by Timeout,
 * so a hang fails the test instead of stalling the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.Tools.Tasking;
using Xunit;

#pragma warning disable xUnit1031 // the operations are driven from a plain thread

namespace Program.Tests.Tasking
{
    public class OperationTests
    {
        /// <summary>
        /// Bound for every wait, so a worker that never ends fails its test after ten seconds
        /// rather than hanging the whole run.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Fact]
        public void StartRunsWorkerAndFinishedCarriesResult()
        {
            // The worker gets the Start argument and a token; with 21 both the task result and
            // Finished's e.Value are 42.
            var op = new Operation<int, int>((x, token) => x * 2);
            int finished = 0;
            op.Finished += (s, e) => finished = e.Value;

            Task<int> task = op.Start(21);

            Assert.True(task.Wait(Timeout));
            Assert.Equal(42, task.Result);
            Assert.Equal(42, finished);
            // Expected false once the task has completed, so the running flag is cleared no later
            // than the task's end.
            Assert.False(op.IsRunning);
        }

        [Fact]
        public void CancelEndsRunAsCancelled()
        {
            var started = new ManualResetEventSlim();
            // Signals that it started, blocks until the token is cancelled, then throws so the
            // task is expected to end Canceled.
            var op = new Operation<int>(token =>
            {
                started.Set();
                token.WaitHandle.WaitOne();
                token.ThrowIfCancellationRequested();
                return 1;
            });
            bool cancelled = false, finished = false;
            op.Cancelled += (s, e) => cancelled = true;
            op.Finished += (s, e) => finished = true;

            Task<int> task = op.Start();
            // Waiting here makes Cancel hit a running worker, not one still queued.
            Assert.True(started.Wait(Timeout));
            op.Cancel();

            // Wait on a cancelled task throws AggregateException; Cancelled must have been raised
            // and Finished not.
            Assert.Throws<AggregateException>(() => task.Wait(Timeout));
            Assert.True(task.IsCanceled);
            Assert.True(cancelled);
            Assert.False(finished);
            Assert.False(op.IsRunning);
        }

        [Fact]
        public void NotAllowedCancelThrows()
        {
            var gate = new ManualResetEventSlim();
            // With AllowCancellation false, Cancel on a running operation throws; the gate then
            // lets the worker end so no task is left blocked.
            var op = new Operation<int>(token => { gate.Wait(); return 1; }) { AllowCancellation = false };
            var task = op.Start();

            Assert.Throws<InvalidOperationException>(() => op.Cancel());
            gate.Set();
            Assert.True(task.Wait(Timeout));
        }

        [Fact]
        public void FaultRaisesFaultedWithException()
        {
            // The explicit Func type fixes which delegate type the throw-only lambda becomes.
            var op = new Operation<int>(new Func<CancellationToken, int>(token => { throw new InvalidOperationException("boom"); }));
            Exception fault = null;
            op.Faulted += (s, e) => fault = e.Exception;

            Assert.Throws<AggregateException>(() => op.Start().Wait(Timeout));
            // Faulted carries the task's AggregateException, so the worker's own exception is its
            // InnerException.
            Assert.Equal("boom", fault.InnerException.Message);
            Assert.False(op.IsRunning);
        }

        // Duplicate starts: a worker blocked on a gate, started twice under each policy.
        [Fact]
        public void DuplicateStartReturnCurrentRunsOnce()
        {
            var gate = new ManualResetEventSlim();
            int runs = 0;
            // Reject mode: a Start during a run returns the running task, and the worker runs
            // once.
            var op = new Operation<int>(token => { Interlocked.Increment(ref runs); gate.Wait(); return runs; }, DuplicateProcessMode.Reject);

            var first = op.Start();
            var second = op.Start();
            gate.Set();

            Assert.Same(first, second);
            Assert.True(first.Wait(Timeout));
            Assert.Equal(1, runs);
        }

        [Fact]
        public void DuplicateStartThrowModeThrows()
        {
            var gate = new ManualResetEventSlim();
            var op = new Operation<int>(token => { gate.Wait(); return 1; }, DuplicateProcessMode.Throw);
            var first = op.Start();

            // Throw mode: Start during a run throws InvalidOperationException; Record.Exception
            // captures it so the gate can still be set and the first run finish.
            Assert.IsType<InvalidOperationException>(Record.Exception(() => { op.Start(); }));
            gate.Set();
            Assert.True(first.Wait(Timeout));
        }

        [Theory]
        [InlineData(DuplicateProcessMode.Reject)]
        [InlineData(DuplicateProcessMode.Throw)]
        public void DuplicateStartRefusedLeavesTheRunningArgument(DuplicateProcessMode mode)
        {
            // The worker reads its argument when it runs: queued behind a gate on an exclusive scheduler, it runs
            // after the refused Start.
            var gate = new ManualResetEventSlim();
            var factory = new TaskFactory(new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler);
            factory.StartNew(() => gate.Wait());
            // Factory makes the operation schedule its worker on the exclusive scheduler, behind
            // the gate task.
            var op = new Operation<int, int>((x, token) => x, mode) { Factory = factory };

            var first = op.Start(1);
            // Either mode refuses; whether it throws is ignored here. A result of 1 shows the
            // refused call did not replace the queued run's argument.
            Record.Exception(() => { op.Start(2); });
            gate.Set();

            Assert.True(first.Wait(Timeout));
            Assert.Equal(1, first.Result);
        }

        [Fact]
        public void DuplicateStartRunManyFinishesOnceAfterAll()
        {
            var gate = new ManualResetEventSlim();
            // Allow mode: both starts run at once, each with its own argument, both held at the
            // gate.
            var op = new Operation<int, int>((x, token) => { gate.Wait(); return x; }, DuplicateProcessMode.Allow);
            var results = new List<int>();
            var done = new ManualResetEventSlim();
            op.Finished += (s, e) => { results.Add(e.Value); done.Set(); };

            op.Start(1);
            op.Start(2);
            // Counts both runs still pending.
            Assert.Equal(2, op.NumConcurrentTasks);
            gate.Set();

            Assert.True(done.Wait(Timeout));
            // The pause gives a second Finished time to arrive; the single value 2 means Finished
            // is raised once, for the last started run, after all have ended.
            Thread.Sleep(100);
            Assert.Equal(new[] { 2 }, results);
            Assert.False(op.IsRunning);
        }

        [Fact]
        public void DuplicateStartCancelAndReplaceRunsTheNewOne()
        {
            var started = new ManualResetEventSlim();
            // Only the run with argument 1 blocks, and it throws once cancelled.
            var op = new Operation<int, int>((x, token) =>
            {
                if (x == 1)
                {
                    started.Set();
                    token.WaitHandle.WaitOne();
                    token.ThrowIfCancellationRequested();
                }
                return x;
            }, DuplicateProcessMode.Restart);
            var results = new List<int>();
            bool cancelled = false;
            var done = new ManualResetEventSlim();
            op.Finished += (s, e) => { results.Add(e.Value); done.Set(); };
            op.Cancelled += (s, e) => cancelled = true;

            op.Start(1);
            Assert.True(started.Wait(Timeout));
            // Restart mode: this Start cancels the blocked run and starts one with 2; only 2
            // reaches Finished, and the replaced run raises no Cancelled.
            var second = op.Start(2);

            Assert.True(second.Wait(Timeout));
            Assert.True(done.Wait(Timeout));
            Assert.Equal(new[] { 2 }, results);
            Assert.False(cancelled);
            Assert.False(op.IsRunning);
        }

        [Fact]
        public void ProgressReportsReachProgressReported()
        {
            // Progress<T> posts to the context of the starting thread: the pool here, not xunit's few threads.
            SynchronizationContext.SetSynchronizationContext(null);
            // The worker reports 50 percent once and succeeds; ProgressReported passes the report
            // as e.Value.
            var op = new OperationWithProgress<StatusResult, IProgressPercentage>((progress, token) =>
            {
                progress.Report(new ProgressPercentageArgs(50));
                return StatusResult.Success;
            });
            var reported = new ManualResetEventSlim();
            double percent = 0;
            op.ProgressReported += (s, e) => { percent = e.Value.CompletionPercent; reported.Set(); };

            Assert.True(op.Start().Wait(Timeout));
            // Posted reports can arrive after the task completes, hence this separate wait.
            Assert.True(reported.Wait(Timeout));
            Assert.Equal(50, percent);
        }

        [Fact]
        public void StatusFollowsProgressDetailAndResult()
        {
            // Progress<T> posts to the context of the starting thread: the pool here, not xunit's few threads.
            SynchronizationContext.SetSynchronizationContext(null);
            OperationWithStatus status = null;
            // Declared first so the lambda can capture it; a local cannot be read in its own
            // initializer, and by the time the worker runs it has been assigned.
            status = new OperationWithStatus(new OperationWithProgress<StatusResult, IProgressPercentage>((progress, token) =>
            {
                // Started is raised after the task starts and sets Message to the Description: report after it.
                Assert.True(SpinWait.SpinUntil(() => status.Message == "Loading", Timeout));
                // With UpdateMessage set, Message follows the detail text of the report, which the
                // next spin waits for.
                progress.Report(new ProgressDetailArgs("Downloading", 10));
                Assert.True(SpinWait.SpinUntil(() => status.Message == "Downloading", Timeout));
                // An Error result with a detail makes HasError true, WasSuccessful false and
                // ErrorMessage that detail.
                return new StatusResult(StatusResult.Type.Error, "no link");
            })) { UpdateMessage = true, Description = "Loading" };
            var finished = new ManualResetEventSlim();
            status.Finished += (s, e) => finished.Set();

            // True because the wrapped operation is an OperationWithProgress.
            Assert.True(status.SupportsProgress);
            status.Start();

            Assert.True(finished.Wait(Timeout));
            Assert.False(status.IsRunning);
            Assert.True(status.HasError);
            Assert.False(status.WasSuccessful);
            Assert.Equal("no link", status.ErrorMessage);
            Assert.Equal("no link", status.LastResult.Detail);
        }

        [Fact]
        public void ProcessWithProgressRunsWorkerWithArgumentAndReports()
        {
            // Progress<T> posts to the context of the starting thread: the pool here, not xunit's few threads.
            SynchronizationContext.SetSynchronizationContext(null);
            // With count 4 the reports are 25, 50, 75 and 100, from i * 100 / 4.
            var process = new ProcessWithProgress<int, ProgressPercentageArgs>((count, progress, token) =>
            {
                for (int i = 1; i <= count; i++)
                    progress.Report(new ProgressPercentageArgs(i * 100d / count));
            });
            var reports = new List<double>();
            // One signal per report; posted reports may run on different pool threads, so the list
            // is locked and sorted before comparing.
            var four = new CountdownEvent(4);
            process.ProgressReported += (s, e) => { lock (reports) reports.Add(e.Value.CompletionPercent); four.Signal(); };
            bool finished = false;
            process.Finished += (s, e) => finished = true;

            Assert.True(process.Start(4).Wait(Timeout));
            Assert.True(four.Wait(Timeout));
            Assert.True(finished);
            lock (reports)
                Assert.Equal(new[] { 25d, 50d, 75d, 100d }, reports.OrderBy(r => r));
        }

        [Fact]
        public void AggregateShowsHighestPriorityRunningOperation()
        {
            var gateLow = new ManualResetEventSlim();
            var gateHigh = new ManualResetEventSlim();
            // Priorities 1 and 5: while both run, Description is that of priority 5, and it falls
            // back to Loading once that one ends.
            var low = new OperationWithStatus(new Operation<StatusResult>(t => { gateLow.Wait(); return StatusResult.Success; })) { Description = "Loading" };
            var high = new OperationWithStatus(new Operation<StatusResult>(t => { gateHigh.Wait(); return new StatusResult(StatusResult.Type.Error, "lost"); })) { Description = "Connecting" };
            var all = new AggregateOperation();
            all.AddOperation(1, low);
            all.AddOperation(5, high);
            var highDone = new ManualResetEventSlim();
            object sender = null;
            // The aggregate raises Finished with itself as sender; the Error filter picks the high
            // operation's end, since the low one succeeds.
            all.Finished += (s, e) => { if (e.Value.Error) { sender = s; highDone.Set(); } };

            Assert.False(all.IsRunning);
            var lowTask = low.Start();
            // The aggregate counts as running as soon as one member runs.
            Assert.True(all.IsRunning);
            Assert.Equal("Loading", all.Description);
            high.Start();
            Assert.Equal("Connecting", all.Description);

            gateHigh.Set();
            Assert.True(highDone.Wait(Timeout));
            Assert.Same(all, sender);
            Assert.Equal("Loading", all.Description);
            gateLow.Set();
            Assert.True(lowTask.Wait(Timeout));
        }

        [Fact]
        public void FileProgressCompounderAddsPreviousBytes()
        {
            SequentialFileProgress last = null;
            var sink = new Sink<SequentialFileProgress>(p => last = p);

            // Long counts are bytes: 1000 earlier bytes plus half of a 2000-byte file (1000) gives
            // 2000 of 4000, so 50 percent.
            new FileProgressCompounder(sink, 1000L, 4000L).Report(new FileProgress(2000, 1000));
            Assert.True(last.HasBytes);
            Assert.Equal(50, last.CompletionPercent);

            // Int counts are files: 1 earlier file plus half of the current one gives 1.5 of 4, so
            // 37.5 percent.
            new FileProgressCompounder(sink, 1, 4).Report(new FileProgress(2000, 1000));
            Assert.False(last.HasBytes);
            Assert.Equal(37.5, last.CompletionPercent);

            // A file past the int range (3 GiB) counts its bytes in full.
            Assert.Equal(100, new FileProgress(3L << 30, 3L << 30).CompletionPercent);
        }

        [Fact]
        public void GenerateStatusIsCancelledOnlyWhenAllCancelled()
        {
            // Every inner exception, nested ones included, is a cancellation, so the status is
            // Cancelled.
            var cancelled = new AggregateException(new OperationCanceledException(), new AggregateException(new TaskCanceledException()));
            var mixed = new AggregateException(new OperationCanceledException("stop"), new Exception("bad"));

            Assert.True(cancelled.GenerateStatus().Cancelled);
            Assert.True(mixed.GenerateStatus("Failed: ").Error);
            // Detail is the prefix followed by each inner message and a space: "Failed: " + "stop
            // " + "bad ".
            Assert.Equal("Failed: stop bad ", mixed.GenerateStatus("Failed: ").Detail);
        }

        /// <summary>
        /// Runs the action at once on the reporting thread, unlike Progress&lt;T&gt;, so the value
        /// is set before Report returns.
        /// </summary>
        class Sink<T> : IProgress<T>
        {
            readonly Action<T> m_action;
            public Sink(Action<T> action) { m_action = action; }
            public void Report(T value) { m_action(value); }
        }
    }
}
