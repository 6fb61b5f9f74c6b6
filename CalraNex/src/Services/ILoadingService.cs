/*
 * Declares a loading indicator contract: Show with an optional message, then Hide.
 */
namespace CalraNex.Services;

public interface ILoadingService
{
    void Show(string message = "Loading...");
    void Hide();
}
