/*
 * Runs an async method to its end from synchronous code (constructors, event handlers). The task
 * runs on the calling thread under a context of its own that pumps its continuations, so code that
 * touches the pages stays on the thread that called it and nothing waits on itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace BolsaSanidadCValenciana.Scraper
{
    public static class AsyncHelper
    {
        public static void RunSync(Func<Task> task)
        {
            RunSync(async () => { await task(); return true; });
        }

        public static T RunSync<T>(Func<Task<T>> task)
        {
            var oldContext = SynchronizationContext.Current;
            var context = new PumpingContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                T result = default(T);
                Exception error = null;
                context.Post(async _ =>
                {
                    try
                    {
                        result = await task();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        context.Complete();
                    }
                }, null);
                context.Run();
                if (error != null)
                    ExceptionDispatchInfo.Capture(error).Throw();
                return result;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
        }

        private class PumpingContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();
            private bool _done;

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue)
                {
                    // What is posted once the task has ended runs on the pool, as it would without this context.
                    if (_done)
                    {
                        ThreadPool.QueueUserWorkItem(_ => d(state));
                        return;
                    }
                    _queue.Enqueue((d, state));
                    Monitor.Pulse(_queue);
                }
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public void Complete()
            {
                lock (_queue)
                {
                    _done = true;
                    Monitor.Pulse(_queue);
                }
            }

            public void Run()
            {
                while (true)
                {
                    (SendOrPostCallback, object) item;
                    lock (_queue)
                    {
                        while (_queue.Count == 0 && !_done)
                            Monitor.Wait(_queue);
                        if (_queue.Count == 0)
                            return;
                        item = _queue.Dequeue();
                    }
                    item.Item1(item.Item2);
                }
            }
        }
    }
}
