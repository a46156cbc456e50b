/*
 * Tests the /batch endpoint. Each part of the request body is a raw HTTP/1.1 request, and the body
 * is posted with a chosen Content-Type. The multipart/batch answer is split back into one text per
 * part with MultipartReader. The tests cover ordered execution with a status for each part,
 * authorization checked per part, and rejection of malformed batches.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Net.Http.Headers;
using Xunit;

namespace Dalrazo.Api.BaseAplicacion.Tests
{
    public class LotesTests
    {
        /// <summary>
        /// Wraps one raw request as a part under boundary "lote"; the empty line ends the part
        /// headers, and the caller's text must end each of its own header lines with CRLF.
        /// </summary>
        private static string Parte(string p_solicitud) =>
            "--lote\r\nContent-Type: application/http; msgtype=request\r\n\r\n" + p_solicitud + "\r\n";

        /// <summary>
        /// p_autorizacion is a whole header line including its CRLF, or empty to send no token; the
        /// empty line before the JSON ends the headers of the embedded request.
        /// </summary>
        private static string Eco(string p_autorizacion) =>
            Parte("POST /pruebas/eco HTTP/1.1\r\nHost: localhost\r\n" + p_autorizacion +
                  "Content-Type: application/json\r\n\r\n{\"nombre\":\"Luis\"}");

        private static async Task<HttpResponseMessage> EnviaLote(IHost p_host, string p_tipo, params string[] p_partes)
        {
            // The closing delimiter "--lote--" follows all parts, and the boundary must match the
            // one in p_tipo for the server to find the parts.
            StringContent v_contenido = new StringContent(string.Concat(p_partes) + "--lote--\r\n");
            // StringContent sets its own text/plain type; replacing it without validation lets a
            // test send a type with no boundary.
            v_contenido.Headers.Remove("Content-Type");
            v_contenido.Headers.TryAddWithoutValidation("Content-Type", p_tipo);
            return await p_host.Cliente().PostAsync("/batch", v_contenido);
        }

        /// <summary>Each part of a multipart/batch answer, as its text.</summary>
        private static async Task<List<string>> Respuestas(HttpResponseMessage p_respuesta)
        {
            Assert.Equal("multipart/batch", p_respuesta.Content.Headers.ContentType.MediaType);
            // The boundary parameter may be quoted, and RemoveQuotes yields the bare value that
            // MultipartReader needs.
            string v_limite = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(p_respuesta.Content.Headers.ContentType.ToString()).Boundary).Value;
            MultipartReader v_lector = new MultipartReader(v_limite, await p_respuesta.Content.ReadAsStreamAsync());
            List<string> v_partes = new List<string>();
            // ReadNextSectionAsync returns null after the closing boundary, which ends the loop.
            for (MultipartSection v_parte = await v_lector.ReadNextSectionAsync(); v_parte != null; v_parte = await v_lector.ReadNextSectionAsync())
            {
                // Every part of the answer must be marked as an HTTP response.
                Assert.Equal("application/http; msgtype=response", v_parte.ContentType);
                v_partes.Add(await new StreamReader(v_parte.Body, Encoding.UTF8).ReadToEndAsync());
            }
            return v_partes;
        }

        [Fact]
        public async Task CadaParteSeEjecutaYSeRespondeEnOrden()
        {
            using IHost v_host = Servidor.Arranca();
            HttpResponseMessage v_respuesta = await EnviaLote(v_host, "multipart/mixed; boundary=lote",
                Parte("GET /pruebas HTTP/1.1\r\nHost: localhost\r\n"),
                Eco("Authorization: Bearer " + Servidor.TokenDeAcceso() + "\r\n"),
                Parte("GET /desconocida HTTP/1.1\r\nHost: localhost\r\n"));

            // The batch as a whole answers 200 even though one part is a 404; each part's status
            // lives inside its own text.
            Assert.Equal(HttpStatusCode.OK, v_respuesta.StatusCode);
            List<string> v_partes = await Respuestas(v_respuesta);
            Assert.Equal(3, v_partes.Count);
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", v_partes[0]);
            // The part carries the same headers a direct call would, Content-Language and
            // api-supported-versions.
            Assert.Contains("\r\nContent-Language: es-ES\r\n", v_partes[0]);
            Assert.Contains("\r\napi-supported-versions: 1.0\r\n", v_partes[0]);
            // The culture name es-ES in the body shows that the request culture is applied inside
            // a part as well.
            Assert.EndsWith("\r\n\r\n{\"marca\":\"registrada por el módulo\",\"idioma\":\"es-ES\"}", v_partes[0]);
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", v_partes[1]);
            Assert.Contains("\"saludo\":\"Hola, Luis\"", v_partes[1]);
            Assert.StartsWith("HTTP/1.1 404 Not Found\r\n", v_partes[2]);
            // Ending on the empty line means the 404 part has no body.
            Assert.EndsWith("\r\n\r\n", v_partes[2]);
        }

        [Fact]
        public async Task UnaParteSinTokenRecibe401()
        {
            using IHost v_host = Servidor.Arranca();
            List<string> v_partes = await Respuestas(await EnviaLote(v_host, "multipart/mixed; boundary=lote", Eco("")));
            // Eco("") sends no Authorization line, so this single part gets 401, while Respuestas
            // still requires a valid multipart/batch answer for the whole batch.
            Assert.StartsWith("HTTP/1.1 401 Unauthorized\r\n", v_partes.Single());
        }

        [Fact]
        public async Task UnLoteSinLimiteOConUnaParteQueNoEsSolicitudSeRechaza()
        {
            using IHost v_host = Servidor.Arranca();
            string v_parte = Parte("GET /pruebas HTTP/1.1\r\nHost: localhost\r\n");
            // The first call omits the boundary and the second sends a part that is not a request
            // line; each whole batch must be refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await EnviaLote(v_host, "multipart/mixed", v_parte)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await EnviaLote(v_host, "multipart/mixed; boundary=lote", Parte("esto no es una solicitud"))).StatusCode);
        }
    }
}
