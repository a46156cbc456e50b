using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace Dalrazo.ComunesApi.Middlewares
{
    public static class ConfiguracionDeMiddlewareDeEjecucionEnLotes
    {
        /// <summary>
        /// Atiende en <paramref name="p_ruta"/> las solicitudes por lotes: un POST
        /// <c>multipart/mixed</c> cuyas partes son solicitudes HTTP completas, que se ejecutan en
        /// orden por el resto de la tubería y se responden juntas como <c>multipart/batch</c>.
        /// </summary>
        public static void ConfiguraMiddlewareDeEjecucionEnLotes(this IApplicationBuilder p_aplicacion, string p_ruta)
        {
            p_aplicacion.Use(async (p_contexto, p_siguiente) =>
            {
                if (!HttpMethods.IsPost(p_contexto.Request.Method) || !p_contexto.Request.Path.Equals(p_ruta, StringComparison.OrdinalIgnoreCase) ||
                    !MediaTypeHeaderValue.TryParse(p_contexto.Request.ContentType, out MediaTypeHeaderValue v_tipo) ||
                    !v_tipo.MediaType.Equals("multipart/mixed", StringComparison.OrdinalIgnoreCase))
                {
                    await p_siguiente(p_contexto);
                    return;
                }

                List<HttpRequestFeature> v_solicitudes = await LeeSolicitudes(p_contexto, HeaderUtilities.RemoveQuotes(v_tipo.Boundary).Value);
                if (v_solicitudes == null)
                {
                    p_contexto.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }

                string v_limite = Guid.NewGuid().ToString();
                StringBuilder v_respuesta = new StringBuilder();
                IHttpContextFactory v_fabrica = p_contexto.RequestServices.GetRequiredService<IHttpContextFactory>();
                foreach (HttpRequestFeature v_solicitud in v_solicitudes)
                {
                    v_respuesta.Append("--").Append(v_limite).Append("\r\n")
                        .Append("Content-Type: application/http; msgtype=response\r\n\r\n");
                    await EjecutaSolicitud(v_fabrica, v_solicitud, p_siguiente, v_respuesta);
                }
                v_respuesta.Append("--").Append(v_limite).Append("--\r\n");

                p_contexto.Response.StatusCode = StatusCodes.Status200OK;
                p_contexto.Response.ContentType = "multipart/batch; boundary=" + v_limite;
                await p_contexto.Response.WriteAsync(v_respuesta.ToString());
            });
        }

        /// <summary>Lee las solicitudes de cada parte; null si el lote está mal formado.</summary>
        private static async Task<List<HttpRequestFeature>> LeeSolicitudes(HttpContext p_contexto, string p_limite)
        {
            if (string.IsNullOrEmpty(p_limite))
                return null;

            List<HttpRequestFeature> v_solicitudes = new List<HttpRequestFeature>();
            MultipartReader v_lector = new MultipartReader(p_limite, p_contexto.Request.Body);
            try
            {
                for (MultipartSection v_parte = await v_lector.ReadNextSectionAsync(); v_parte != null; v_parte = await v_lector.ReadNextSectionAsync())
                {
                    MemoryStream v_contenido = new MemoryStream();
                    await v_parte.Body.CopyToAsync(v_contenido);
                    HttpRequestFeature v_solicitud = LeeSolicitud(v_contenido.ToArray());
                    if (v_solicitud == null)
                        return null;

                    // Each part runs with the scheme and host of the batch request.
                    v_solicitud.Scheme = p_contexto.Request.Scheme;
                    v_solicitud.Headers.Host = p_contexto.Request.Host.Value;
                    v_solicitudes.Add(v_solicitud);
                }
            }
            catch (Exception v_excepcion) when (v_excepcion is IOException || v_excepcion is InvalidDataException)
            {
                return null;
            }
            return v_solicitudes;
        }

        /// <summary>
        /// Lee una solicitud HTTP completa (línea de solicitud, cabeceras, línea en blanco y
        /// cuerpo); null si no lo es.
        /// </summary>
        private static HttpRequestFeature LeeSolicitud(byte[] p_contenido)
        {
            int v_posicion = 0;
            string[] v_lineaDeSolicitud = LeeLinea(p_contenido, ref v_posicion).Split(' ');
            if (v_lineaDeSolicitud.Length != 3 || !v_lineaDeSolicitud[2].StartsWith("HTTP/") || !v_lineaDeSolicitud[1].StartsWith("/"))
                return null;

            string v_destino = v_lineaDeSolicitud[1];
            int v_consulta = v_destino.IndexOf('?');
            HttpRequestFeature v_solicitud = new HttpRequestFeature
            {
                Method = v_lineaDeSolicitud[0],
                Protocol = v_lineaDeSolicitud[2],
                Path = Uri.UnescapeDataString(v_consulta < 0 ? v_destino : v_destino.Substring(0, v_consulta)),
                QueryString = v_consulta < 0 ? "" : v_destino.Substring(v_consulta),
                RawTarget = v_destino
            };

            for (string v_linea = LeeLinea(p_contenido, ref v_posicion); v_linea.Length > 0; v_linea = LeeLinea(p_contenido, ref v_posicion))
            {
                int v_separador = v_linea.IndexOf(':');
                if (v_separador <= 0)
                    return null;
                string v_nombre = v_linea.Substring(0, v_separador).Trim();
                v_solicitud.Headers[v_nombre] = StringValues.Concat(v_solicitud.Headers[v_nombre], v_linea.Substring(v_separador + 1).Trim());
            }

            int v_longitud = p_contenido.Length - v_posicion;
            if (v_solicitud.Headers.ContentLength < v_longitud)
                v_longitud = (int)v_solicitud.Headers.ContentLength.Value;
            v_solicitud.Body = new MemoryStream(p_contenido, v_posicion, v_longitud, false);
            return v_solicitud;
        }

        /// <summary>Lee una línea terminada en CRLF o LF a partir de <paramref name="p_posicion"/>.</summary>
        private static string LeeLinea(byte[] p_contenido, ref int p_posicion)
        {
            int v_inicio = p_posicion;
            int v_fin = Array.IndexOf(p_contenido, (byte)'\n', v_inicio);
            if (v_fin < 0)
                v_fin = p_contenido.Length;
            p_posicion = Math.Min(v_fin + 1, p_contenido.Length);
            return Encoding.UTF8.GetString(p_contenido, v_inicio, v_fin - v_inicio).TrimEnd('\r');
        }

        /// <summary>
        /// Ejecuta una solicitud en un contexto propio (con su propio ámbito de servicios) y añade su
        /// respuesta completa al lote.
        /// </summary>
        private static async Task EjecutaSolicitud(IHttpContextFactory p_fabrica, HttpRequestFeature p_solicitud, RequestDelegate p_siguiente, StringBuilder p_respuesta)
        {
            RespuestaDeParte v_respuesta = new RespuestaDeParte();
            MemoryStream v_cuerpo = new MemoryStream();
            FeatureCollection v_caracteristicas = new FeatureCollection();
            v_caracteristicas.Set<IHttpRequestFeature>(p_solicitud);
            v_caracteristicas.Set<IHttpResponseFeature>(v_respuesta);
            v_caracteristicas.Set<IHttpResponseBodyFeature>(new StreamResponseBodyFeature(v_cuerpo));
            v_respuesta.Cuerpo = v_cuerpo;

            HttpContext v_contexto = p_fabrica.Create(v_caracteristicas);
            try
            {
                await p_siguiente(v_contexto);
                await v_respuesta.Empieza();
                await v_contexto.Response.CompleteAsync();
            }
            finally
            {
                await v_respuesta.Termina();
                p_fabrica.Dispose(v_contexto);
            }

            p_respuesta.Append(p_solicitud.Protocol).Append(' ').Append(v_respuesta.StatusCode).Append(' ')
                .Append(ReasonPhrases.GetReasonPhrase(v_respuesta.StatusCode)).Append("\r\n");
            foreach (KeyValuePair<string, StringValues> v_cabecera in v_respuesta.Headers)
                p_respuesta.Append(v_cabecera.Key).Append(": ").Append(v_cabecera.Value.ToString()).Append("\r\n");
            p_respuesta.Append("\r\n").Append(Encoding.UTF8.GetString(v_cuerpo.ToArray())).Append("\r\n");
        }

        /// <summary>
        /// Respuesta de una parte: guarda las acciones que se registran para cuando la respuesta
        /// empieza (cabeceras que añade la tubería) y termina (como liberar su ámbito de
        /// servicios), y se da por empezada en cuanto tiene cuerpo.
        /// </summary>
        private sealed class RespuestaDeParte : HttpResponseFeature
        {
            private readonly List<(Func<object, Task> Accion, object Estado)> alEmpezar = new List<(Func<object, Task>, object)>();
            private readonly List<(Func<object, Task> Accion, object Estado)> alTerminar = new List<(Func<object, Task>, object)>();
            private bool empezada;

            public MemoryStream Cuerpo { get; set; }

            public override bool HasStarted => empezada || Cuerpo.Length > 0;

            public override void OnStarting(Func<object, Task> p_accion, object p_estado)
            {
                alEmpezar.Insert(0, (p_accion, p_estado));
            }

            public override void OnCompleted(Func<object, Task> p_accion, object p_estado)
            {
                alTerminar.Insert(0, (p_accion, p_estado));
            }

            public async Task Empieza()
            {
                foreach ((Func<object, Task> v_accion, object v_estado) in alEmpezar)
                    await v_accion(v_estado);
                empezada = true;
            }

            public async Task Termina()
            {
                foreach ((Func<object, Task> v_accion, object v_estado) in alTerminar)
                    await v_accion(v_estado);
            }
        }
    }
}
