/*
 * Configures the web host, registering services first and then the request pipeline. Classes
 * implementing IModulo are found once through MEF composition over the assemblies already loaded,
 * and each module adds its assembly as an MVC application part and registers its own services.
 * Classes marked with ServicioAttribute are registered with the lifetime and service type the
 * attribute names. JWT bearer validation parameters are built from "Login:Jwt" before the
 * container exists. The documentation options bound in ConfigureServices are reused by Configure,
 * so ConfigureServices must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Composition.Convention;
using System.Composition.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Conversores;
using Dalrazo.ComunesApi.Middlewares;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Servicios;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;

namespace Dalrazo.Api.BaseAplicacion
{
    public class Arranque : IStaticFileLib
    {
        private readonly IConfiguration configuracion;
        private readonly IWebHostEnvironment entorno;
        /// <summary>
        /// Bound in ConfigureServices and read again in Configure, so both phases see the same
        /// documentation settings without resolving options from the container.
        /// </summary>
        private readonly OpcionesDeDocumentacion opcionesDocumentacion = new OpcionesDeDocumentacion();

        /// <summary>
        /// Filled from "Login:Jwt" so token validation parameters can be built while services are
        /// still being registered.
        /// </summary>
        private readonly OpcionesDeJwt opcionesDeJwt = new OpcionesDeJwt();
        private readonly Lazy<IModulo[]> modulos;
        private readonly string raizContenido;

        public Arranque(IConfiguration p_configuracion, IWebHostEnvironment p_entorno)
        {
            configuracion = p_configuracion;
            entorno = p_entorno;
            // Lazy, so the assembly scan and composition run once, at the first read of Value in
            // ConfigureServices.
            modulos = new Lazy<IModulo[]>(BuscaModulos);
            raizContenido = p_configuracion.GetValue<string>(WebHostDefaults.ContentRootKey);
        }

        // Este método se invoca en tiempo de ejecución. Utilice este método para añadir servicios al contenedor.
        public void ConfigureServices(IServiceCollection p_servicios)
        {
            // Outside Development every MVC action requires HTTPS through a global filter; in
            // Development plain HTTP is accepted.
            if (!entorno.IsDevelopment())
                p_servicios.Configure<MvcOptions>(p_opciones => p_opciones.Filters.Add(new RequireHttpsAttribute()));
            p_servicios.Configure<OpcionesDeDocumentacion>(configuracion.GetSection("Documentacion"));
            p_servicios.Configure<OpcionesDeJwt>(configuracion.GetSection("Login:Jwt"));
            p_servicios.Configure<OpcionesDeConexionBd>(configuracion.GetSection("Login"));
            configuracion.GetSection("Documentacion").Bind(opcionesDocumentacion);
            p_servicios.AddSingleton<ProveedorDeParametrosDeValidacionDelTokenDeAcceso>();
            p_servicios.AddSingleton<ProveedorDeParametrosDeValidacionDelTokenDeRefresco>();
            p_servicios.AddSingleton<ProveedorDeParametrosDeValidacionDelTokenDeCambioDePassword>();
            // Default API information; a module that registers its own later wins.
            p_servicios.AddSingleton<InformacionDelApi>();

            // Configuracion de los tokens
            configuracion.GetSection("Login:Jwt").Bind(opcionesDeJwt);
            
            // Built by hand because the container does not exist yet; this instance is separate
            // from the singleton registered above, though both read the same bound JWT settings.
            ProveedorDeParametrosDeValidacionDelTokenDeAcceso v_proveedorDeParametrosDeValidacionDelTokenDeAcceso = 
                new ProveedorDeParametrosDeValidacionDelTokenDeAcceso(Options.Create(opcionesDeJwt));
            // The three defaults and the handler below share the name "Bearer"; a mismatch would
            // leave authentication or challenges pointing at a scheme with no handler.
            p_servicios.AddAuthentication(p_opciones =>
                {
                    p_opciones.DefaultAuthenticateScheme = "Bearer";
                    p_opciones.DefaultScheme = "Bearer";
                    p_opciones.DefaultChallengeScheme = "Bearer";
                }).AddJwtBearer("Bearer", p_opciones =>
                {
                    // Keeps the raw bearer token in the authentication properties, where it can be
                    // read back with GetTokenAsync.
                    p_opciones.SaveToken = true;
                    p_opciones.TokenValidationParameters = v_proveedorDeParametrosDeValidacionDelTokenDeAcceso.Parametros;
                });

            p_servicios.AddAuthorization();
                
            p_servicios.AddHttpContextAccessor();
            p_servicios.ConfiguraIdioma();
            p_servicios.ConfigurarVersionado();
            // Receives the field bound above rather than the IOptions registration, so it decides
            // from the same values that Configure later uses.
            p_servicios.InicializaDocumentacion(opcionesDocumentacion);
            IMvcBuilder v_miMvcBuilder = p_servicios.AddMvc();

            IModulo[] v_modulos = modulos.Value;
            foreach (IModulo v_modulo in v_modulos)
            {
                Assembly v_ensamblado = v_modulo.GetType().Assembly;
                // Registers the module's assembly with MVC so its controllers are discovered and
                // routed.
                v_miMvcBuilder = v_miMvcBuilder.AddApplicationPart(v_ensamblado);
                // Each module registers after the base services, so for a single resolution its
                // registration of the same service type wins over the defaults.
                v_modulo.ConfiguraServicios(p_servicios, configuracion);
            }
            
            // Queremos cargar todos nuestros servicios "decorados" con ServicioAttribute y registrarlos como deben...
            Assembly[] v_ensamblados = BuscaEnsambladosConTiposDecoradosCon<ServicioAttribute>().ToArray();
            
            // Deferred query that runs when the foreach below enumerates it, scanning every
            // exported type of the selected assemblies again.
            IEnumerable<(Type Tipo, ServicioAttribute Atributo)> v_tiposAAgregar =
                v_ensamblados.SelectMany(p_ensamblado =>
                    {
                        // Same tolerance as the scan: the types that did load are still inspected.
                        try
                        {
                            return p_ensamblado.GetExportedTypes();
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            // Types that failed to load appear as null in this array and are
                            // dropped before GetCustomAttribute is called on them.
                            return ex.Types.Where(p_tipo => p_tipo != null).ToArray();
                        }
                    })
                    .Select(p_tipo => (Tipo: p_tipo, Atributo: p_tipo.GetCustomAttribute<ServicioAttribute>()))
                    .Where(p => p.Atributo != null);
            
            foreach ((Type v_tipo, ServicioAttribute v_atributoDelTipo) in v_tiposAAgregar)
            {
                // Para is the service type and the decorated class its implementation; e.g. a
                // class marked Scoped for an interface is created once per request when that
                // interface is resolved. The switch has no default, so a value outside the three
                // lifetimes registers nothing.
                switch (v_atributoDelTipo.Ambito)
                {
                    case ServiceLifetime.Transient:
                        p_servicios.AddTransient(v_atributoDelTipo.Para, v_tipo);
                        break;
                    case ServiceLifetime.Scoped:
                        p_servicios.AddScoped(v_atributoDelTipo.Para, v_tipo);
                        break;
                    case ServiceLifetime.Singleton:
                        p_servicios.AddSingleton(v_atributoDelTipo.Para, v_tipo);
                        break;
                }
            }

            p_servicios.AddControllers()
                .AddJsonOptions(p_opciones =>
                {
                    // Adds the custom converter to the System.Text.Json options used by
                    // controllers for request and response bodies.
                    p_opciones.JsonSerializerOptions.Converters.Add(new ConversorDynamic());
                });
        }

        // Este método se invoca en tiempo de ejecución. Utilice este método para configurar la tubería de peticiones HTTP.
        public void Configure(IApplicationBuilder p_aplicacion, IWebHostEnvironment p_entorno, IApiVersionDescriptionProvider p_proveedorDeVersion)
        {
            // Obliga a que se cree el InformacionDelApi...
            p_aplicacion.ApplicationServices.GetService<InformacionDelApi>();

            // Placed first so it catches exceptions thrown by every later middleware.
            if (p_entorno.IsDevelopment())
                p_aplicacion.UseDeveloperExceptionPage();
            p_aplicacion.ConfiguraDocumentacion(p_proveedorDeVersion, opcionesDocumentacion);
            p_aplicacion.ConfiguraMiddlewareDeEjecucionEnLotes("/batch");
            p_aplicacion.ConfiguraMiddlewareDeExcepciones();

            // Culture is chosen before static files, routing and controllers run, so everything
            // downstream sees it.
            p_aplicacion.UsaIdiomas();
            p_aplicacion.UseLibsStaticFiles();
            
            p_aplicacion.UseRouting();

            // After UseRouting, so the matched endpoint is already available here; it runs before
            // UseAuthentication, so the request user is not yet set.
            p_aplicacion.UseMiddleware<MiddlewareEstandarOAMedida>();
            
            // Para habilitar autenticación...
            p_aplicacion.UseAuthentication();
    
            // Y para habilitar autorización...
            p_aplicacion.UseAuthorization();

            // Authentication and authorization sit between UseRouting and UseEndpoints, the order
            // that lets authorization read endpoint metadata such as [Authorize] before the
            // controller runs.
            p_aplicacion.UseEndpoints(endpoints => { endpoints.MapControllers(); });
        }
  
        // Busca todas las instancias de `IModulo` contenidas en los ensamblados cargados en el dominio de la aplicación.
        private static IModulo[] BuscaModulos()
        {
            // The convention exports every class derived from IModulo as IModulo, so module
            // classes need no attributes; GetExports creates an instance per module class, and
            // with none found the result is an empty array.
            ConventionBuilder v_conventionBuilder = new ConventionBuilder();
            v_conventionBuilder.ForTypesDerivedFrom<IModulo>().Export<IModulo>();
            // Only assemblies already loaded when Value is first read are searched; a module
            // assembly not yet loaded is not found.
            IEnumerable<Assembly> v_ensamblados = BuscaEnsambladosConAlgun<IModulo>();
            ContainerConfiguration v_configuracion = new ContainerConfiguration().WithAssemblies(v_ensamblados, v_conventionBuilder);
            CompositionHost v_contenedorComposicion = v_configuracion.CreateContainer();
            IEnumerable<IModulo> v_modulos = v_contenedorComposicion.GetExports<IModulo>();

            return v_modulos.ToArray();
        }
        
        /// <summary>
        /// Lazily yields each non-dynamic loaded assembly exporting a type assignable to T other
        /// than T itself; e.g. the assembly declaring IModulo qualifies only if it also exports a
        /// module. Dynamic assemblies are skipped because GetExportedTypes is not supported on
        /// them. After a partial load failure the types that did load are checked, and nulls simply
        /// fail IsAssignableFrom.
        /// </summary>
        internal static IEnumerable<Assembly> BuscaEnsambladosConAlgun<T>()
        {
            Assembly[] v_ensamblados = AppDomain.CurrentDomain.GetAssemblies();

			foreach (Assembly v_ensamblado in v_ensamblados)
				if (!v_ensamblado.IsDynamic)
				{
					Type[] v_tiposExportados;
					try
					{
                        v_tiposExportados = v_ensamblado.GetExportedTypes();
					}
					catch (ReflectionTypeLoadException ex)
					{
						v_tiposExportados = ex.Types;
					}
					catch (FileNotFoundException)
					{
						// GetExportedTypes reports a type whose dependency is missing this way
						// instead, with no list of the types that did load: the assembly is skipped.
						v_tiposExportados = null;
					}
					if (v_tiposExportados != null)
					{
						bool v_tieneAlgunT = v_tiposExportados.Any(p_tipo => typeof(T) != p_tipo && typeof(T).IsAssignableFrom(p_tipo));

						if (v_tieneAlgunT)
							yield return v_ensamblado;
					}
				}
        }

        /// <summary>
        /// Same scan as above, but an assembly qualifies when any exported type carries T; the null
        /// check is needed because the partial-load array can hold nulls.
        /// </summary>
        private static IEnumerable<Assembly> BuscaEnsambladosConTiposDecoradosCon<T>() where T : Attribute
        {
            Assembly[] v_ensamblados = AppDomain.CurrentDomain.GetAssemblies();

			foreach (Assembly v_ensamblado in v_ensamblados)
				if (!v_ensamblado.IsDynamic)
				{
                    Type[] v_tiposExportados;
					try
					{
                        v_tiposExportados = v_ensamblado.GetExportedTypes();
					}
					catch (ReflectionTypeLoadException ex)
					{
						v_tiposExportados = ex.Types;
					}
					catch (FileNotFoundException)
					{
						v_tiposExportados = null;
					}
					if (v_tiposExportados != null)
					{
						bool v_decoradoConT = v_tiposExportados
                            .Any(p_tipo => p_tipo != null && p_tipo.GetCustomAttribute<T>() != null);

						if (v_decoradoConT)
							yield return v_ensamblado;
					}
				}
        }
    }
}
