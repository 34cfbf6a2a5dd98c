using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SevenDays.Helpers
{
    /// <summary>
    /// TaskExtension Class
    /// </summary>
    public static class TaskExtensionHelper
    {
        /// <summary>
        /// Continues the wth.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="action">The action.</param>
        /// <returns>Task</returns>
        public static Task ContinueInMainThreadWith<T>(this Task<T> task, Action<T> action)
        {
            // FromCurrentSynchronizationContext throws when the caller has no synchronization
            // context. The continuation runs even if the task faulted, and t.Result then rethrows.
            return task.ContinueWith(async t =>
            {
                await MainThread.InvokeOnMainThreadAsync(() => action(t.Result));
            }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
        }
        /// <summary>
        /// Continues the wth.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="action">The action.</param>
        /// <returns>Task</returns>
        public static Task ContinueInMainThreadWith(this Task task, Action action)
        {
            // Runs the action whether the task succeeded, faulted or was cancelled.
            return task.ContinueWith(async t =>
            {
                await MainThread.InvokeOnMainThreadAsync(action);
            }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
        }
    }
}
