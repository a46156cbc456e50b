using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Dalrazo.Api.Ejemplo
{
    /// <summary>Saludos.</summary>
    [ApiController]
    [Route("saludos")]
    public class SaludosController : ControllerBase
    {
        private readonly IServicioDeSaludo servicioDeSaludo;

        public SaludosController(IServicioDeSaludo p_servicioDeSaludo)
        {
            servicioDeSaludo = p_servicioDeSaludo;
        }

        /// <summary>Saludo a todo el mundo, con el idioma de la petición.</summary>
        [HttpGet]
        public IActionResult Saluda()
        {
            return Ok(new { saludo = servicioDeSaludo.Saluda("mundo"), idioma = CultureInfo.CurrentCulture.Name });
        }

        /// <summary>Saludo a quien dice el campo <c>nombre</c> del cuerpo.</summary>
        [Authorize]
        [HttpPost]
        public IActionResult SaludaA([FromBody] dynamic p)
        {
            string v_nombre = p.nombre;
            if (string.IsNullOrWhiteSpace(v_nombre))
                return BadRequest(new { error = "El nombre está vacío." });
            return Ok(new { saludo = servicioDeSaludo.Saluda(v_nombre) });
        }
    }
}
