using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;

namespace Dalrazo.ComunesApi.Servicios
{
    /// <summary>Parámetros de validación de los tokens de acceso.</summary>
    public class ProveedorDeParametrosDeValidacionDelTokenDeAcceso : ProveedorDeParametrosDeValidacionDelToken
    {
        public ProveedorDeParametrosDeValidacionDelTokenDeAcceso(IOptions<OpcionesDeJwt> p_opciones)
            : base(p_opciones.Value, p_opciones.Value.ClaveDeAcceso)
        {
        }
    }
}
