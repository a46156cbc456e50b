using Microsoft.Extensions.DependencyInjection;
using Dalrazo.ComunesApi.Atributos;

namespace Dalrazo.Api.Ejemplo
{
    /// <summary>Compone saludos.</summary>
    public interface IServicioDeSaludo
    {
        string Saluda(string p_nombre);
    }

    [Servicio(Para = typeof(IServicioDeSaludo), Ambito = ServiceLifetime.Scoped)]
    public class ServicioDeSaludo : IServicioDeSaludo
    {
        public string Saluda(string p_nombre) => $"Hola, {p_nombre}";
    }
}
