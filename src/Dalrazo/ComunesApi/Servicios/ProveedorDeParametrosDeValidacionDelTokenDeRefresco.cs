using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Configuracion;

namespace Dalrazo.ComunesApi.Servicios
{
    /// <summary>Parámetros de validación de los tokens de refresco.</summary>
    public class ProveedorDeParametrosDeValidacionDelTokenDeRefresco : ProveedorDeParametrosDeValidacionDelToken
    {
        public ProveedorDeParametrosDeValidacionDelTokenDeRefresco(IOptions<OpcionesDeJwt> p_opciones)
            : base(p_opciones.Value, p_opciones.Value.ClaveDeRefresco)
        {
        }
    }
}
