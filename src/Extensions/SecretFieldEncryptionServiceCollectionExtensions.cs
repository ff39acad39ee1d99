/*
 * Binds the "SecretFieldEncryption" configuration section to the encryption options and registers
 * the AES-GCM implementation as a singleton. TryAddSingleton keeps an earlier
 * ISecretFieldEncryption registration, so repeated calls or a custom implementation added first
 * are left in place.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using CYVITIX.Service.Base.Security;

namespace CYVITIX.Service.Base.Extensions;

public static class SecretFieldEncryptionServiceCollectionExtensions
{
    public static IServiceCollection AddSecretFieldEncryption(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.Configure<SecretFieldEncryptionOptions>(configuration.GetSection("SecretFieldEncryption"));
        services.TryAddSingleton<ISecretFieldEncryption, AesGcmSecretFieldEncryption>();

        return services;
    }
}
