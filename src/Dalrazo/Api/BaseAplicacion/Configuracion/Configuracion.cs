using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Servicios;

namespace Dalrazo.Api.BaseAplicacion.Configuracion {
  /// <summary>Opciones de configuración para la aplicación</summary>
  [Obsolete("Usa OpcionesDeConfiguracion de la libreria Dalrazo.Inyecciones")]
  public class OpcionesDeConfiguracion: IOpcionesDeConfiguracion {
    /// <inheritdoc/>
    IOpcionesDeConfiguracionDeMiddlewares IOpcionesDeConfiguracion.Middlewares => Middlewares;
    /// <inheritdoc/>
    IOpcionesDeConfiguracionDeIdiomas IOpcionesDeConfiguracion.Idiomas => Idiomas;
    /// <inheritdoc/>
    IOpcionesDeConfiguracionDeDocumentacion IOpcionesDeConfiguracion.Documentacion => Documentacion;
    /// <inheritdoc/>
    IOpcionesDeConfiguracionDeTrazas IOpcionesDeConfiguracion.Trazas => Trazas;
    /// <summary>Realiza configuraciones a medida de la aplicación</summary>
    /// <param name="p_configuracion">
    /// Método a ejecutar para la configuración de la aplicación
    /// </param>
    public void Usa(Action<IApplicationBuilder> p_configuracion) {
      // The delegate is stored without a null check, so a null one fails only when Configura
      // invokes it. Entries run in the order Usa was called.
      configuraciones.Add(new Configuracion(p_configuracion));
    }
    /// <summary>Aplica las configuraciones a la aplicación</summary>
    internal void Configura(IApplicationBuilder p_aplicacion) {
      // Applies only the actions added with Usa. Middlewares, Idiomas, Documentacion and Trazas
      // are applied through their own Configura.
      foreach (var configuracion in configuraciones) {
        configuracion.Configura(p_aplicacion);
      }
    }
    /// <summary>Configuración a medida</summary>
    private class Configuracion: IConfiguracion {
      /// <summary>Método de configuración</summary>
      private readonly Action<IApplicationBuilder> configuracion;
      /// <summary>Constructor</summary>
      /// <param name="p_configuracion">Método de configuración</param>
      public Configuracion(Action<IApplicationBuilder> p_configuracion) {
        configuracion = p_configuracion;
      }
      /// <inheritdoc/>
      public void Configura(IApplicationBuilder p_aplicacion) {
        configuracion(p_aplicacion);
      }
    }
    /// <summary>Configuración aplicable a la aplicación</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IApplicationBuilder p_aplicacion);
    }
    /// <summary>Permite configurar los middlewares</summary>
    public OpcionesDeConfiguracionDeMiddlewares Middlewares { get; } =
      new OpcionesDeConfiguracionDeMiddlewares();
    /// <summary>Configuración de idiomas soportados</summary>
    public OpcionesDeConfiguracionDeIdiomas Idiomas { get; } = new OpcionesDeConfiguracionDeIdiomas();
    /// <summary>Configuración de documentación</summary>
    public OpcionesDeConfiguracionDeDocumentacion Documentacion { get; } =
      new OpcionesDeConfiguracionDeDocumentacion();
    /// <summary>Configura las opciones de trazas</summary>
    public OpcionesDeConfiguracionDeTrazas Trazas { get; } = new OpcionesDeConfiguracionDeTrazas();
    /// <summary>
    /// Lista de configuraciones de la aplicación realizadas por la propia aplicación
    /// </summary>
    private IList<IConfiguracion> configuraciones = new List<IConfiguracion>();
  }
  /// <summary>Opciones de configuración de documentación para la aplicación</summary>
  [Obsolete("Usar OpcionesDeConfiguracionDeDocumentacion de la libreria Dalrazo.Api")]
  public class OpcionesDeConfiguracionDeDocumentacion: IOpcionesDeConfiguracionDeDocumentacion {
    /// <inheritdoc/>
    public void Quita() {
      configuracion = null;
    }
    /// <inheritdoc/>
    public void Usa() {
      // Only one documentation setup is kept. Calling Usa again replaces it, and after Quita,
      // Configura does nothing.
      configuracion = new Configuracion();
    }
    /// <summary>Aplica la configuración a la aplicación</summary>
    internal void Configura(IApplicationBuilder p_aplicacion) {
      configuracion?.Configura(p_aplicacion);
    }
    /// <summary>Configuración de la documentación</summary>
    private class Configuracion: IConfiguracion {
      /// <inheritdoc/>
      public void Configura(IApplicationBuilder p_aplicacion) {
        // Both services are resolved only when the pipeline is built. GetRequiredService throws
        // InvalidOperationException if IApiVersionDescriptionProvider was not registered on the
        // service side beforehand.
        ConfiguracionDeDocumentacion.ConfiguraDocumentacion(p_aplicacion,
          p_aplicacion.ApplicationServices.GetRequiredService<IApiVersionDescriptionProvider>(),
          p_aplicacion.ApplicationServices.GetRequiredService<Microsoft.Extensions.Options.IOptions<OpcionesDeDocumentacion>>().Value);
      }
    }
    /// <summary>Configuración aplicable a la aplicación</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IApplicationBuilder p_aplicacion);
    }
    /// <summary>Documentación activada</summary>
    private IConfiguracion configuracion;
  }
  /// <summary>Opciones de configuración de idiomas para la aplicación</summary>
  [Obsolete("Usa OpcionesDeConfiguracionDeIdiomas de la libreria Dalrazo.Api")]
  public class OpcionesDeConfiguracionDeIdiomas: IOpcionesDeConfiguracionDeIdiomas {
    /// <inheritdoc/>
    public void Quita() {
      // After Quita, Configura adds no localization at all.
      configuracion = null;
    }
    /// <inheritdoc/>
    public void Usa(string p_culturaPorDefecto, params string[] p_otrasCulturas) {
      // Prepend puts the default culture first, so culturas[0] is always the default. With no
      // other cultures the array has one element, and duplicates are kept as given. Passing null
      // explicitly for p_otrasCulturas throws ArgumentNullException here.
      configuracion = new Configuracion(p_otrasCulturas.Prepend(p_culturaPorDefecto).ToArray());
    }
    /// <summary>Aplica la configuración a la aplicación</summary>
    internal void Configura(IApplicationBuilder p_aplicacion) {
      configuracion?.Configura(p_aplicacion);
    }
    /// <summary>Configuración de idiomas</summary>
    private class Configuracion: IConfiguracion {
      /// <summary>Culturas soportadas</summary>
      private readonly string[] culturas;
      /// <summary>Constructor</summary>
      /// <param name="p_culturas">Culturas soportadas</param>
      public Configuracion(string[] p_culturas) {
        culturas = p_culturas;
      }
      /// <inheritdoc/>
      public void Configura(IApplicationBuilder p_aplicacion) {
        ConfiguracionDeIdiomas.UsaIdiomas(p_aplicacion, culturas);
      }
    }
    /// <summary>Configuración aplicable a la aplicación</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IApplicationBuilder p_aplicacion);
    }
    /// <summary>Cultura activada</summary>
    private IConfiguracion configuracion;
  }
  /// <summary>Opciones de configuración de middlewares para la aplicación</summary>
  [Obsolete("Usa OpcionesDeConfiguracionDeMiddlewares de la libreria Dalrazo.Api")]
  public class OpcionesDeConfiguracionDeMiddlewares: IOpcionesDeConfiguracionDeMiddlewares {
    /// <inheritdoc/>
    public void Quita(IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar p_tipo) {
      // ToList copies the matches before removing them, because removing from configuraciones
      // while the Where query is still being enumerated would throw InvalidOperationException.
      // Every standard entry of that type is removed, duplicates included. Entries added with a
      // Type or an Action never match and are kept.
      var sobra = configuraciones.
        Where(c => c is ConfiguracionEstandar && ((ConfiguracionEstandar)c).Tipo == p_tipo).ToList();

      foreach (var configuracion in sobra) {
        configuraciones.Remove(configuracion);
      }
    }
    /// <inheritdoc/>
    public void Quita(int p_posicion) {
      // Positions shift after every insert or removal, so an index taken before another change may
      // now point to a different entry. An index out of range throws ArgumentOutOfRangeException.
      configuraciones.RemoveAt(p_posicion);
    }
    /// <inheritdoc/>
    public void Usa(int p_posicion, IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar p_tipo) {
      // A position indexes the current list and is valid from 0 to Count, where Count appends; any
      // other value throws ArgumentOutOfRangeException. Each insert shifts the later entries: with
      // [Rutas, Servicios], Usa(1, Autorizacion) gives [Rutas, Autorizacion, Servicios].
      configuraciones.Insert(p_posicion, new ConfiguracionEstandar(p_tipo));
    }
    /// <inheritdoc/>
    public void Usa(int p_posicion, Type p_tipo, params object[] p_argumentos) {
      configuraciones.Insert(p_posicion, new ConfiguracionAMedida(p_tipo, p_argumentos));
    }
    /// <inheritdoc/>
    public void Usa(int p_posicion, Action<IApplicationBuilder> p_configuracion) {
      configuraciones.Insert(p_posicion, new ConfiguracionAMedidaLibre(p_configuracion));
    }
    /// <summary>Aplica las configuraciones a la aplicación</summary>
    internal void Configura(IApplicationBuilder p_aplicacion) {
      // Entries run in list order, and that order becomes the request pipeline order. ASP.NET Core
      // expects Rutas before Autenticacion, Autorizacion and CORS, and Servicios after them.
      // Nothing here enforces that order.
      foreach (var configuracion in configuraciones) {
        configuracion.Configura(p_aplicacion);
      }
    }
    /// <summary>Configuración de un middleware estándar</summary>
    private class ConfiguracionEstandar: IConfiguracion {
      /// <summary>Tipo de middleware estándar</summary>
      public IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar Tipo { get; init; }
      /// <summary>Constructor</summary>
      /// <param name="p_tipo">Tipo de middleware estándar a configurar</param>
      public ConfiguracionEstandar(IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar p_tipo) {
        Tipo = p_tipo;
      }
      /// <inheritdoc/>
      public void Configura(IApplicationBuilder p_aplicacion) {
        switch (Tipo) {
          case IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar.Autenticacion:
            p_aplicacion.UseAuthentication();
            break;
          case IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar.Autorizacion:
            p_aplicacion.UseAuthorization();
            break;
          case IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar.CORS:
            p_aplicacion.UseCors();
            break;
          case IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar.CuerpoAMedida: {
            ConfiguracionDeMiddlewareEstandarOAMedida.ConfiguraMiddlewareEstandarOAMedida(p_aplicacion);
            break;
          }
          case IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar.Excepciones: {
            ConfiguracionDeMiddlewareDeExcepciones.ConfiguraMiddlewareDeExcepciones(p_aplicacion);
            break;
          }
          case IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar.LoteRapido: {
            // The batch middleware is bound to the fixed path "/batch".
            ConfiguracionDeMiddlewareDeEjecucionEnLotes.ConfiguraMiddlewareDeEjecucionEnLotes(p_aplicacion,
              "/batch");
            break;
          }
          case IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar.Rutas:
            p_aplicacion.UseRouting();
            break;
          case IOpcionesDeConfiguracionDeMiddlewares.MiddlewareEstandar.Servicios:
            // Only controllers are mapped, and this step needs Rutas earlier in the list.
            p_aplicacion.UseEndpoints(endpoints => {
              endpoints.MapControllers();
            });
            break;
          default:
            // Usa accepts any value, so an unsupported one fails only here, when the pipeline is
            // built.
            throw new NotImplementedException();
        }
      }
    }
    /// <summary>Configuración de un middleware a medida</summary>
    private class ConfiguracionAMedida: IConfiguracion {
      /// <summary>Tipo</summary>
      private readonly Type tipo;
      /// <summary>Argumentos</summary>
      private readonly object[] argumentos;
      /// <summary>Constructor</summary>
      /// <param name="p_tipo">Tipo a utilizar</param>
      /// <param name="p_argumentos">Argumentos</param>
      public ConfiguracionAMedida(Type p_tipo, params object[] p_argumentos) {
        tipo = p_tipo;
        argumentos = p_argumentos;
      }
      /// <inheritdoc/>
      public void Configura(IApplicationBuilder p_aplicacion) {
        // p_argumentos fill constructor parameters that the container does not resolve.
        // UseMiddleware throws InvalidOperationException here if the type lacks a single Invoke or
        // InvokeAsync method.
        p_aplicacion.UseMiddleware(tipo, argumentos);
      }
    }
    /// <summary>Configuración libre a medida</summary>
    private class ConfiguracionAMedidaLibre: IConfiguracion {
      /// <summary>Configuración</summary>
      private readonly Action<IApplicationBuilder> configuracion;
      /// <summary>Constructor</summary>
      /// <param name="p_configuracion">La configuración elegida</param>
      public ConfiguracionAMedidaLibre(Action<IApplicationBuilder> p_configuracion) {
        configuracion = p_configuracion;
      }
      /// <inheritdoc/>
      public void Configura(IApplicationBuilder p_aplicacion) {
        configuracion(p_aplicacion);
      }
    }
    /// <summary>Configuración aplicable a la aplicación</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IApplicationBuilder p_aplicacion);
    }
    /// <summary>Configuraciones de construcción de la aplicación</summary>
    /// <remarks>Debe usarse el mismo orden siempre que sea posible</remarks>
    private IList<IConfiguracion> configuraciones = new List<IConfiguracion>();
  }
  /// <summary>Opciones de configuración de trazas para la aplicación</summary>
  [Obsolete("Usar OpcionesDeConfiguracionDeTrazas de la libreria Dalrazo.Trazas")]
  public class OpcionesDeConfiguracionDeTrazas: IOpcionesDeConfiguracionDeTrazas {
    /// <inheritdoc/>
    public void Quita() {
      // After Quita, Configura leaves tracing uninitialised.
      configuracion = null;
    }
    /// <inheritdoc/>
    public void Usa() {
      // Only one tracing setup is kept, so repeated calls to Usa start tracing once.
      configuracion = new ConfiguracionEstandar();
    }
    /// <summary>Aplica la configuración a la aplicación</summary>
    internal void Configura(IApplicationBuilder p_aplicacion) {
      configuracion?.Configura(p_aplicacion);
    }
    /// <summary>Configuración estándar de trazas</summary>
    private class ConfiguracionEstandar: IConfiguracion {
      /// <inheritdoc/>
      public void Configura(IApplicationBuilder p_aplicacion) {
        // Trace options are read from the container once, when Configura runs.
        var traza = p_aplicacion.ApplicationServices.GetRequiredService<Microsoft.Extensions.Options.IOptions<OpcionesDeTrazas>>().Value;
        Dalrazo.Trazas.Traza.Iniciar(traza.RutaRaiz, traza.NombreFichero, traza.Filtro, traza.MaxDias);
      }
    }
    /// <summary>Configuración aplicable a la aplicación</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IApplicationBuilder p_aplicacion);
    }
    /// <summary>Configuración de las trazas activada</summary>
    private IConfiguracion configuracion;
  }
  /// <summary>Opciones de inyección para la aplicación</summary>
  [Obsolete("Usa OpcionesDeInyeccion de la libreria Dalrazo.Inyecciones")]
  public class OpcionesDeInyeccion: IOpcionesDeInyeccion {
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeOpciones IOpcionesDeInyeccion.Opciones => Opciones;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeServicioDeTareas IOpcionesDeInyeccion.ServicioDeTareas => ServicioDeTareas;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeConexionBd IOpcionesDeInyeccion.ConexionBd => ConexionBd;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeAutorizaciones IOpcionesDeInyeccion.Autorizaciones => Autorizaciones;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeAutenticacion IOpcionesDeInyeccion.Autenticacion => Autenticacion;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeConversoresJson IOpcionesDeInyeccion.ConversoresJson => ConversoresJson;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeVersionado IOpcionesDeInyeccion.Versionado => Versionado;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeServicios IOpcionesDeInyeccion.Servicios => Servicios;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeDocumentacion IOpcionesDeInyeccion.Documentacion => Documentacion;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeIdiomas IOpcionesDeInyeccion.Idiomas => Idiomas;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeContexto IOpcionesDeInyeccion.Contexto => Contexto;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeFiltros IOpcionesDeInyeccion.Filtros => Filtros;
    /// <inheritdoc/>
    IOpcionesDeInyeccionDeCors IOpcionesDeInyeccion.Cors => Cors;
    /// <summary>Realiza configuraciones a medida de la aplicación</summary>
    /// <param name="p_configuracion">
    /// Método a ejecutar para la configuración de la aplicación
    /// </param>
    public void Usa(Action<IServiceCollection> p_configuracion) {
      // The delegate is stored without a null check, so a null one fails only when Configura
      // invokes it. Entries run in the order Usa was called.
      configuraciones.Add(new Configuracion(p_configuracion));
    }
    /// <summary>Aplica las configuraciones a los servicios</summary>
    internal void Configura(IServiceCollection p_servicios) {
      // Applies only the actions added with Usa. Each sub-option such as Autenticacion or
      // ConexionBd is applied through its own Configura.
      foreach (var configuracion in configuraciones) {
        configuracion.Configura(p_servicios);
      }
    }
    /// <summary>Configuración a medida</summary>
    private class Configuracion: IConfiguracion {
      /// <summary>Método de configuración</summary>
      private readonly Action<IServiceCollection> configuracion;
      /// <summary>Constructor</summary>
      /// <param name="p_configuracion">Método de configuración</param>
      public Configuracion(Action<IServiceCollection> p_configuracion) {
        configuracion = p_configuracion;
      }
      /// <inheritdoc/>
      public void Configura(IServiceCollection p_servicios) {
        configuracion(p_servicios);
      }
    }
    /// <summary>Configuración aplicable a los servicios</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IServiceCollection p_servicios);
    }
    /// <summary>Permite configurar los opciones</summary>
    public OpcionesDeInyeccionDeOpciones Opciones { get; } =
      new OpcionesDeInyeccionDeOpciones();
    /// <summary>Permite configurar el servicio de tareas</summary>
    public OpcionesDeInyeccionDeServicioDeTareas ServicioDeTareas { get; } =
      new OpcionesDeInyeccionDeServicioDeTareas();
    /// <summary>Permite configurar las conexiones a base de datos</summary>
    public OpcionesDeInyeccionDeConexionBd ConexionBd { get; } = new OpcionesDeInyeccionDeConexionBd();
    /// <summary>Permite configurar las autorizaciones</summary>
    public OpcionesDeInyeccionDeAutorizaciones Autorizaciones { get; } =
      new OpcionesDeInyeccionDeAutorizaciones();
    /// <summary>Permite configurar las autenticaciones</summary>
    public OpcionesDeInyeccionDeAutenticacion Autenticacion { get; } =
      new OpcionesDeInyeccionDeAutenticacion();
    /// <summary>Permite configurar los conversores json</summary>
    public OpcionesDeInyeccionDeConversoresJson ConversoresJson { get; } =
      new OpcionesDeInyeccionDeConversoresJson();
    /// <summary>Permite configurar el versionado</summary>
    public OpcionesDeInyeccionDeVersionado Versionado { get; } = new OpcionesDeInyeccionDeVersionado();
    /// <summary>Permite configurar la documentación de la API</summary>
    public OpcionesDeInyeccionDeDocumentacion Documentacion { get; } =
      new OpcionesDeInyeccionDeDocumentacion();
    /// <summary>Permite configurar los idiomas</summary>
    public OpcionesDeInyeccionDeIdiomas Idiomas { get; } =
      new OpcionesDeInyeccionDeIdiomas();
    /// <summary>Permite configurar los servicios necesarios</summary>
    public OpcionesDeInyeccionDeServicios Servicios { get; } = new OpcionesDeInyeccionDeServicios();
    /// <summary>Permite configurar los proveedores de contexto</summary>
    public OpcionesDeInyeccionDeContexto Contexto { get; } = new OpcionesDeInyeccionDeContexto();
    /// <summary>Permite configurar los filtros</summary>
    public OpcionesDeInyeccionDeFiltros Filtros { get; } = new OpcionesDeInyeccionDeFiltros();
    /// <summary>Permite configurar los Cors</summary>
    public OpcionesDeInyeccionDeCors Cors { get; } = new OpcionesDeInyeccionDeCors();
    /// <summary>
    /// Lista de configuraciones de la aplicación realizadas por la propia aplicación
    /// </summary>
    private IList<IConfiguracion> configuraciones = new List<IConfiguracion>();
  }
  /// <summary>Opciones de inyección de autenticacion a medida de una aplicación</summary>
  [Obsolete("Usar OpcionesDeInyeccionDeAutenticacion de la libreria Dalrazo.Autenticacion")]
  public class OpcionesDeInyeccionDeAutenticacion: IOpcionesDeInyeccionDeAutenticacion {
    /// <inheritdoc/>
    public void Quita() {
      // After Quita, Configura registers no authentication services.
      configuracion = null;
    }
    /// <inheritdoc/>
    public void UsaJwtBearer(ref OpcionesDeJwt p_opciones) {
      // A later call replaces the earlier setup, so only one authentication scheme is registered
      // from here.
      configuracion = new ConfiguracionJwtBearer(ref p_opciones);
    }
    /// <summary>Aplica la configuración a los servicios</summary>
    internal void Configura(IServiceCollection p_servicios) {
      configuracion?.Configura(p_servicios);
    }
    /// <summary>Configuración de autenticación JWT Bearer</summary>
    private class ConfiguracionJwtBearer: IConfiguracion {
      /// <summary>Opciones de JWT</summary>
      public OpcionesDeJwt opciones { get; init; }
      /// <summary>Construye el objeto</summary>
      /// <param name="p_opciones">Opciones de JWT</param>
      public ConfiguracionJwtBearer(ref OpcionesDeJwt p_opciones) {
        opciones = p_opciones;
      }
      /// <inheritdoc/>
      public void Configura(IServiceCollection p_servicios) {
        p_servicios.
          AddAuthentication(p_opciones => {
            // All three defaults name the scheme registered just below, so any change must keep
            // the names equal. With these defaults, unauthenticated requests are challenged by JWT
            // Bearer with a 401.
            p_opciones.DefaultAuthenticateScheme = "Bearer";
            p_opciones.DefaultScheme = "Bearer";
            p_opciones.DefaultChallengeScheme = "Bearer";
          }).AddJwtBearer("Bearer", p_opciones => {
            // SaveToken keeps the raw token in the authentication properties, so it can be read
            // back with GetTokenAsync("access_token").
            p_opciones.SaveToken = true;
            // This lambda runs when the JWT bearer options are first built, not during Configura.
            // DameParametrosDeValidacion is therefore called at that moment.
            p_opciones.TokenValidationParameters = opciones.DameParametrosDeValidacion();
          });
      }
    }
    /// <summary>Configuración aplicable a los servicios</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IServiceCollection p_servicios);
    }
    /// <summary>Autenticación activada</summary>
    private IConfiguracion configuracion;
  }
  /// <summary>Opciones de inyección de autorizaciones a medida de una aplicación</summary>
  [Obsolete("Usar OpcionesDeInyeccionDeAutorizaciones de la libreria Dalrazo.Autenticacion")]
  public class OpcionesDeInyeccionDeAutorizaciones: IOpcionesDeInyeccionDeAutorizaciones {
    /// <inheritdoc/>
    public void Quita(IOpcionesDeInyeccionDeAutorizaciones.AutorizacionEstandar p_tipo) {
      // ToList copies the matches first so removing them does not break the enumeration. All
      // entries of that type are removed.
      var sobra = configuraciones.
        Where(c => c is Configuracion && ((Configuracion)c).Tipo == p_tipo).ToList();

      foreach (var configuracion in sobra) {
        configuraciones.Remove(configuracion);
      }
    }
    /// <inheritdoc/>
    public void Usa(IOpcionesDeInyeccionDeAutorizaciones.AutorizacionEstandar p_tipo) {
      // Usa appends without checking for duplicates, so the same type can be registered twice.
      // Activa and Pasiva may both be present and run in the order they were added.
      configuraciones.Add(new Configuracion(p_tipo));
    }
    /// <summary>Aplica las configuraciones a los servicios</summary>
    internal void Configura(IServiceCollection p_servicios) {
      foreach (var configuracion in configuraciones) {
        configuracion.Configura(p_servicios);
      }
    }
    /// <summary>Configuración de una autorización estándar</summary>
    private class Configuracion: IConfiguracion {
      /// <summary>Tipo de autorización</summary>
      public IOpcionesDeInyeccionDeAutorizaciones.AutorizacionEstandar Tipo { get; init; }
      /// <summary>Constructor</summary>
      /// <param name="p_tipo">Tipo de autorización estándar a configurar</param>
      public Configuracion(IOpcionesDeInyeccionDeAutorizaciones.AutorizacionEstandar p_tipo) {
        Tipo = p_tipo;
      }
      /// <inheritdoc/>
      public void Configura(IServiceCollection p_servicios) {
        switch (Tipo) {
          case IOpcionesDeInyeccionDeAutorizaciones.AutorizacionEstandar.Activa:
            // Activa adds only the permission policy provider and handler and does not call
            // AddAuthorization itself. As the latest registration, this provider is the one
            // resolved for IAuthorizationPolicyProvider unless another is registered after it. The
            // handler is added alongside any other handlers.
            p_servicios.AddSingleton<IAuthorizationPolicyProvider, ProveedorDePoliticaDePermisos>();
            p_servicios.AddSingleton<IAuthorizationHandler, HandlerDePermisos>();
            break;
          case IOpcionesDeInyeccionDeAutorizaciones.AutorizacionEstandar.Pasiva:
            p_servicios.AddAuthorization();
            break;
          default:
            // Usa accepts any value, so an unsupported one fails only here, when the services are
            // configured.
            throw new NotImplementedException();
        }
      }
    }
    /// <summary>Configuración aplicable a los servicios</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IServiceCollection p_servicios);
    }
    /// <summary>Lista de configuraciones de autorización</summary>
    private IList<IConfiguracion> configuraciones = new List<IConfiguracion>();
  }
  /// <summary>Opciones de inyección de gestores de conexiones a BDs a medida de una aplicación</summary>
  [Obsolete("Usar OpcionesDeInyeccionDeConexionBd de la libreria Dalrazo.Bd")]
  public class OpcionesDeInyeccionDeConexionBd: IOpcionesDeInyeccionDeConexionBd {
    /// <summary>Aplica la configuración a los servicios</summary>
    internal void Configura(IServiceCollection p_servicios) {
      configuracion?.Configura(p_servicios);
    }
    /// <inheritdoc/>
    public void Quita() {
      // After Quita, Configura registers no connection provider.
      configuracion = null;
    }
    /// <inheritdoc/>
    public void Usa<T>(Action<OpcionesProveedorConexion> p_configuracion)
      where T: class, IProveedorDeConexion {
      // A later call replaces the previous provider, so only one connection provider type is
      // registered from here.
      configuracion = new Configuracion<T>(p_configuracion);
    }
    /// <summary>Configuración de un proveedor de conexiones</summary>
    private class Configuracion<T>: IConfiguracion where T: class, IProveedorDeConexion {
      /// <summary>Método de configuración del proveedor</summary>
      private readonly Action<OpcionesProveedorConexion> configuracion;
      /// <summary>Constructor</summary>
      /// <param name="p_configuracion">Método de configuración del proveedor</param>
      public Configuracion(Action<OpcionesProveedorConexion> p_configuracion) {
        configuracion = p_configuracion;
      }
      /// <inheritdoc/>
      public void Configura(IServiceCollection p_servicios) {
        // The provider is added to the services only when Configura runs, with T fixed when Usa
        // was called.
        p_servicios.IncluyeProveedorDeConexion<T>(configuracion);
      }
    }
    /// <summary>Configuración aplicable a los servicios</summary>
    private interface IConfiguracion {
      /// <summary>Aplica la configuración</summary>
      void Configura(IServiceCollection p_servicios);
    }
    /// <summary>Configuración de gestor de conexiones a actualar</summary>
    private IConfiguracion configuracion;
  }
}
