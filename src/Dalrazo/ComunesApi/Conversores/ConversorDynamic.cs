using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.ComunesApi.Conversores
{
    /// <summary>
    /// Conversor de JSON para <c>object</c> (<c>dynamic</c>): lee los objetos como
    /// <see cref="ExpandoObject"/> y las listas como <see cref="List{T}"/>, y escribe cada valor
    /// según su tipo real.
    /// </summary>
    public class ConversorDynamic : JsonConverter<object>
    {
        public override object Read(ref Utf8JsonReader p_lector, Type p_tipo, JsonSerializerOptions p_opciones)
        {
            switch (p_lector.TokenType)
            {
                case JsonTokenType.StartObject:
                    IDictionary<string, object> v_objeto = new ExpandoObject();
                    while (p_lector.Read() && p_lector.TokenType == JsonTokenType.PropertyName)
                    {
                        string v_nombre = p_lector.GetString();
                        p_lector.Read();
                        v_objeto[v_nombre] = Read(ref p_lector, p_tipo, p_opciones);
                    }
                    return v_objeto;
                case JsonTokenType.StartArray:
                    List<object> v_lista = new List<object>();
                    while (p_lector.Read() && p_lector.TokenType != JsonTokenType.EndArray)
                        v_lista.Add(Read(ref p_lector, p_tipo, p_opciones));
                    return v_lista;
                case JsonTokenType.String:
                    return p_lector.GetString();
                case JsonTokenType.True:
                case JsonTokenType.False:
                    return p_lector.GetBoolean();
                case JsonTokenType.Number:
                    if (p_lector.TryGetInt64(out long v_entero))
                        return v_entero;
                    return p_lector.GetDouble();
                case JsonTokenType.Null:
                    return null;
                default:
                    throw new JsonException($"Elemento JSON inesperado: {p_lector.TokenType}");
            }
        }

        public override void Write(Utf8JsonWriter p_escritor, object p_valor, JsonSerializerOptions p_opciones)
        {
            if (p_valor.GetType() == typeof(object))
            {
                p_escritor.WriteStartObject();
                p_escritor.WriteEndObject();
            }
            else
                JsonSerializer.Serialize(p_escritor, p_valor, p_valor.GetType(), p_opciones);
        }
    }
}
