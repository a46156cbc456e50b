/*
 * Records dependency-injection registrations as objects and applies them to an IServiceCollection
 * later. The public Usa* methods pick a lifetime and wrap either a service/implementation type
 * pair, a factory delegate or a ready instance in one of three private record classes, which are
 * appended to a shared list. Quita<T> removes records for a service type before they are applied.
 * The internal Configura then walks the list in insertion order, and each record calls the
 * matching Add* extension, so nothing reaches the container until Configura runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

using IOpcionesDeInyeccionDeServiciosLib = Dalrazo.ComunesApi.Configuracion.IOpcionesDeInyeccionDeServicios;

namespace Dalrazo.Api.BaseAplicacion.Configuracion
{
    [Obsolete("Usa " + nameof(OpcionesDeInyeccionDeServicios) + " de la libreria " + nameof(Dalrazo) + "." + "Inyecciones")]
    public partial class OpcionesDeInyeccionDeServicios : IOpcionesDeInyeccionDeServiciosLib
    {
        /// <summary>
        /// Records stay in the order they were added, and Configura replays them in that order. If
        /// the same service type is recorded twice, the container's usual rule applies: the last
        /// registration wins when a single instance is resolved.
        /// </summary>
        private IList<IConfiguracion> configuraciones = new List<IConfiguracion>();

        public void Quita<T>() where T : class
        {
            // Matching is by service type only, so a record added with UsaScoped<IFoo, Foo> is
            // removed by Quita<IFoo>. The matches are copied with ToList first, because removing
            // from the list while the Where query is still enumerating it would throw.
            var a_quitar = configuraciones.Where(c => c is IConfiguracion<T>).ToList();
            foreach (var c in a_quitar)
            {
                configuraciones.Remove(c);
            }
        }

        public void UsaTransient<T>() where T : class
        {
            Usa<T>(ServiceLifetime.Transient);
        }

        public void UsaScoped<T>() where T : class
        {
            Usa<T>(ServiceLifetime.Scoped);
        }

        public void UsaSingleton<T>() where T : class
        {
            Usa<T>(ServiceLifetime.Singleton);
        }

        /// <summary>
        /// T is registered as its own implementation, so the container constructs T directly.
        /// </summary>
        private void Usa<T>(ServiceLifetime p_ambito) where T : class
        {
            configuraciones.Add(new ConfiguracionEstandar<T, T>(p_ambito));
        }

        public void UsaTransient<T, I>() where T : class where I : class, T
        {
            Usa<T, I>(ServiceLifetime.Transient);
        }

        public void UsaScoped<T, I>() where T : class where I : class, T
        {
            Usa<T, I>(ServiceLifetime.Scoped);
        }

        public void UsaSingleton<T, I>() where T : class where I : class, T
        {
            Usa<T, I>(ServiceLifetime.Singleton);
        }

        private void Usa<T, I>(ServiceLifetime p_ambito) where T : class where I : class, T
        {
            configuraciones.Add(new ConfiguracionEstandar<T, I>(p_ambito));
        }

        public void UsaTransient<T>(Func<IServiceProvider, T> p_configuracion) where T : class
        {
            Usa<T>(ServiceLifetime.Transient, p_configuracion);
        }

        public void UsaScoped<T>(Func<IServiceProvider, T> p_configuracion) where T : class
        {
            Usa<T>(ServiceLifetime.Scoped, p_configuracion);
        }

        public void UsaSingleton<T>(Func<IServiceProvider, T> p_configuracion) where T : class
        {
            Usa<T>(ServiceLifetime.Singleton, p_configuracion);
        }

        private void Usa<T>(ServiceLifetime p_ambito, Func<IServiceProvider, T> p_configuracion) where T : class
        {
            configuraciones.Add(new ConfiguracionAMedida<T>(p_ambito, p_configuracion));
        }

        /// <summary>
        /// The given object is handed to the container as it is, and the container returns that
        /// same object for every resolve of T.
        /// </summary>
        public void UsaSingleton<T>(T p_instancia) where T : class
        {
            configuraciones.Add(new ConfiguracionSingleton<T>(p_instancia));
        }

        /// <summary>
        /// Each call adds every recorded entry to the collection again, so calling it twice on the
        /// same collection duplicates the registrations.
        /// </summary>
        internal void Configura(IServiceCollection p_servicios)
        {
            foreach (var config in configuraciones)
            {
                config.Configura(p_servicios);
            }
        }

        private interface IConfiguracion
        {
            void Configura(IServiceCollection p_servicios);
        }

        private class ConfiguracionEstandar<T, I> : IConfiguracion<T>, IConfiguracion where T : class where I : class, T
        {
            internal readonly ServiceLifetime ambito;

            public ConfiguracionEstandar(ServiceLifetime p_ambito)
            {
                this.ambito = p_ambito;
            }

            public void Configura(IServiceCollection servicios)
            {
                switch (ambito)
                {
                    case ServiceLifetime.Transient:
                        servicios.AddTransient<T, I>();
                        break;
                    case ServiceLifetime.Scoped:
                        servicios.AddScoped<T, I>();
                        break;
                    case ServiceLifetime.Singleton:
                        servicios.AddSingleton<T, I>();
                        break;
                    default:
                        // This is reached only when a value outside the three defined lifetimes
                        // has been cast to ServiceLifetime.
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Holds a factory delegate that the container calls with its service provider whenever it
        /// needs a new T under the chosen lifetime.
        /// </summary>
        private class ConfiguracionAMedida<T> : IConfiguracion<T>, IConfiguracion where T : class
        {
            internal readonly ServiceLifetime ambito;
            internal readonly Func<IServiceProvider, T> configuracion;

            public ConfiguracionAMedida(ServiceLifetime p_ambito, Func<IServiceProvider, T> p_configuracion)
            {
                this.ambito = p_ambito;
                this.configuracion = p_configuracion;
            }

            public void Configura(IServiceCollection servicios)
            {
                switch (ambito)
                {
                    case ServiceLifetime.Transient:
                        servicios.AddTransient<T>(configuracion);
                        break;
                    case ServiceLifetime.Scoped:
                        servicios.AddScoped<T>(configuracion);
                        break;
                    case ServiceLifetime.Singleton:
                        servicios.AddSingleton<T>(configuracion);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        private class ConfiguracionSingleton<T> : IConfiguracion<T>, IConfiguracion where T : class
        {
            internal readonly T instancia;

            public ConfiguracionSingleton(T p_instancia)
            {
                this.instancia = p_instancia;
            }

            public void Configura(IServiceCollection servicios)
            {
                servicios.AddSingleton(instancia);
            }
        }
    }
}
