/*
 * Runs the action with the task's result at once if finished, otherwise from the awaiter's
 * completion callback; faulted tasks throw on Result.
 */
using System;
using System.Threading.Tasks;

public class TaskHelper
{
    public static void RunOnComplete<T>(Task<T> task, Action<T> action)
    {
        if (task.IsCompleted)
        {
            if (action != null)
                action(task.Result);
        }
        else
        {
            task.GetAwaiter().OnCompleted(() =>
            {
                if (action != null)
                    action(task.Result);
            });
        }
    }
}
