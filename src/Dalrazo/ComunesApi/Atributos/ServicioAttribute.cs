using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.ComunesApi.Atributos
{
    /// <summary>Marca una clase pública para que el arranque la registre como servicio.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ServicioAttribute : Attribute
    {
        /// <summary>Tipo por el que se resuelve el servicio.</summary>
        public Type Para { get; set; }

        /// <summary>Tiempo de vida con el que se registra.</summary>
        public ServiceLifetime Ambito { get; set; }
    }
}
