// Stand-in for Jalterex.Functional: the Result steps chained on a task that yields a Result.
using System;
using System.Threading.Tasks;

namespace Jalterex.Functional
{
    public static class TaskResultExtensions
    {
        public static async Task<Result> OnSuccess(this Task<Result> task, Action action) => (await task).OnSuccess(action);

        public static async Task<Result<T>> OnSuccess<T>(this Task<Result<T>> task, Action<T> action) => (await task).OnSuccess(action);

        public static async Task<Result<T>> OnSuccess<T>(this Task<Result<T>> task, Func<T, Task> action) => await (await task).OnSuccess(action);

        /// <summary>On success runs the next operation and yields its result; a failure passes on unchanged.</summary>
        public static async Task<Result<TNext>> OnSuccess<TNext>(this Task<Result> task, Func<Task<Result<TNext>>> next)
        {
            var result = await task;
            return result.IsSuccess ? await next() : Result.Fail<TNext>(result.Error);
        }

        public static async Task<Result> OnFailure(this Task<Result> task, Action action) => (await task).OnFailure(action);

        public static async Task<Result> OnFailure(this Task<Result> task, Action<Result> action)
        {
            var result = await task;
            if (result.IsFailure)
            {
                action(result);
            }
            return result;
        }

        public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> task, Action action) => (await task).OnFailure(action);

        public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> task, Func<Task> action)
        {
            var result = await task;
            if (result.IsFailure)
            {
                await action();
            }
            return result;
        }

        public static async Task<Result> OnBoth(this Task<Result> task, Action action)
        {
            var result = await task;
            action();
            return result;
        }

        /// <summary>Turns a success whose value fails the check into a failure with the given error.</summary>
        public static Task<Result<T>> Ensure<T>(this Task<Result<T>> task, Func<T, bool> predicate, string error) => task.Ensure(predicate, error, null);

        /// <summary>As Ensure, and runs onFailed when the check fails.</summary>
        public static async Task<Result<T>> Ensure<T>(this Task<Result<T>> task, Func<T, bool> predicate, string error, Action onFailed) => (await task).Ensure(predicate, error, onFailed);

        /// <summary>Hands the result to whenTrue or whenFalse, as the condition on it says.</summary>
        public static async Task<Result> Conditional<T>(this Task<Result<T>> task, Func<Result<T>, bool> condition,
            Func<Result<T>, Result> whenTrue, Func<Result<T>, Task<Result>> whenFalse)
        {
            var result = await task;
            return condition(result) ? whenTrue(result) : await whenFalse(result);
        }
    }
}
