using System;
using System.Linq;
using System.Threading.Tasks;
using CalraNex.Services;
using Microsoft.Extensions.Logging;
namespace CalraNex.Utilities;
public static class TaskUtilities
{
    /// <summary>
    /// Catches exceptions thrown by the task and passes the exception to an optional error handling delegate. This is necessary because WinUI
    /// doesn't handle exceptions from async void methods in a catch handler so we need to catch it and handle if before the  sync void method exits.
    /// </summary>
    /// <param name="task">The task.</param>
    /// <param name="handler">The handle to handle the exception.</param>

    public static async void FireAndForgetSafeAsync(this Task task, IErrorHandler? handler = null)
	{
		try
		{
			// Awaiting rethrows the task's first inner exception rather than an
			// AggregateException.
			await task;
		}
		catch (Exception ex)
		{
			handler?.HandleError(ex);
		}
	}


}
