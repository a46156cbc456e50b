/*
 * Holds at most one pending versioning registration. Usa sets it and Quita clears it, and the
 * internal Configura applies it to an IServiceCollection only when one is set. Repeated Usa calls
 * replace the record rather than adding another, so versioning is included at most once per
 * Configura call.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

using IOpcionesDeInyeccionDeVersionadoLib = Dalrazo.ComunesApi.Configuracion.IOpcionesDeInyeccionDeVersionado;
using ConfiguracionDeVersionadoLib = Dalrazo.ComunesApi.Configuracion.ConfiguracionDeVersionado;

namespace Dalrazo.Api.BaseAplicacion.Configuracion
{
    [Obsolete("Usa " + nameof(OpcionesDeInyeccionDeVersionado) + " de la libreria " + nameof(Dalrazo) + "." + nameof(Api))]
    public class OpcionesDeInyeccionDeVersionado : IOpcionesDeInyeccionDeVersionadoLib
    {
        private IConfiguracion configuracion;

        public void Quita()
        {
            configuracion = null;
        }

        public void Usa()
        {
            configuracion = new Configuracion();
        }

        internal void Configura(IServiceCollection p_servicios)
        {
            // With no Usa call, or after Quita, configuracion is null and nothing is registered.
            configuracion?.Configura(p_servicios);
        }

        private interface IConfiguracion
        {
            void Configura(IServiceCollection p_servicios);
        }

        private class Configuracion : IConfiguracion
        {
            public void Configura(IServiceCollection servicios)
            {
                ConfiguracionDeVersionadoLib.IncluyeVersionado(servicios);
            }
        }
    }
}
