using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;

namespace Dalrazo.ComunesApi.Servicios
{
    /// <summary>Parámetros de validación de los tokens de cambio de contraseña.</summary>
    public class ProveedorDeParametrosDeValidacionDelTokenDeCambioDePassword : ProveedorDeParametrosDeValidacionDelToken
    {
        public ProveedorDeParametrosDeValidacionDelTokenDeCambioDePassword(IOptions<OpcionesDeJwt> p_opciones)
            : base(p_opciones.Value, p_opciones.Value.ClaveDeCambioDePassword)
        {
        }
    }
}
