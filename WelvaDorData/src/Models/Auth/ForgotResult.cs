/*
 * Outcome of a forgot-password operation. The private constructor means instances come only from
 * Success or Failed.
 */
namespace WelvaDor.Data.Models.Auth
{
    public class ForgotResult
    {
        public bool Succeeded { get; }
        public string? ErrorMessage { get; }

        private ForgotResult(bool succeeded, string? errorMessage = null)
        {
            Succeeded = succeeded;
            ErrorMessage = errorMessage;
        }

        public static ForgotResult Success() => new(true);

        /// <summary>
        /// Errors are joined with "; ", so Failed("a", "b") gives "a; b". With no errors,
        /// ErrorMessage is null.
        /// </summary>
        public static ForgotResult Failed(params string[] errors) =>
            new(false, errors is { Length: > 0 } ? string.Join("; ", errors) : null);
    }
}
