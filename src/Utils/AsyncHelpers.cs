using System;
using System.Threading.Tasks;

namespace iPrint.Common.Utils
{
    public static class AsyncHelpers
    {
        /// <summary>
        /// Runs the task on the thread pool and blocks until it completes, returning its result.
        /// Running it off the caller's synchronization context keeps the wait from deadlocking.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
