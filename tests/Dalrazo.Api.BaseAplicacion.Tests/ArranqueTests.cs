using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.JsonWebTokens;
using Dalrazo.ComunesApi.Servicios;
using Xunit;

namespace Dalrazo.Api.BaseAplicacion.Tests
{
    public class ArranqueTests
    {
        [Fact]
        public async Task ElModuloSirveSusControladoresYRegistraSusServicios()
        {
            using IHost v_host = Servidor.Arranca();
            JsonNode v_respuesta = JsonNode.Parse(await v_host.Cliente().GetStringAsync("/pruebas"));
            Assert.Equal("registrada por el módulo", (string)v_respuesta["marca"]);
        }

        [Fact]
        public void LasClasesPublicasConServicioSeRegistranConSuAmbito()
        {
            using IHost v_host = Servidor.Arranca();
            using IServiceScope v_ambito1 = v_host.Services.CreateScope();
            using IServiceScope v_ambito2 = v_host.Services.CreateScope();
            IServiceProvider v_servicios1 = v_ambito1.ServiceProvider, v_servicios2 = v_ambito2.ServiceProvider;

            Assert.IsType<ServicioTransitorio>(v_servicios1.GetService<IServicioTransitorio>());
            Assert.NotSame(v_servicios1.GetService<IServicioTransitorio>(), v_servicios1.GetService<IServicioTransitorio>());
            Assert.Same(v_servicios1.GetService<IServicioDeAmbito>(), v_servicios1.GetService<IServicioDeAmbito>());
            Assert.NotSame(v_servicios1.GetService<IServicioDeAmbito>(), v_servicios2.GetService<IServicioDeAmbito>());
            Assert.Same(v_servicios1.GetService<IServicioUnico>(), v_servicios2.GetService<IServicioUnico>());
            // Only exported types are inspected.
            Assert.Null(v_servicios1.GetService<IServicioInterno>());
        }

        [Fact]
        public async Task UnEnsambladoConUnTipoQueNoCargaNoImpideArrancar()
        {
            // "Parcial" exports a type whose base lives in "Falta", which is never loaded.
            PersistedAssemblyBuilder v_falta = new PersistedAssemblyBuilder(new AssemblyName("Falta"), typeof(object).Assembly);
            Type v_base = v_falta.DefineDynamicModule("Falta").DefineType("Falta.Base", TypeAttributes.Public).CreateType();
            PersistedAssemblyBuilder v_parcial = new PersistedAssemblyBuilder(new AssemblyName("Parcial"), typeof(object).Assembly);
            v_parcial.DefineDynamicModule("Parcial").DefineType("Parcial.Derivado", TypeAttributes.Public, v_base).CreateType();
            using MemoryStream v_bytes = new MemoryStream();
            v_parcial.Save(v_bytes);
            Assembly.Load(v_bytes.ToArray());

            using IHost v_host = Servidor.Arranca();
            Assert.IsType<ServicioTransitorio>(v_host.Services.GetService<IServicioTransitorio>());
            Assert.Equal(HttpStatusCode.OK, (await v_host.Cliente().GetAsync("/js/spyswaui.js")).StatusCode);
        }

        private static HttpRequestMessage Eco(string p_token, string p_json = "{\"nombre\":\"Ana\"}")
        {
            HttpRequestMessage v_peticion = new HttpRequestMessage(HttpMethod.Post, "/pruebas/eco")
            {
                Content = new StringContent(p_json, Encoding.UTF8, "application/json")
            };
            if (p_token != null)
                v_peticion.Headers.Authorization = new AuthenticationHeaderValue("Bearer", p_token);
            return v_peticion;
        }

        [Fact]
        public async Task SoloUnTokenDeAccesoVigenteDaAcceso()
        {
            using IHost v_host = Servidor.Arranca();
            HttpClient v_cliente = v_host.Cliente();

            Assert.Equal(HttpStatusCode.OK, (await v_cliente.SendAsync(Eco(Servidor.TokenDeAcceso()))).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await v_cliente.SendAsync(Eco(null))).StatusCode);
            string v_caducado = Servidor.Token(Servidor.ClaveDeAcceso, DateTime.UtcNow.AddHours(-1));
            Assert.Equal(HttpStatusCode.Unauthorized, (await v_cliente.SendAsync(Eco(v_caducado))).StatusCode);
        }

