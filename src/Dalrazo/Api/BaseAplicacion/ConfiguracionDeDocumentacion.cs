/*
 * Sets up OpenAPI generation and its browser UI, both skipped when documentation is disabled.
 * InicializaDocumentacion registers one document per API version group, a JWT bearer security
 * scheme, operation and document filters, schema names taken from attributes and the XML comment
 * files in the configured folder. ConfiguraDocumentacion serves those documents under a route
 * built from the title, lists each one in the UI and rewrites the server address from forwarded
 * headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Dalrazo.ComunesApi.Atributos;
using Dalrazo.ComunesApi.Configuracion;
using Dalrazo.ComunesApi.Documentacion;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerUI;

namespace Dalrazo.Api.BaseAplicacion
{
	public static class ConfiguracionDeDocumentacion
	{
		public static void InicializaDocumentacion(this IServiceCollection p_servicios, OpcionesDeDocumentacion p_opcionesDeDocumentacion)
		{
			// With documentation disabled nothing is registered; ConfiguraDocumentacion checks the
			// same flag, so both must receive the same options.
			if (!p_opcionesDeDocumentacion.Habilitada)
				return;

			// The setup action runs when the generator options are first resolved, not here, so it
			// sees registrations made after this call, including those of modules.
			p_servicios.AddSwaggerGen(p_opcionesDeSwaggerGen =>
            {
                // Esta opción debe estar activada para que funcionen el uso de los siguientes atributos (y otros similares):
                // - `OneOf`... 
                p_opcionesDeSwaggerGen.UseOneOfForPolymorphism();

                // A temporary provider built from the registrations so far, disposed once the
                // options are set; services resolved from it are separate instances from the ones
                // the running app uses.
                using ServiceProvider v_proveedorDeServicios = p_servicios.BuildServiceProvider();
                // GetRequiredService throws if either service is missing from the registrations
                // made so far.
                InformacionDelApi v_informacionDelApi = v_proveedorDeServicios.GetRequiredService<InformacionDelApi>();
				IApiVersionDescriptionProvider v_proveedorDeVersion = v_proveedorDeServicios.GetRequiredService<IApiVersionDescriptionProvider>();

				foreach (ApiVersionDescription v_descripcionDeVersion in v_proveedorDeVersion.ApiVersionDescriptions)
				{
					// One document per version group, named and versioned by GroupName; the
					// description prefers the one from InformacionDelApi and falls back to
					// configuration.
					p_opcionesDeSwaggerGen.SwaggerDoc(v_descripcionDeVersion.GroupName,
						new OpenApiInfo()
						{
							Title = p_opcionesDeDocumentacion.Titulo,
							Description = v_informacionDelApi.Descripcion ?? p_opcionesDeDocumentacion.Descripcion,
							Version = v_descripcionDeVersion.GroupName
						});
                }

                // JWT Define la zona como es debido en los encabezados de las operaciones. 
                OpenApiSecurityScheme securityScheme = new OpenApiSecurityScheme
                {
                    Scheme = "bearer",
                    BearerFormat = "JWT",
                    Name = "Authorization",
                    Type = SecuritySchemeType.Http,
                    Reference = new OpenApiReference
                    {
                        Id = "Bearer",
                        Type = ReferenceType.SecurityScheme
                    }
                };
                // Registered under the reference's own Id, so any requirement that references
                // "Bearer" resolves to this scheme.
                p_opcionesDeSwaggerGen.AddSecurityDefinition(securityScheme.Reference.Id, securityScheme);


	            p_opcionesDeSwaggerGen.OperationFilter<FiltroDeOperacionVerificaAutorizacion>();
	            p_opcionesDeSwaggerGen.OperationFilter<FiltroDeOperacionEnlaceDocumentacion>();
                p_opcionesDeSwaggerGen.DocumentFilter<FiltroDeOperacionBatch>();

				// Schema ids come from NombreDeEsquema instead of the full type name.
				p_opcionesDeSwaggerGen.CustomSchemaIds(NombreDeEsquema);
				

                // La documentación se busca en la ruta configurada.
                string v_carpeta = p_opcionesDeDocumentacion.Ruta;
                string[] v_ficherosXml;
                
                try
                {
                    // Only XML files directly in the folder are read; a missing folder yields no
                    // files instead of an error.
                    v_ficherosXml = Directory.GetFiles(v_carpeta, "*.xml");
                }
                catch (DirectoryNotFoundException)
                {
                    v_ficherosXml = new string[] { };
                }
                
                foreach (string v_fichero in v_ficherosXml)
				{
					// The second argument also takes controller summaries from the file as tag
					// descriptions.
					p_opcionesDeSwaggerGen.IncludeXmlComments(v_fichero, true);
				}

				p_opcionesDeSwaggerGen.IgnoreObsoleteActions();
				p_opcionesDeSwaggerGen.IgnoreObsoleteProperties();
			});
		}

        /// <summary>
        /// Precedence is EsquemaAttribute.Nombre, then DataContractAttribute.Name, then the bare
        /// type name; e.g. a class Pedido with only [DataContract(Name = "Order")] becomes "Order".
        /// </summary>
        private static string NombreDeEsquema(Type p_tipo)
        {
            EsquemaAttribute v_esquemaAttribute = p_tipo.GetCustomAttribute<EsquemaAttribute>();
            if ((v_esquemaAttribute != null) && (v_esquemaAttribute.Nombre != null))
                return v_esquemaAttribute.Nombre;
            else
            {
                DataContractAttribute v_dataContractAttribute = p_tipo.GetCustomAttribute<DataContractAttribute>();
                if ((v_dataContractAttribute != null) && (v_dataContractAttribute.Name != null))
					return v_dataContractAttribute.Name;
				else
                    return p_tipo.Name;
            }
        }

        public static void ConfiguraDocumentacion(this IApplicationBuilder app, IApiVersionDescriptionProvider p_proveedorDeVersion, OpcionesDeDocumentacion p_opcionesDeDocumentacion)
		{            
			if (p_opcionesDeDocumentacion.Habilitada)
			{
				// E.g. the title "Api De Pedidos" gives "doc/{documentName}/apidepedidos.yaml",
				// where {documentName} becomes a version group name such as v1.
				string v_plantilla = "doc/{documentName}/" + p_opcionesDeDocumentacion.Titulo.Replace(" ", "").ToLower() + ".yaml";

				app.UseSwagger(p_opciones =>
				{
					p_opciones.RouteTemplate = v_plantilla;

					// Detrás de un proxy se publica la dirección que indican las cabeceras reenviadas.
					p_opciones.PreSerializeFilters.Add((p_documento, p_peticionHttp) =>
					{
						// Without X-Forwarded-Host the document keeps its default servers; a
						// missing proto or prefix header leaves that part of the URL empty.
						if (!p_peticionHttp.Headers.ContainsKey("X-Forwarded-Host"))
							return;

						string v_urlServidor = $"{p_peticionHttp.Headers["X-Forwarded-Proto"]}://" +
											   $"{p_peticionHttp.Headers["X-Forwarded-Host"]}/" +
											   $"{p_peticionHttp.Headers["X-Forwarded-Prefix"]}";
						p_documento.Servers = new List<OpenApiServer> { new OpenApiServer { Url = v_urlServidor } };
					});
				});
				


				app.UseSwaggerUI(opciones =>
				{
					foreach (ApiVersionDescription descrVersion in p_proveedorDeVersion.ApiVersionDescriptions)
					{
						string v_nombreDocumento = descrVersion.GroupName;
						// The path has no leading slash, so it resolves relative to the UI page,
						// which RoutePrefix below puts at the site root; the label is the group
						// name upper-cased, e.g. V1.
						opciones.SwaggerEndpoint(v_plantilla.Replace("{documentName}", v_nombreDocumento), v_nombreDocumento.ToUpperInvariant());
					}

					opciones.RoutePrefix = "";
					opciones.DocumentTitle = p_opcionesDeDocumentacion.Titulo;
					
					opciones.DisplayRequestDuration();
					opciones.EnableDeepLinking();
					opciones.EnableFilter();
					opciones.ShowCommonExtensions();
					opciones.EnableValidator("https://online.swagger.io/validator");
					
					opciones.InjectJavascript("js/spyswaui.js");
				});
            }
		}

	}
}
