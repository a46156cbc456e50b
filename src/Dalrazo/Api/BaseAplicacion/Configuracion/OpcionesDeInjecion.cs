using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Servicios;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Dalrazo.Api.BaseAplicacion.Configuracion
{
    /// <summary>
    /// Se usa para configurar la inyección del contexto de EF
    /// </summary>
    [Obsolete("Usar OpcionesDeInyeccionDeContexto de la libreria Dalrazo.EF")]
    public class OpcionesDeInyeccionDeContexto : IOpcionesDeInyeccionDeContexto
    {
        /// <summary>
        /// IConfiguracion concreta elegida, a null por defecto.
        /// </summary>
        IConfiguracion? configuracion = null;

        /// <summary>
        /// Registers no context until UsaOracle is called, or after Quita.
        /// </summary>
        internal void Configura(IServiceCollection p_servicios)
        {
            configuracion?.Configura(p_servicios);
        }

        public void Quita()
        {
            configuracion = null;
        }
        public void UsaOracle<T>() where T : DbContext
        {
            // Replaces any earlier choice, so only the last context type given is registered.
            configuracion = new ConfiguracionOracle<T>();
        }

        /// <summary>
        /// Interfaz que representa la configuración de inyección concreta
        /// </summary>
        private interface IConfiguracion
        {
            void Configura(IServiceCollection p_servicios);
        }

        /// <summary>
        /// Clase que realiza la configuración de inyección concreta
        /// </summary>
        private class ConfiguracionOracle<T> : IConfiguracion where T : DbContext
        {
            public void Configura(IServiceCollection p_servicios)
            {
                ConfiguracionDeContexto.IncluyeContextoOracle<T>(p_servicios);
            }
        }
    }

    /// <summary>
    /// Se usa para configurar la inyección del los objetos de conversión Json de los resultados de los endpoints
    /// </summary>
    [Obsolete("Usar OpcionesDeInyeccionDeConversoresJson de la libreria Dalrazo.Jsons")]
    public class OpcionesDeInyeccionDeConversoresJson : IOpcionesDeInyeccionDeConversoresJson
    {
        /// <summary>
        /// Almacena la lista de objetos de configuración
        /// </summary>
        private IList<IConfiguracion> configuraciones = new List<IConfiguracion>();

        /// <summary>
        /// Removes every entry registered with exactly T. Entries registered under base or derived
        /// converter types stay. The ToList copy lets the list be changed while the matches are
        /// iterated.
        /// </summary>
        public void Quita<T>() where T : JsonConverter
        {
            var configs = configuraciones.Where(c => c is Configuracion<T>).ToList();
            foreach (var c in configs)
            {
                configuraciones.Remove(c);
            }
        }

        /// <summary>
        /// Añade el objeto de Conversion Json para devolver resultados de endpoints : controladores o vistas
        /// </summary>
        /// <param name="p_conversor">El objeto de conversión</param>
        public void Usa<T>(T p_conversor) where T : JsonConverter
        {
            // T is taken from the argument's static type. A converter held in a JsonConverter
            // variable is stored as Configuracion<JsonConverter>, and Quita for its concrete type
            // will not remove it. Calling this twice with the same type adds it twice.
            configuraciones.Add(new Configuracion<T>(p_conversor));
        }

        /// <summary>
        /// Configura los objetos de conversión Json de los resultados de los endpoints a partir de los añadidos
        /// </summary>
        internal void Configura(JsonOptions p_opciones)
        {
            var opcionesJson = p_opciones.JsonSerializerOptions;
            foreach (var c in configuraciones)
            {
                // Converters are appended after any already present, in the order Usa was called.
                // System.Text.Json uses the first converter in the list that can handle a type, so
                // earlier entries take precedence.
                opcionesJson.Converters.Add(c.DameConversor());
            }
        }

        /// <summary>
        /// Interfaz de objetos de configuración de instancias concretas
        /// </summary>
        private interface IConfiguracion
        {
            JsonConverter DameConversor();
        }

        /// <summary>
        /// Almacena datos de configuración de instancias concretas
        /// </summary>
        private class Configuracion<T> : IConfiguracion where T : JsonConverter
        {
            public T Instancia { get; init; }

            public Configuracion(T p_instancia)
            {
                Instancia = p_instancia;
            }

            public JsonConverter DameConversor()
            {
                return Instancia;
            }
        }
    }

    /// <summary>
    /// Se usa para configurar las opciones de inyección de Cors
    /// </summary>
    [Obsolete("Usa OpcionesDeInyeccionDeCors de la libreria Dalrazo.Api")]
    public class OpcionesDeInyeccionDeCors : IOpcionesDeInyeccionDeCors
    {
        /// <summary>
        /// IConfiguracion concreta elegida, a null por defecto.
        /// </summary>
        IConfiguracion? configuracion = null;

        public void Quita()
        {
            configuracion = null;
        }

        public void UsaEstandar()
        {
            configuracion = new ConfiguracionEstandar();
        }
        /// <summary>
        /// Replaces any earlier choice, including UsaEstandar. Only the last call takes effect.
        /// </summary>
        public void Usa(Action<CorsPolicyBuilder> p_opciones)
        {
            configuracion = new Configuracion(p_opciones);
        }

        /// <summary>
        /// With no choice made, or after Quita, AddCors is not called here.
        /// </summary>
        internal void Configura(IServiceCollection p_servicios)
        {
            configuracion?.Configura(p_servicios);
        }

        /// <summary>
        /// Interfaz que representa la configuración de inyección concreta
        /// </summary>
        private interface IConfiguracion
        {
            void Configura(IServiceCollection p_servicios);
        }

        /// <summary>
        /// Clase que realiza la configuración de inyección concreta
        /// </summary>
        private class ConfiguracionEstandar : IConfiguracion
        {
            public void Configura(IServiceCollection p_servicios)
            {
                p_servicios.AddCors(options =>
                {
                    options.AddDefaultPolicy(builder =>
                    {
                        // Any origin, method and header is accepted by this default policy.
                        // ASP.NET Core rejects AllowAnyOrigin combined with AllowCredentials, so
                        // credentials cannot be added to it.
                        builder.AllowAnyOrigin()
                        .AllowAnyMethod()
                        .AllowAnyHeader();
                    });
                });
            }
        }

        /// <summary>
        /// Clase que realiza la configuración de inyección concreta
        /// </summary>
        private class Configuracion : IConfiguracion
        {
            private readonly Action<CorsPolicyBuilder> opciones;

            public Configuracion(Action<CorsPolicyBuilder> p_opciones)
            {
                opciones = p_opciones;
            }

            public void Configura(IServiceCollection p_servicios)
            {
                p_servicios.AddCors(options =>
                {
                    // The caller's action runs when the default policy is built, not at this
                    // point.
                    options.AddDefaultPolicy(opciones);
                });
            }
        }
    }

    /// <summary>
    /// Se usa para configurar la inyección de documentación (Swagger)
    /// </summary>
    [Obsolete("Usar OpcionesDeInyeccionDeDocumentacion de la libreria Dalrazo.Api")]
    public class OpcionesDeInyeccionDeDocumentacion : IOpcionesDeInyeccionDeDocumentacion
    {
        /// <summary>
        /// IConfiguracion concreta elegida, a null por defecto.
        /// </summary>
        IConfiguracion? configuracion = null;

        /// <summary>
        /// Null until Usa is called, and again after Quita.
        /// </summary>
        public IOpcionesDeInyeccionDeDocumentacion.IConfiguracion? Configuracion => configuracion;

        public void Quita()
        {
            configuracion = null;
        }

        public IOpcionesDeInyeccionDeDocumentacion.IConfiguracion Usa(ref OpcionesDeDocumentacion p_opciones)
        {
            configuracion = new ConfiguracionSwagger(ref p_opciones);
            // Returned so filters can be chained. They belong to this configuration, so a later
            // Usa or Quita discards them.
            return configuracion;
        }
        internal void Configura(IServiceCollection p_servicios)
        {
            configuracion?.Configura(p_servicios);
        }

        /// <summary>
        /// Interfaz que representa la configuración de inyección concreta
        /// </summary>
        private interface IConfiguracion : IOpcionesDeInyeccionDeDocumentacion.IConfiguracion
        {
            void Configura(IServiceCollection p_servicios);
        }

        /// <summary>
        /// Clase que realiza la configuración de inyección concreta
        /// </summary>
        private class ConfiguracionSwagger : IConfiguracion
        {
            private readonly OpcionesDeDocumentacion opciones;

            private readonly List<IFiltro> filtros = new List<IFiltro>();

            public ConfiguracionSwagger(ref OpcionesDeDocumentacion p_opciones)
            {
                opciones = p_opciones;
            }

            public void Configura(IServiceCollection p_servicios)
            {
                // Descriptors are built only now, so filters added or removed after Usa and before
                // Configura still count.
                ConfiguracionDeDocumentacion.InicializaDocumentacion(p_servicios, opciones, filtros.Select(f => f.DameDescriptor()).ToArray());
            }

            public IOpcionesDeInyeccionDeDocumentacion.IConfiguracion UsaFiltro<T>(params object[] p_argumentos) where T : IDocumentFilter
            {
                filtros.Add(new Filtro<T>(p_argumentos));
                return this;
            }

            public IOpcionesDeInyeccionDeDocumentacion.IConfiguracion QuitaFiltro<T>() where T : IDocumentFilter
            {
                // Removes every filter registered as exactly T, whatever its arguments.
                var configs = filtros.Where(c => c is Filtro<T>).ToList();
                foreach (var c in configs)
                {
                    filtros.Remove(c);
                }
                return this;
            }

            /// <summary>
            /// Interfaz de objetos de configuración de filtros
            /// </summary>
            private interface IFiltro
            {
                Swashbuckle.AspNetCore.SwaggerGen.FilterDescriptor DameDescriptor();
            }

            /// <summary>
            /// Almacena datos de configuración de instancias concretas
            /// </summary>
            private class Filtro<T> : IFiltro where T : IDocumentFilter
            {
                public object[] Argumentos { get; }

                public Filtro(object[] p_argumentos)
                {
                    Argumentos = p_argumentos;
                }

                public Swashbuckle.AspNetCore.SwaggerGen.FilterDescriptor DameDescriptor()
                {
                    var d = new Swashbuckle.AspNetCore.SwaggerGen.FilterDescriptor();
                    d.Type = typeof(T);
                    // Swashbuckle passes Arguments to the filter's constructor when it creates the
                    // filter, so they must match one of its constructors.
                    d.Arguments = Argumentos;
                    return d;
                }
            }
        }
    }

    /// <summary>
    /// Se usa para configurar la inyección de los filtros de endpoints
    /// </summary>
    [Obsolete("Usa OpcionesDeInyeccionDeFiltros de la libreria Dalrazo.Api")]
    public class OpcionesDeInyeccionDeFiltros : IOpcionesDeInyeccionDeFiltros
    {
        /// <summary>
        /// Lista de configuraciones de filtros
        /// </summary>
        private IList<IConfiguracion> configuraciones = new List<IConfiguracion>();

        public void Quita<T>() where T : IFilterMetadata
        {
            var configs = configuraciones.Where(c => c is Configuracion<T>).ToList();
            foreach (var c in configs)
            {
                configuraciones.Remove(c);
            }
        }

        /// <summary>
        /// Añade un filtro al proceso de injección
        /// </summary>
        public void Usa<T>() where T : IFilterMetadata
        {
            // There is no duplicate check: using the same T twice adds the filter twice, and
            // Quita<T> removes both.
            configuraciones.Add(new Configuracion<T>());
        }

        /// <summary>
        /// Genera la lista de Filtros de la propiedad MvcOptions.Filters
        /// </summary>
        internal void Configura(MvcOptions p_opciones)
        {
            foreach (var c in configuraciones)
            {
                // AddService makes MVC resolve T from the container on each request, so T must
                // also be registered as a service or the request fails when the filter is created.
                // Filters run in the order Usa was called.
                p_opciones.Filters.AddService(c.DameFiltro());
            }
        }

        /// <summary>
        /// Interfaz para el registro seguro de los filtros
        /// </summary>
        private interface IConfiguracion
        {
            Type DameFiltro();
        }

        /// <summary>
        /// Clase de tipo seguro para el registro de los filtros
        /// </summary>
        private class Configuracion<T> : IConfiguracion where T : IFilterMetadata
        {
            public Type DameFiltro()
            {
                return typeof(T);
            }
        }
    }

    /// <summary>
    /// Se usa para configurar la inyección de la gestión de idiomas 
    /// </summary>
    [Obsolete("Usa OpcionesDeInyeccionDeIdiomas de la libreria Dalrazo.Api")]
    public class OpcionesDeInyeccionDeIdiomas : IOpcionesDeInyeccionDeIdiomas
    {
        /// <summary>
        /// IConfiguracion concreta elegida, a null por defecto.
        /// </summary>
        IConfiguracion? configuracion = null;
        public void Quita()
        {
            configuracion = null;
        }

        public void Usa()
        {
            configuracion = new Configuracion();
        }

        /// <summary>
        /// Language services are registered only after Usa. Quita undoes that choice if called
        /// before this runs.
        /// </summary>
        internal void Configura(IServiceCollection p_servicios)
        {
            configuracion?.Configura(p_servicios);
        }

        /// <summary>
        /// Interfaz que representa la configuración de idiomas de inyección concreta
        /// </summary>
        private interface IConfiguracion
        {
            void Configura(IServiceCollection p_servicios);
        }

        /// <summary>
        /// Clase que realiza la configuración de idiomas de inyección concreta
        /// </summary>
        private class Configuracion : IConfiguracion
        {
            public void Configura(IServiceCollection p_servicios)
            {
                ConfiguracionDeIdiomas.ConfiguraIdioma(p_servicios);
                ConfiguracionIdiomaDePeticion.IncluyeIdiomaDePeticion(p_servicios);
            }
        }
    }

    /// <summary>
    /// Se usa para configurar la inyección de opciones
    /// </summary>
    [Obsolete("Usa OpcionesDeInyeccionDeOpciones de la libreria Dalrazo.Inyecciones")]
    public partial class OpcionesDeInyeccionDeOpciones : IOpcionesDeInyeccionDeOpciones
    {
        /// <summary>
        /// Lista de configuraciones de inyección de opciones
        /// </summary>
        private IList<IConfiguracion> configuraciones = new List<IConfiguracion>();

        public void Quita<T>() where T : class
        {
            var configs = configuraciones.Where(c => c is IConfiguracion<T>).ToList();
            foreach (var c in configs)
            {
                configuraciones.Remove(c);
            }
        }

        /// <summary>
        /// Añade la configuración de opciones de una sección de configuración
        /// </summary>
        public void Usa<T>(Func<IConfiguration, IConfiguration> p_configuracion) where T : class
        {
            // Dropping any earlier entry for T keeps at most one configuration per options type,
            // which CargaOpciones relies on when it takes the first match.
            Quita<T>();
            configuraciones.Add(new ConfiguracionEstandar<T>(p_configuracion));
        }

        /// <summary>
        /// Añade la cionfiguración de opciones a medida que se reciben como argumento del método
        /// </summary>
        public void Usa<T>(Action<T> p_configuracion) where T : class
        {
            Quita<T>();
            configuraciones.Add(new ConfiguracionAMedida<T>(p_configuracion));
        }

        internal void Configura(IServiceCollection p_servicios, IConfiguration p_configuracion)
        {
            foreach (var c in configuraciones)
            {
                c.Configura(p_servicios, p_configuracion);
            }
        }

        /// <summary>
        /// Fills an existing instance the same way the registered configuration would, for use
        /// outside the options system. If T has no configuration, p_opciones is left untouched.
        /// </summary>
        internal void CargaOpciones<T>(T p_opciones, IConfiguration p_configuracion) where T : class
        {
            var configuracion = configuraciones.FirstOrDefault(c => c is IConfiguracion<T>);
            if (configuracion != null)
            {
                if (configuracion is ConfiguracionEstandar<T>)
                {
                    (configuracion as ConfiguracionEstandar<T>)!.configuracion(p_configuracion).Bind(p_opciones);
                }
                else if (configuracion is ConfiguracionAMedida<T>)
                {
                    (configuracion as ConfiguracionAMedida<T>)!.configuracion(p_opciones);
                }
            }
        }

        /// <summary>
        /// Interfaz de configuración de opciones
        /// </summary>
        private interface IConfiguracion
        {
            void Configura(IServiceCollection p_servicios, IConfiguration p_configuracion);
        }

        /// <summary>
        /// Clase de configuración de opciones genérica
        /// </summary>
        private class ConfiguracionEstandar<T> : IConfiguracion<T> where T : class
        {
            internal readonly Func<IConfiguration, IConfiguration> configuracion;

            public ConfiguracionEstandar(Func<IConfiguration, IConfiguration> p_configuracion)
            {
                configuracion = p_configuracion;
            }

            public void Configura(IServiceCollection p_servicios, IConfiguration p_configuracion)
            {
                // The selector runs once, here, against the configuration given to Configura. The
                // section it returns is then bound onto T each time the options are built. For
                // example, a selector returning c.GetSection of some name binds the keys under
                // that section onto T's properties.
                p_servicios.Configure<T>(configuracion(p_configuracion));
            }
        }

        /// <summary>
        /// Clase de configuración de opciones a medida
        /// </summary>
        private class ConfiguracionAMedida<T> : IConfiguracion<T> where T : class
        {
            internal readonly Action<T> configuracion;

            public ConfiguracionAMedida(Action<T> p_configuracion)
            {
                configuracion = p_configuracion;
            }

            public void Configura(IServiceCollection p_servicios, IConfiguration p_configuracion)
            {
                // The action runs on every T instance the options system creates, not once at
                // startup.
                p_servicios.Configure(configuracion);
            }
        }
    }

    /// <summary>
    /// Se usa para configurar la inyección de servicio de tareas
    /// </summary>
    [Obsolete("Usar OpcionesDeInyeccionDeServicioDeTareas de la libreria Dalrazo.Tareas")]
    public class OpcionesDeInyeccionDeServicioDeTareas : IOpcionesDeInyeccionDeServicioDeTareas
    {
        /// <summary>
        /// IConfiguracion concreta elegida, a null por defecto.
        /// </summary>
        IConfiguracion? configuracion = null;

        /// <summary>
        /// Nothing is registered, hosted service included, until one of the Usa overloads is
        /// called.
        /// </summary>
        internal void Configura(IServiceCollection p_servicios)
        {
            configuracion?.Configura(p_servicios);
        }

        public void Quita()
        {
            configuracion = null;
        }

        public void Usa<T, E>() where T : class, IServicioDeTareas where E : class, IServicioDeEstadoDeTareas
        {
            // The null! arguments are read by Configura as "no factory, construct by type".
            configuracion = new Configuracion<T, E>(null!, null!);
        }

        public void Usa<T, E>(Func<IServiceProvider, T> p_servicioDeTareas) where T : class, IServicioDeTareas where E : class, IServicioDeEstadoDeTareas
        {
            configuracion = new Configuracion<T, E>(p_servicioDeTareas, null!);
        }

        /// <summary>
        /// Only the status factory is given here. E cannot be inferred from a single factory, so
        /// callers name both type arguments explicitly.
        /// </summary>
        public void Usa<T, E>(Func<IServiceProvider, E> p_servicioDeEstadoDeTareas) where T : class, IServicioDeTareas where E : class, IServicioDeEstadoDeTareas
        {
            configuracion = new Configuracion<T, E>(null!, p_servicioDeEstadoDeTareas);
        }

        public void Usa<T, E>(Func<IServiceProvider, T> p_servicioDeTareas, Func<IServiceProvider, E> p_servicioDeEstadoDeTareas) where T : class, IServicioDeTareas where E : class, IServicioDeEstadoDeTareas
        {
            configuracion = new Configuracion<T, E>(p_servicioDeTareas, p_servicioDeEstadoDeTareas);
        }

        /// <summary>
        /// Interfaz que representa la configuración de inyección de servicio de tarea concreto
        /// </summary>
        private interface IConfiguracion
        {
            void Configura(IServiceCollection p_servicios);
        }

        /// <summary>
        /// Clase que realiza la configuración de inyección de servicio de tarea concreto
        /// </summary>
        private class Configuracion<T, E> : IConfiguracion where T : class, IServicioDeTareas where E : class, IServicioDeEstadoDeTareas
        {
            private readonly Func<IServiceProvider, T>? servicioDeTareas = null;
            private readonly Func<IServiceProvider, E>? servicioDeEstadoDeTareas = null;

            public Configuracion(Func<IServiceProvider, T>? p_servicioDeTareas, Func<IServiceProvider, E>? p_servicioDeEstadoDeTareas)
            {
                servicioDeTareas = p_servicioDeTareas;
                servicioDeEstadoDeTareas = p_servicioDeEstadoDeTareas;
            }

            public void Configura(IServiceCollection p_servicios)
            {
                // A null factory, as passed by the Usa overloads that omit it, means the container
                // builds T or E from its constructor.
                if (servicioDeTareas == null)
                {
                    p_servicios.AddSingleton<IServicioDeTareas, T>();
                }
                else
                {
                    p_servicios.AddSingleton<IServicioDeTareas, T>(servicioDeTareas);
                }
                if (servicioDeEstadoDeTareas == null)
                {
                    // The status service is scoped, so each request or scope gets its own
                    // instance, unlike the singleton task service.
                    p_servicios.AddScoped<IServicioDeEstadoDeTareas, E>();
                }
                else
                {
                    p_servicios.AddScoped<IServicioDeEstadoDeTareas, E>(servicioDeEstadoDeTareas);
                }
                // The hosted service is resolved as IServicioDeTareas, so the host runs the same
                // singleton registered above and does not build a second instance. This only
                // compiles because IServicioDeTareas is an IHostedService.
                p_servicios.AddHostedService(p => p.GetRequiredService<IServicioDeTareas>());
            }
        }
    }
}
