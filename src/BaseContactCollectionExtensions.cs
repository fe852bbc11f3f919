/*
 * Registers this library's import/export services with the dependency injection container. The
 * token provider settings are read from configuration once and then shared as a singleton, while
 * the partner import/export service is created once per scope.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Common.Configs;

namespace GALREVAN.BaseContact.ImportExportBusiness
{
    public static class BaseContactCollectionExtensions
    {
        public static IServiceCollection RegisterBaseContactImportExportComponents(
            this IServiceCollection services, IConfiguration configuration)
        {
            // If the TokenProviderSettings section is absent, Get returns null, and that null is
            // what the singleton factory hands out.
            var tokenProviderSettings = configuration.GetSection("TokenProviderSettings")
                                                     .Get<TokenProviderSettings>();

            services.AddSingleton(typeof(TokenProviderSettings), _ => tokenProviderSettings);
            services.AddScoped<IRespartnerImportExportService, RespartnerImportExportService>();

            return services;
        }
    }
}