        [Fact]
        public async Task UnTokenDeRefrescoSoloValeConLosParametrosDeRefresco()
        {
            using IHost v_host = Servidor.Arranca();
            string v_refresco = Servidor.Token(Servidor.ClaveDeRefresco, DateTime.UtcNow.AddHours(1));

            Assert.Equal(HttpStatusCode.Unauthorized, (await v_host.Cliente().SendAsync(Eco(v_refresco))).StatusCode);
            ProveedorDeParametrosDeValidacionDelTokenDeRefresco v_proveedor =
                v_host.Services.GetRequiredService<ProveedorDeParametrosDeValidacionDelTokenDeRefresco>();
            Assert.Same(v_proveedor, v_host.Services.GetRequiredService<ProveedorDeParametrosDeValidacionDelTokenDeRefresco>());
            Assert.True((await new JsonWebTokenHandler().ValidateTokenAsync(v_refresco, v_proveedor.Parametros)).IsValid);
        }

        [Fact]
        public async Task FueraDeDesarrolloSeExigeHttps()
        {
            using IHost v_host = Servidor.Arranca("Production");
            HttpResponseMessage v_http = await v_host.Cliente().GetAsync("/pruebas");
            Assert.Equal(HttpStatusCode.Found, v_http.StatusCode);
            Assert.Equal("https", v_http.Headers.Location.Scheme);
            HttpClient v_https = v_host.Cliente();
            v_https.BaseAddress = new Uri("https://localhost/");
            Assert.Equal(HttpStatusCode.OK, (await v_https.GetAsync("/pruebas")).StatusCode);
        }

        [Fact]
        public async Task LaVersionSeLeeDeLaCabeceraXVersion()
        {
            using IHost v_host = Servidor.Arranca();
            HttpClient v_cliente = v_host.Cliente();

            HttpResponseMessage v_sinVersion = await v_cliente.GetAsync("/pruebas");
            Assert.Equal(HttpStatusCode.OK, v_sinVersion.StatusCode);
            Assert.Equal("1.0", v_sinVersion.Headers.GetValues("api-supported-versions").Single());
            HttpRequestMessage v_peticion = new HttpRequestMessage(HttpMethod.Get, "/pruebas");
            v_peticion.Headers.Add("x-version", "9.0");
            Assert.Equal(HttpStatusCode.BadRequest, (await v_cliente.SendAsync(v_peticion)).StatusCode);
        }

        [Fact]
        public async Task ElIdiomaSeEligeEntreLosSoportados()
        {
            using IHost v_host = Servidor.Arranca();
            HttpClient v_cliente = v_host.Cliente();

            foreach ((string v_pedido, string v_elegido) in new[] { ("en-GB", "en-GB"), ("it-IT", "es-ES") })
            {
                HttpRequestMessage v_peticion = new HttpRequestMessage(HttpMethod.Get, "/pruebas");
                v_peticion.Headers.Add("Accept-Language", v_pedido);
                HttpResponseMessage v_respuesta = await v_cliente.SendAsync(v_peticion);
                Assert.Equal(v_elegido, v_respuesta.Content.Headers.ContentLanguage.Single());
                Assert.Equal(v_elegido, (string)JsonNode.Parse(await v_respuesta.Content.ReadAsStringAsync())["idioma"]);
            }
        }

        [Fact]
        public async Task SeSirvenLosFicherosEstaticosDeLaLibreria()
        {
            using IHost v_host = Servidor.Arranca();
            HttpResponseMessage v_respuesta = await v_host.Cliente().GetAsync("/js/spyswaui.js");
            Assert.Equal(HttpStatusCode.OK, v_respuesta.StatusCode);
            Assert.Equal("text/javascript", v_respuesta.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public async Task UnCuerpoDynamicSeLeeYSeEscribeConSusTipos()
        {
            using IHost v_host = Servidor.Arranca();
            string v_json = "{\"nombre\":\"Ana\",\"edad\":30,\"peso\":61.5,\"activa\":true,\"hijos\":[{\"nombre\":\"Luis\"}],\"nada\":null}";

            HttpResponseMessage v_respuesta = await v_host.Cliente().SendAsync(Eco(Servidor.TokenDeAcceso(), v_json));
            JsonNode v_cuerpo = JsonNode.Parse(await v_respuesta.Content.ReadAsStringAsync());
            Assert.Equal("Hola, Ana", (string)v_cuerpo["saludo"]);
            JsonNode v_tipos = JsonNode.Parse("{\"nombre\":\"String\",\"edad\":\"Int64\",\"peso\":\"Double\",\"activa\":\"Boolean\",\"hijos\":\"List`1\",\"nada\":null}");
            Assert.True(JsonNode.DeepEquals(v_tipos, v_cuerpo["tipos"]), v_cuerpo["tipos"].ToJsonString());
            Assert.True(JsonNode.DeepEquals(JsonNode.Parse(v_json), v_cuerpo["eco"]));
        }
    }
}
