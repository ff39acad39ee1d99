/*
 * Binds the "UkSpelling" section to the spelling configuration and registers the file-based
 * dictionary as a singleton. The TryAdd call keeps any IUkSpellingDictionary registered
 * beforehand, and null arguments throw immediately.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using CYVITIX.Service.Base.Spelling;

namespace CYVITIX.Service.Base.Extensions;

public static class UkSpellingServiceCollectionExtensions
{
    public static IServiceCollection AddUkSpelling(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.Configure<UkSpellingConfiguration>(configuration.GetSection("UkSpelling"));
        services.TryAddSingleton<IUkSpellingDictionary, FileUkSpellingDictionary>();
        return services;
    }
}
