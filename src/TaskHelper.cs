using System;
using System.Threading.Tasks;

public class TaskHelper
{
    /// <summary>
    /// Runs action with the result at once if the task is done, otherwise on completion. A faulted
    /// task makes Result throw inside that call.
    /// </summary>
    public static void RunOnComplete<T>(Task<T> tasks, Action<T> action)
    {
        if (tasks.IsCompleted)
        {
            if (action != null)
                action(tasks.Result);
        }
        else
        {
            tasks.GetAwaiter().OnCompleted(() =>
            {
                if (action != null)
                    action(tasks.Result);
            });
        }
    }
}
