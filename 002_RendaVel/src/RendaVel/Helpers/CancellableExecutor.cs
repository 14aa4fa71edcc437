/*
 * Runs actions on tasks that share one cancellation token, and lets the caller cancel them all at
 * once and then keep using the same executor with a fresh token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RendaVel.Helpers
{
    public class CancellableExecutor
    {
        private CancellationTokenSource cts = new CancellationTokenSource();
        private CancellationToken token = CancellationToken.None;

        public CancellableExecutor()
        {
            token = cts.Token;
        }

        public Task Execute(Action<CancellationToken> action, TaskCreationOptions options)
        {
            // The token is passed to StartNew, so a task still queued when Cancel runs is not
            // started.
            return Task.Factory.StartNew(() =>
            {
                action(token);
            }, token, options, TaskScheduler.Current);
        }

        public void Cancel()
        {
            // After cancelling, the old source is disposed and replaced, so later Execute calls
            // get a live token instead of one that is already cancelled.
            cts.Cancel();
            cts.Dispose();
            cts = new CancellationTokenSource();
            token = cts.Token;
        }
    }
}
