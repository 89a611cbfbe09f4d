/*
 * Lets System.Text.Json read and write values declared as TInterface by always deserializing and
 * serializing them as the chosen TConcrete class.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRITEZA.PlatformControl.Util
{
    public sealed class InterfaceToConcreteConverter<TInterface, TConcrete>
    : JsonConverter<TInterface>
    where TConcrete : TInterface
    {
        public override TInterface Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => JsonSerializer.Deserialize<TConcrete>(ref reader, options)!;

        /// <summary>
        /// Any TInterface implementation other than TConcrete makes this cast throw
        /// InvalidCastException.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, TInterface value, JsonSerializerOptions options)
            => JsonSerializer.Serialize(writer, (TConcrete)value!, options);
    }
}
