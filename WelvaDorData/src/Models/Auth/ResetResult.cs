/*
 * Outcome of a password reset. Only the Success and Failed factories can create instances.
 */
namespace WelvaDor.Data.Models.Auth
{
    public class ResetResult
    {
        public bool Succeeded { get; }
        public string? ErrorMessage { get; }

        private ResetResult(bool succeeded, string? errorMessage = null)
        {
            Succeeded = succeeded;
            ErrorMessage = errorMessage;
        }

        public static ResetResult Success() => new(true);

        /// <summary>
        /// Errors are joined with "; ", so Failed("p", "q") gives "p; q". With no errors,
        /// ErrorMessage is null.
        /// </summary>
        public static ResetResult Failed(params string[] errors) =>
            new(false, errors is { Length: > 0 } ? string.Join("; ", errors) : null);
    }
}
