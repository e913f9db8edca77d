// Stand-in for Unity's UnityEngine.LayerMask (headless engine math): a 32-bit layer mask that converts to and from int.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    [Serializable]
    [JsonConverter(typeof(LayerMaskJsonConverter))]
    public struct LayerMask
    {
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public override string ToString() => m_Mask.ToString();
    }

    // Serialized data (asset bundles) may hold a mask as a number, {"value": n} or Unity's {"m_Bits": n}.
    internal sealed class LayerMaskJsonConverter : JsonConverter<LayerMask>
    {
        public override LayerMask ReadJson(JsonReader reader, Type objectType, LayerMask existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Object) token = token["value"] ?? token["m_Bits"] ?? token["m_Mask"];
            return token == null || token.Type == JTokenType.Null ? default(LayerMask) : (int)(long)token;
        }

        public override void WriteJson(JsonWriter writer, LayerMask value, JsonSerializer serializer) => writer.WriteValue(value.value);
    }
}
