/*
 * Blocks the caller until a task completes and returns a generic task's result; a faulted task
 * throws from Wait.
 */
using System.Threading.Tasks;

namespace Pelredex
{
    public static class TaskExtension
    {
        public static T Sync<T>(this Task<T> task)
        {
            task.Wait();
            return task.Result;
        }

        public static void Sync(this Task task)
        {
            task.Wait();
        }
    }
}
