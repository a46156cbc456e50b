/*
 * Starts a generic host with Arranque as its startup on an in-memory TestServer. Default
 * configuration is merged with the caller's overrides. The class also provides a test client and
 * signed JWT helpers. Tests call Arranca, then Cliente, and use TokenDeAcceso to build the
 * Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Dalrazo.Api.BaseAplicacion;

namespace Dalrazo.Api.BaseAplicacion.Tests
{
    /// <summary>Hosts Arranque the way a service's program does, on a test server.</summary>
    public static class Servidor
    {
        /// <summary>
        /// The same values go into Login:Jwt, so tokens signed here with them verify on the host.
        /// </summary>
        public const string ClaveDeAcceso = "clave-de-acceso-de-pruebas-de-32-bytes-o-mas";
        public const string ClaveDeRefresco = "clave-de-refresco-de-pruebas-de-32-bytes-o-mas";

        public static IHost Arranca(string p_entorno = "Development", Dictionary<string, string> p_configuracion = null)
        {
            Dictionary<string, string> v_configuracion = new Dictionary<string, string>
            {
                ["Documentacion:Habilitada"] = "true",
                ["Documentacion:Titulo"] = "Api de Pruebas",
                ["Documentacion:Descripcion"] = "Descripción de la configuración",
                ["Documentacion:Ruta"] = AppContext.BaseDirectory,
                ["Login:Jwt:Emisor"] = "emisor",
                ["Login:Jwt:Audiencia"] = "audiencia",
                ["Login:Jwt:ClaveDeAcceso"] = ClaveDeAcceso,
                ["Login:Jwt:ClaveDeRefresco"] = ClaveDeRefresco,
                ["Login:Jwt:ClaveDeCambioDePassword"] = "clave-de-cambio-de-password-de-pruebas-32-bytes"
            };
            // Overrides are applied after the defaults, so a repeated key replaces the default and
            // a new key is added; a null dictionary means no overrides.
            foreach (KeyValuePair<string, string> v_valor in p_configuracion ?? new Dictionary<string, string>())
                v_configuracion[v_valor.Key] = v_valor.Value;

            // The in-memory collection is added last, so its values take precedence over the
            // sources from CreateDefaultBuilder; Start returns once the host is running, and the
            // caller must dispose it.
            return Host.CreateDefaultBuilder()
                .ConfigureWebHostDefaults(p_web => p_web.UseStartup<Arranque>().UseTestServer().UseEnvironment(p_entorno)
                    .ConfigureAppConfiguration(p_config => p_config.AddInMemoryCollection(v_configuracion)))
                .Start();
        }

        /// <summary>
        /// GetTestClient works against the TestServer set up by UseTestServer in Arranca.
        /// </summary>
        public static HttpClient Cliente(this IHost p_host) => p_host.GetTestClient();

        /// <summary>
        /// Issuer and audience match the configured "emisor" and "audiencia"; the token is valid
        /// from two hours before p_expira until p_expira, so passing a past time yields an expired
        /// token.
        /// </summary>
        public static string Token(string p_clave, DateTime p_expira)
        {
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = "emisor",
                Audience = "audiencia",
                Subject = new ClaimsIdentity(new[] { new Claim("sub", "ana") }),
                IssuedAt = p_expira.AddHours(-2),
                NotBefore = p_expira.AddHours(-2),
                Expires = p_expira,
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(p_clave)), SecurityAlgorithms.HmacSha256)
            });
        }

        /// <summary>
        /// Expiring one hour from now makes the token valid from one hour ago until one hour ahead.
        /// </summary>
        public static string TokenDeAcceso() => Token(ClaveDeAcceso, DateTime.UtcNow.AddHours(1));
    }
}
