using System;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;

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
            // Only this library and the assemblies that reference it can implement the marker.
            Assembly v_libreria = typeof(IStaticFileLib).Assembly;
            Assembly[] v_ensamblados = AppDomain.CurrentDomain.GetAssemblies()
                .Where(p_ensamblado => !p_ensamblado.IsDynamic && (p_ensamblado == v_libreria ||
                    p_ensamblado.GetReferencedAssemblies().Any(p_nombre => p_nombre.Name == v_libreria.GetName().Name)))
                .Where(p_ensamblado => p_ensamblado.GetExportedTypes()
                    .Any(p_tipo => p_tipo != typeof(IStaticFileLib) && typeof(IStaticFileLib).IsAssignableFrom(p_tipo)))
                .ToArray();

            foreach (Assembly v_ensamblado in v_ensamblados)
                p_aplicacion.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new EmbeddedFileProvider(v_ensamblado, v_ensamblado.GetName().Name + ".wwwroot")
                });
        }
    }
}
