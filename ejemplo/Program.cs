using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Dalrazo.Api.BaseAplicacion;

namespace Dalrazo.Api.Ejemplo
{
    /// <summary>Servicio de ejemplo: aloja el arranque común.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(p_web => p_web.UseStartup<Arranque>())
                .Build()
                .Run();
        }
    }
}
