using System;

namespace Dalrazo.ComunesApi.Atributos
{
    /// <summary>Nombre con el que un tipo aparece entre los esquemas de la documentación.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
    public class EsquemaAttribute : Attribute
    {
        /// <summary>Nombre del esquema.</summary>
        public string Nombre { get; set; }
    }
}
