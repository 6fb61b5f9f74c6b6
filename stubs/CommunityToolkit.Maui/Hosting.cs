// Stand-in for CommunityToolkit.Maui's UseMauiCommunityToolkit, Options and AddTransientWithShellRoute.
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public class Options
{
    public bool ShouldEnableSnackbarOnWindows { get; private set; } = true;

    public void SetShouldEnableSnackbarOnWindows(bool value) => ShouldEnableSnackbarOnWindows = value;
}

public static class AppBuilderExtensions
{
    /// <summary>The options the app configured; the toolkit views here are plain MAUI, so nothing else is registered.</summary>
    public static Options Options { get; } = new();

    /// <summary>
    /// Only runs the options callback on one shared Options and registers nothing, unlike the
    /// toolkit, which also registers its handlers and services.
    /// </summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder, Action<Options>? options = null)
    {
        options?.Invoke(Options);
        return builder;
    }
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddTransientWithShellRoute<TView, TViewModel>(this IServiceCollection services, string route)
        where TView : NavigableElement
        where TViewModel : class, INotifyPropertyChanged
    {
        services.AddTransient<TView>();
        services.AddTransient<TViewModel>();
        Routing.RegisterRoute(route, typeof(TView));
        return services;
    }
}
