// Stand-in for Jalterex.Functional: steps chained on a Result, run by its success or failure.
using System;
using System.Threading.Tasks;

namespace Jalterex.Functional
{
    public static class ResultExtensions
    {
        public static Result OnSuccess(this Result result, Action action)
        {
            if (result.IsSuccess)
            {
                action();
            }
            return result;
        }

        public static Result<T> OnSuccess<T>(this Result<T> result, Action action)
        {
            if (result.IsSuccess)
            {
                action();
            }
            return result;
        }

        public static Result<T> OnSuccess<T>(this Result<T> result, Action<T> action)
        {
            if (result.IsSuccess)
            {
                action(result.Value);
            }
            return result;
        }

        public static async Task<Result<T>> OnSuccess<T>(this Result<T> result, Func<T, Task> action)
        {
            if (result.IsSuccess)
            {
                await action(result.Value);
            }
            return result;
        }

        public static Result OnFailure(this Result result, Action action)
        {
            if (result.IsFailure)
            {
                action();
            }
            return result;
        }

        public static Result<T> OnFailure<T>(this Result<T> result, Action action)
        {
            if (result.IsFailure)
            {
                action();
            }
            return result;
        }

        public static Result<T> OnFailure<T>(this Result<T> result, Action<Result<T>> action)
        {
            if (result.IsFailure)
            {
                action(result);
            }
            return result;
        }

        /// <summary>Turns a success whose value fails the check into a failure with the given error, and runs onFailed.</summary>
        public static Result<T> Ensure<T>(this Result<T> result, Func<T, bool> predicate, string error, Action onFailed)
        {
            if (result.IsFailure || predicate(result.Value))
            {
                return result;
            }
            onFailed?.Invoke();
            return Result.Fail<T>(error);
        }

        /// <summary>Runs the function whatever the outcome and returns what it returns.</summary>
        public static TOut OnBoth<T, TOut>(this Result<T> result, Func<Result<T>, TOut> func) => func(result);
    }
}
