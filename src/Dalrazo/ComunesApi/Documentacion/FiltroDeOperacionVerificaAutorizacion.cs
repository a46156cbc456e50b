using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.ComunesApi.Documentacion
{
    /// <summary>
    /// Documenta las respuestas 401 y 403 y el esquema "Bearer" en las operaciones que requieren
    /// autorización.
    /// </summary>
    public class FiltroDeOperacionVerificaAutorizacion : IOperationFilter
    {
        public void Apply(OpenApiOperation p_operacion, OperationFilterContext p_contexto)
        {
            IList<object> v_metadatos = p_contexto.ApiDescription.ActionDescriptor.EndpointMetadata;
            if (!v_metadatos.OfType<IAuthorizeData>().Any() || v_metadatos.OfType<IAllowAnonymous>().Any())
                return;

            p_operacion.Responses.TryAdd("401", new OpenApiResponse { Description = "No autorizado" });
            p_operacion.Responses.TryAdd("403", new OpenApiResponse { Description = "Prohibido" });
            OpenApiSecurityScheme v_esquema = new OpenApiSecurityScheme
            {
                Reference = new OpenApiReference { Id = "Bearer", Type = ReferenceType.SecurityScheme }
            };
            p_operacion.Security.Add(new OpenApiSecurityRequirement { { v_esquema, new List<string>() } });
        }
    }
}
