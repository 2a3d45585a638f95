// Stand-in for Jalterex.Functional: the outcome of an operation, success or failure with an error text.
namespace Jalterex.Functional
{
    public class Result
    {
        protected Result(bool isSuccess, string error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public string Error { get; }

        public static Result Ok() => new Result(true, null);

        public static Result<T> Ok<T>(T value) => new Result<T>(true, null, value);

        public static Result Fail(string error) => new Result(false, error);

        public static Result<T> Fail<T>(string error) => new Result<T>(false, error, default(T));
    }

    public class Result<T> : Result
    {
        internal Result(bool isSuccess, string error, T value) : base(isSuccess, error)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
