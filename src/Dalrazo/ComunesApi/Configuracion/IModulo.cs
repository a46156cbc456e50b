using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Configuracion
{
    /// <summary>
    /// Módulo de un servicio: el arranque lo encuentra entre los ensamblados cargados, sirve sus
    /// controladores y le deja registrar sus servicios. Necesita un constructor sin parámetros.
    /// </summary>
    public interface IModulo
    {
        /// <summary>Registra los servicios propios del módulo.</summary>
        void ConfiguraServicios(IServiceCollection p_servicios, IConfiguration p_configuracion);
    }
}
