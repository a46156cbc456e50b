using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.ComunesApi.Documentacion
{
    /// <summary>
    /// Enlaza cada operación con su lugar en la interfaz de la documentación, servida en la raíz
    /// con enlaces profundos (<c>#/etiqueta/operationId</c>).
    /// </summary>
    public class FiltroDeOperacionEnlaceDocumentacion : IOperationFilter
    {
        public void Apply(OpenApiOperation p_operacion, OperationFilterContext p_contexto)
        {
            if (string.IsNullOrEmpty(p_operacion.OperationId) && p_contexto.ApiDescription.ActionDescriptor is ControllerActionDescriptor v_accion)
                p_operacion.OperationId = v_accion.ControllerName + v_accion.ActionName;

            string v_etiqueta = p_operacion.Tags.FirstOrDefault()?.Name ?? "default";
            p_operacion.ExternalDocs = new OpenApiExternalDocs
            {
                Description = "Documentación de la operación",
                Url = new Uri($"#/{Uri.EscapeDataString(v_etiqueta)}/{Uri.EscapeDataString(p_operacion.OperationId ?? "")}", UriKind.Relative)
            };
        }
    }
}
