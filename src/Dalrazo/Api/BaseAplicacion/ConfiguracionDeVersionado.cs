/*
 * Registers API versioning on the service collection so that a request picks its version through
 * the x-version header and falls back to the default version when the header is absent. It also
 * registers the versioned API explorer, which groups endpoints by version for documentation.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.Api.BaseAplicacion
{
	
	/// <summary>This class prepares the API for handling versions in a way advisable for REST
	/// APIs.</summary>
	public static class ConfiguracionDeVersionado
    {
		/// <summary>Sets up the versioning of the API.</summary>
		/// <param name="p_serviciosCliente">Application client's service collection.</param>
		public static void ConfigurarVersionado( this IServiceCollection p_serviciosCliente )
        {
            // Extension method; it must run during service registration, before the container is
            // built, for these options to take effect.
            p_serviciosCliente.AddApiVersioning( p_configuracion =>
                                                 {
                                                    // A request that names no version is served by this
                                                    // default.
                                                    p_configuracion.DefaultApiVersion = ApiVersion.Default;
                                                    // A request with no x-version header is routed to
                                                    // the default version rather than rejected.
                                                    p_configuracion.AssumeDefaultVersionWhenUnspecified = true;
                                                    // Adds version headers such as
                                                    // api-supported-versions to responses; the batch
                                                    // examples show this header.
                                                    p_configuracion.ReportApiVersions = true;
                                                    // The version is read from the x-version request
                                                    // header by this reader.
                                                    p_configuracion.ApiVersionReader = new HeaderApiVersionReader( "x-version" );
                                                 });

            // Groups endpoint descriptions by API version so that each version can have its own
            // documentation group.
            p_serviciosCliente.AddVersionedApiExplorer( p_opciones =>
                                                        {
                                                            // The group name is a literal v followed by the
                                                            // version number.
                                                            p_opciones.GroupNameFormat = "'v'VVV";
                                                        });
        }
    }
}
