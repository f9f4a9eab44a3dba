using System;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Common.CoreStandard.Helpers
{
    /// <summary>
    /// Runs an async method to its end on the calling thread, in a context of its own, so awaiting
    /// continuations do not need the (blocked) caller's context.
    /// </summary>
    public static class AsyncHelpers
    {
        public static void RunSync(Func<Task> task)
        {
            AsyncContext.Run(task);
        }

        public static T RunSync<T>(Func<Task<T>> task)
        {
            return AsyncContext.Run(task);
        }
    }
}
