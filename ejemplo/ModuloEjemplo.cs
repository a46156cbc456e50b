using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.Api.BaseAplicacion;
using Dalrazo.ComunesApi.Configuracion;

namespace Dalrazo.Api.Ejemplo
{
    /// <summary>Módulo del servicio de ejemplo.</summary>
    public class ModuloEjemplo : IModulo
    {
        public void ConfiguraServicios(IServiceCollection p_servicios, IConfiguration p_configuracion)
        {
            p_servicios.AddSingleton(new InformacionDelApi { Descripcion = "Saludos de ejemplo." });
        }
    }
}
