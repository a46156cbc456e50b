using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dalrazo.ComunesApi.Middlewares
{
    public static class ConfiguracionDeMiddlewareDeExcepciones
    {
        /// <summary>
        /// Convierte una excepción no controlada del resto de la tubería en una respuesta 500 con un
        /// <see cref="ProblemDetails"/>; si la respuesta ya había empezado, la excepción sigue.
        /// </summary>
        public static void ConfiguraMiddlewareDeExcepciones(this IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.Use(async (p_contexto, p_siguiente) =>
            {
                try
                {
                    await p_siguiente();
                }
                catch (Exception v_excepcion)
                {
                    p_contexto.RequestServices.GetRequiredService<ILoggerFactory>()
                        .CreateLogger(typeof(ConfiguracionDeMiddlewareDeExcepciones))
                        .LogError(v_excepcion, "Excepción no controlada en {Ruta}", p_contexto.Request.Path);
                    if (p_contexto.Response.HasStarted)
                        throw;

                    p_contexto.Response.Clear();
                    p_contexto.Response.StatusCode = StatusCodes.Status500InternalServerError;
                    ProblemDetails v_problema = new ProblemDetails
                    {
                        Status = StatusCodes.Status500InternalServerError,
                        Title = "Internal Server Error",
                        Detail = v_excepcion.Message
                    };
                    await p_contexto.Response.WriteAsJsonAsync(v_problema, (System.Text.Json.JsonSerializerOptions)null, "application/problem+json");
                }
            });
        }
    }
}
