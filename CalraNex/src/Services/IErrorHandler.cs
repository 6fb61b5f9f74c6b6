namespace CalraNex.Services;

/// <summary>
/// Defines a method for handling errors in the application.
/// </summary>
public interface IErrorHandler
{
    /// <summary>
    /// Handles an exception by processing it appropriately.
    /// </summary>
    /// <param name="ex">The exception to handle.</param>
    void HandleError(Exception ex);
}
