/*
 * Supplies the pieces that the test host loads. An IModulo registers services from configuration,
 * and marker interfaces get classes tagged with Servicio for each lifetime, one of them internal.
 * A model has its schema renamed, and a controller's actions cover success, an authorized echo,
 * exceptions before and after the response starts, and a custom error body. The other test files
 * call these routes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.Api.BaseAplicacion;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;

namespace Dalrazo.Api.BaseAplicacion.Tests
{
    /// <summary>The test service's module, found by Arranque among the loaded assemblies.</summary>
    public class ModuloDePrueba : IModulo
    {
        /// <summary>
        /// The MarcaDelModulo registered here is what PruebasController receives, so GET /pruebas
        /// shows this method ran; InformacionDelApi is registered only when Prueba:Descripcion is
        /// present, which decides the document description.
        /// </summary>
        public void ConfiguraServicios(IServiceCollection p_servicios, IConfiguration p_configuracion)
        {
            p_servicios.AddSingleton(new MarcaDelModulo { Texto = "registrada por el módulo" });
            if (p_configuracion["Prueba:Descripcion"] != null)
                p_servicios.AddSingleton(new InformacionDelApi { Descripcion = p_configuracion["Prueba:Descripcion"] });
        }
    }

    public class MarcaDelModulo
    {
        public string Texto { get; set; }
    }

    /// <summary>
    /// These empty interfaces only serve as the registration keys named by the Servicio attributes.
    /// </summary>
    public interface IServicioTransitorio { }
    public interface IServicioDeAmbito { }
    public interface IServicioUnico { }
    public interface IServicioInterno { }

    [Servicio(Para = typeof(IServicioTransitorio), Ambito = ServiceLifetime.Transient)]
    public class ServicioTransitorio : IServicioTransitorio { }

    [Servicio(Para = typeof(IServicioDeAmbito), Ambito = ServiceLifetime.Scoped)]
    public class ServicioDeAmbito : IServicioDeAmbito { }

    [Servicio(Para = typeof(IServicioUnico), Ambito = ServiceLifetime.Singleton)]
    public class ServicioUnico : IServicioUnico { }

    /// <summary>
    /// Differs from the other three only in being internal.
    /// </summary>
    [Servicio(Para = typeof(IServicioInterno), Ambito = ServiceLifetime.Singleton)]
    internal class ServicioInterno : IServicioInterno { }

    /// <summary>
    /// The Esquema name is the schema key that DocumentacionTests expects in the document.
    /// </summary>
    [Esquema(Nombre = "PersonaDePrueba")]
    public class Persona
    {
        public string Nombre { get; set; }
    }

    /// <summary>Pruebas del arranque.</summary>
    [ApiController]
    [Route("pruebas")]
    public class PruebasController : ControllerBase
    {
        private readonly MarcaDelModulo marca;

        public PruebasController(MarcaDelModulo p_marca)
        {
            marca = p_marca;
        }

        /// <summary>Devuelve la marca que registró el módulo.</summary>
        [HttpGet]
        public IActionResult Marca() => Ok(new { marca = marca.Texto, idioma = CultureInfo.CurrentCulture.Name });

        /// <summary>Devuelve el cuerpo recibido y el tipo con el que se leyó cada campo.</summary>
        [Authorize]
        [HttpPost("eco")]
        public IActionResult Eco([FromBody] dynamic p)
        {
            // Converting a dynamic value to the interface is checked at run time and succeeds only
            // if the bound object implements IDictionary<string, object>.
            IDictionary<string, object> v_campos = p;
            // For {"nombre":"Luis"}, saludo is "Hola, Luis"; tipos maps each field to the runtime
            // type name of its value, and null values stay null through ?.
            return Ok(new { saludo = "Hola, " + p.nombre, tipos = v_campos.ToDictionary(c => c.Key, c => c.Value?.GetType().Name), eco = p });
        }

        [HttpGet("persona")]
        public Persona DamePersona() => new Persona { Nombre = "Ana" };

        /// <summary>
        /// Throws before anything is written, so the status can still become 500 with a problem
        /// body.
        /// </summary>
        [HttpGet("fallo")]
        public IActionResult Falla() => throw new InvalidOperationException("Fallo de prueba");

        [HttpGet("fallo-tras-empezar")]
        public async Task FallaTrasEmpezar()
        {
            // Flushing sends the status and headers before the throw, so the response has already
            // started when the exception occurs.
            await Response.WriteAsync("parcial");
            await Response.Body.FlushAsync();
            throw new InvalidOperationException("Fallo tras empezar");
        }

        /// <summary>
        /// Returns 409 with its own body, which the error tests expect to arrive unchanged.
        /// </summary>
        [HttpGet("a-medida")]
        public IActionResult AMedida() => Conflict(new { motivo = "a medida" });
    }
}
