/*
 * Checks the OpenAPI document that a started host publishes. The tests read the served YAML at a
 * fixed route and inspect the in-memory model from ISwaggerProvider. They cover which server URL
 * comes from forwarded headers, where the description comes from, and that turning documentation
 * off removes both the document and the UI. Each test starts its own host through Servidor.Arranca
 * and disposes it at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Swagger;
using Xunit;

namespace Dalrazo.Api.BaseAplicacion.Tests
{
    public class DocumentacionTests
    {
        /// <summary>
        /// The document is served as YAML at this route, and the last test checks that the same
        /// route answers 404 once documentation is disabled.
        /// </summary>
        private const string RutaDelDocumento = "/doc/v1/apidepruebas.yaml";

        /// <summary>
        /// Reads the generated "v1" document straight from the Swagger provider, so paths,
        /// components and operations can be checked as objects rather than by parsing YAML.
        /// </summary>
        private static OpenApiDocument Documento(IHost p_host) =>
            p_host.Services.GetRequiredService<ISwaggerProvider>().GetSwagger("v1");

        [Fact]
        public async Task ElDocumentoDescribeLasOperacionesElLoteYLaSeguridad()
        {
            using IHost v_host = Servidor.Arranca();
            // GetStringAsync throws on a non-success status, so this line also proves that the
            // document is served.
            string v_yaml = await v_host.Cliente().GetStringAsync(RutaDelDocumento);
            Assert.Contains("title: Api de Pruebas", v_yaml);

            OpenApiDocument v_documento = Documento(v_host);
            Assert.Contains("/batch", v_documento.Paths.Keys);
            // Single() fails on zero or several entries, so exactly one security scheme must exist
            // and it must be named Bearer.
            Assert.Equal("Bearer", v_documento.Components.SecuritySchemes.Keys.Single());
            // This name comes from the Esquema attribute on Persona, not from the class name.
            Assert.Contains("PersonaDePrueba", v_documento.Components.Schemas.Keys);

            OpenApiOperation v_eco = v_documento.Paths["/pruebas/eco"].Operations[OperationType.Post];
            // Eco carries [Authorize], so it must require the Bearer scheme and list both 401 and
            // 403.
            Assert.Equal("Bearer", v_eco.Security.Single().Keys.Single().Reference.Id);
            Assert.Contains("401", v_eco.Responses.Keys);
            Assert.Contains("403", v_eco.Responses.Keys);
            OpenApiOperation v_marca = v_documento.Paths["/pruebas"].Operations[OperationType.Get];
            // Marca has no [Authorize], so it must have no security requirement and no 401
            // response.
            Assert.Empty(v_marca.Security);
            Assert.DoesNotContain("401", v_marca.Responses.Keys);

            // XML comments from Documentacion:Ruta and the link to the operation in the UI.
            Assert.Equal("Devuelve la marca que registró el módulo.", v_marca.Summary);
            // The expected anchor is the tag Pruebas followed by the operation id PruebasMarca.
            Assert.Equal("#/Pruebas/PruebasMarca", v_marca.ExternalDocs.Url.OriginalString);
        }

        [Fact]
        public async Task LosServidoresSiguenLasCabecerasReenviadas()
        {
            using IHost v_host = Servidor.Arranca();
            // Built by hand because the forwarded headers must be set on this one request.
            HttpRequestMessage v_peticion = new HttpRequestMessage(HttpMethod.Get, RutaDelDocumento);
            v_peticion.Headers.Add("X-Forwarded-Proto", "https");
            v_peticion.Headers.Add("X-Forwarded-Host", "api.ejemplo.test");
            v_peticion.Headers.Add("X-Forwarded-Prefix", "pruebas-api");

            string v_yaml = await (await v_host.Cliente().SendAsync(v_peticion)).Content.ReadAsStringAsync();
            // Stripping CR keeps the match independent of line endings; the expected URL joins the
            // proto, host and prefix: https + api.ejemplo.test + /pruebas-api.
            Assert.Contains("servers:\n  - url: https://api.ejemplo.test/pruebas-api\n", v_yaml.Replace("\r", ""));
        }

        [Fact]
        public void LaDescripcionEsLaDelModuloOLaDeLaConfiguracion()
        {
            // With Prueba:Descripcion set, ModuloDePrueba registers InformacionDelApi, and its
            // text must win over Documentacion:Descripcion; the second host lacks the key and
            // falls back to the configured text.
            using (IHost v_host = Servidor.Arranca(p_configuracion: new Dictionary<string, string> { ["Prueba:Descripcion"] = "Descripción del módulo" }))
                Assert.Equal("Descripción del módulo", Documento(v_host).Info.Description);
            using (IHost v_host = Servidor.Arranca())
                Assert.Equal("Descripción de la configuración", Documento(v_host).Info.Description);
        }

        [Fact]
        public async Task SinHabilitarNoHayDocumentoNiInterfaz()
        {
            using IHost v_host = Servidor.Arranca(p_configuracion: new Dictionary<string, string> { ["Documentacion:Habilitada"] = "false" });
            HttpClient v_cliente = v_host.Cliente();

            Assert.Equal(HttpStatusCode.NotFound, (await v_cliente.GetAsync(RutaDelDocumento)).StatusCode);
            // /index.html is where the UI page is expected; the next request shows the API itself
            // still answers.
            Assert.Equal(HttpStatusCode.NotFound, (await v_cliente.GetAsync("/index.html")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await v_cliente.GetAsync("/pruebas")).StatusCode);
        }
    }
}
