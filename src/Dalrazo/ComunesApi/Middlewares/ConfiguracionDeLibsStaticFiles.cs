using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;
using Dalrazo.Api.BaseAplicacion;

namespace Dalrazo.ComunesApi.Middlewares
{
    public static class ConfiguracionDeLibsStaticFiles
    {
        /// <summary>
        /// Sirve los ficheros incrustados bajo <c>wwwroot</c> de cada ensamblado cargado que tenga
        /// un tipo que implemente <see cref="IStaticFileLib"/>.
        /// </summary>
        public static void UseLibsStaticFiles(this IApplicationBuilder p_aplicacion)
        {
            foreach (Assembly v_ensamblado in Arranque.BuscaEnsambladosConAlgun<IStaticFileLib>())
                p_aplicacion.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new EmbeddedFileProvider(v_ensamblado, v_ensamblado.GetName().Name + ".wwwroot")
                });
        }
    }
}
