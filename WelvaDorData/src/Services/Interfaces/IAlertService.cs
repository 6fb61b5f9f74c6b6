/*
 * Declares two async prompts that take a title, a message and button labels; only ConfirmAsync
 * yields a value, a bool.
 */
namespace WelvaDor.Data.Services.Interfaces;

public interface IAlertService
{
    Task ShowAsync(string title, string message, string cancel);
    
    Task<bool> ConfirmAsync(string title, string message, string accept, string cancel);
}
