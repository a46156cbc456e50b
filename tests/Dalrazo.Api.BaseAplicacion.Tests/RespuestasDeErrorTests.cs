/*
 * Checks how the host shapes error responses. An unhandled exception becomes a 500 problem+json
 * with the message in detail, and an exception after the response has started makes the client's
 * read fail. A bodiless 401 gets a standard problem body, an unknown route stays a 404 with an
 * empty body, and a body written by an action is kept.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Dalrazo.Api.BaseAplicacion.Tests
{
    public class RespuestasDeErrorTests
    {
        [Fact]
        public async Task UnaExcepcionSeRespondeCon500YSuMensaje()
        {
            using IHost v_host = Servidor.Arranca();
            HttpResponseMessage v_respuesta = await v_host.Cliente().GetAsync("/pruebas/fallo");

            Assert.Equal(HttpStatusCode.InternalServerError, v_respuesta.StatusCode);
            Assert.Equal("application/problem+json", v_respuesta.Content.Headers.ContentType.MediaType);
            // The detail field must carry the exception message exactly.
            Assert.Equal("Fallo de prueba", (string)JsonNode.Parse(await v_respuesta.Content.ReadAsStringAsync())["detail"]);
        }

        [Fact]
        public async Task UnaExcepcionConLaRespuestaEmpezadaSigue()
        {
            using IHost v_host = Servidor.Arranca();
            // ThrowsAnyAsync accepts any exception type, because the broken response may fail in
            // the client as a status error or as a read error.
            await Assert.ThrowsAnyAsync<Exception>(() => v_host.Cliente().GetStringAsync("/pruebas/fallo-tras-empezar"));
        }

        [Fact]
        public async Task UnErrorSinCuerpoRecibeElCuerpoEstandar()
        {
            using IHost v_host = Servidor.Arranca();
            // No Authorization header is sent, so [Authorize] on eco rejects the request with 401.
            HttpResponseMessage v_respuesta = await v_host.Cliente().PostAsync("/pruebas/eco", new StringContent("{}"));

            Assert.Equal(HttpStatusCode.Unauthorized, v_respuesta.StatusCode);
            Assert.Equal("application/problem+json", v_respuesta.Content.Headers.ContentType.MediaType);
            Assert.Equal(401, (int)JsonNode.Parse(await v_respuesta.Content.ReadAsStringAsync())["status"]);
        }

        [Fact]
        public async Task UnaRutaDesconocidaSigueSinCuerpo()
        {
            using IHost v_host = Servidor.Arranca();
            HttpResponseMessage v_respuesta = await v_host.Cliente().GetAsync("/desconocida");

            Assert.Equal(HttpStatusCode.NotFound, v_respuesta.StatusCode);
            // Unlike the 401 above, a 404 from an unmatched route is given no body.
            Assert.Empty(await v_respuesta.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ElCuerpoAMedidaDeUnaAccionSeRespeta()
        {
            using IHost v_host = Servidor.Arranca();
            HttpResponseMessage v_respuesta = await v_host.Cliente().GetAsync("/pruebas/a-medida");

            Assert.Equal(HttpStatusCode.Conflict, v_respuesta.StatusCode);
            Assert.Equal("{\"motivo\":\"a medida\"}", await v_respuesta.Content.ReadAsStringAsync());
        }
    }
}
