using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;

namespace Dalrazo.ComunesApi.Middlewares
{
    /// <summary>
    /// Da el cuerpo estándar (un <see cref="ProblemDetails"/>) a una respuesta de error de un
    /// punto final que no escribió cuerpo; el cuerpo escrito a medida se deja como está.
    /// </summary>
    public class MiddlewareEstandarOAMedida
    {
        private readonly RequestDelegate siguiente;

        public MiddlewareEstandarOAMedida(RequestDelegate p_siguiente)
        {
            siguiente = p_siguiente;
        }

        public async Task InvokeAsync(HttpContext p_contexto)
        {
            await siguiente(p_contexto);

            // A request that matched no endpoint keeps its response as it is.
            int v_estado = p_contexto.Response.StatusCode;
            if (p_contexto.GetEndpoint() == null || v_estado < 400 || p_contexto.Response.HasStarted)
                return;

            ProblemDetails v_problema = new ProblemDetails
            {
                Status = v_estado,
                Title = ReasonPhrases.GetReasonPhrase(v_estado)
            };
            await p_contexto.Response.WriteAsJsonAsync(v_problema, (System.Text.Json.JsonSerializerOptions)null, "application/problem+json");
        }
    }
}
