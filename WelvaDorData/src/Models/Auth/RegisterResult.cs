/*
 * Outcome of registration. Only the Success and Failed factories can create instances.
 */
namespace WelvaDor.Data.Models.Auth
{
    public class RegisterResult
    {
        public bool Succeeded { get; }
        public string? ErrorMessage { get; }

        private RegisterResult(bool succeeded, string? errorMessage = null)
        {
            Succeeded = succeeded;
            ErrorMessage = errorMessage;
        }

        public static RegisterResult Success() => new(true);

        /// <summary>
        /// Errors are joined with "; ", so Failed("x", "y") gives "x; y". With no errors,
        /// ErrorMessage is null.
        /// </summary>
        public static RegisterResult Failed(params string[] errors) =>
            new(false, errors is { Length: > 0 } ? string.Join("; ", errors) : null);
    }
}
