/*
 * Enables localization from resources under "Recursos" and lets each request pick one of four
 * languages, in regional or neutral form.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;


namespace Dalrazo.Api.BaseAplicacion
{
	public static class ConfiguracionDeIdiomas
	{
		public static void ConfiguraIdioma(this IServiceCollection p_servicios)
		{
			p_servicios.AddLocalization(p_opciones => { p_opciones.ResourcesPath = "Recursos"; });
		}

		public static void UsaIdiomas(this IApplicationBuilder p_aplicacion)
		{
			// The first entry is the default culture, and the chosen culture is also written to
			// the response headers.
			string[] v_idiomas = {"es-ES", "en-GB", "fr-FR", "de-DE", "es", "en", "fr", "de"};
			RequestLocalizationOptions v_opcionesDeIdioma = new RequestLocalizationOptions
				{ApplyCurrentCultureToResponseHeaders = true}
				.SetDefaultCulture(v_idiomas[0])
				.AddSupportedCultures(v_idiomas)
				.AddSupportedUICultures(v_idiomas);

			p_aplicacion.UseRequestLocalization(v_opcionesDeIdioma);
		}
	}
}
