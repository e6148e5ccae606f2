/*
 * Runs an async plugin delegate on an STA thread and exposes its outcome as a task. A caller
 * already on STA runs it inline; otherwise a new background STA thread runs it and fills a
 * TaskCompletionSource.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UninstallRec.Plugins
{
    internal static class StaTaskRunner
    {
        public static Task<T> RunAsync<T>(Func<Task<T>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Inline means no thread is created, and exceptions thrown before the delegate's first
            // await escape directly.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                return action();
            }

            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                try
                {
                    // The thread blocks here until the delegate's task completes; cancellation is
                    // stored like any failure, so an OperationCanceledException leaves the task
                    // faulted, not canceled.
                    T result = action().GetAwaiter().GetResult();
                    completion.TrySetResult(result);
                }
                catch (OperationCanceledException ex)
                {
                    completion.TrySetException(ex);
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            })
            {
                Name = "UninstallRec Plugin STA Thread",
                IsBackground = true
            };

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return completion.Task;
        }
    }
}
