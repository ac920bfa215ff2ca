/*
 * Either a success value or an error, built implicitly from whichever one a method returns.
 */
namespace Galdelin.Kiosk.Common
{
    public class Result<T, E>
    {
        private Result(T ok, E error, bool isError)
        {
            Ok = ok;
            Error = error;
            IsError = isError;
        }

        public T Ok { get; }

        public E Error { get; }

        public bool IsError { get; }

        public bool TryGetSuccess(out T value)
        {
            value = Ok;
            return !IsError;
        }

        public static implicit operator Result<T, E>(T ok) => new(ok, default, false);

        public static implicit operator Result<T, E>(E error) => new(default, error, true);
    }
}
