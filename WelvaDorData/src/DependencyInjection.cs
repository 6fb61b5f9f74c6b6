/*
 * Registers the calendar season service as scoped, one instance per scope, and returns the same
 * collection so calls can chain.
 */
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Extensions.DependencyInjection;

namespace WelvaDor.Data;

public static class DependencyInjection
{
    public static IServiceCollection AddDataServices(this IServiceCollection services)
    {
        services.AddScoped<ISqlServerCalendarSeasonService, SqlServerCalendarSeasonService>();
        return services;
    }
}
