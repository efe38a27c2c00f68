// Stand-in for SimpleJson, the single-file JSON library the game ships with: JsonObject, JsonArray and
// the serializer calls the game makes. Parsing and writing hand on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJson
{
	/// <summary>A JSON object: the indexer throws on a missing key.</summary>
	public class JsonObject : Dictionary<string, object> { }

	public class JsonArray : List<object> { }

	public class PocoJsonSerializerStrategy
	{
		/// <summary>Turns a parsed value (JsonObject, JsonArray, long, double, string, bool or null) into the given type.</summary>
		public virtual object DeserializeObject(object value, Type type)
		{
			if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;
			if (type.IsEnum) return Enum.ToObject(type, value);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(value, type);
			return JsonSerializer.Deserialize(SimpleJson.SerializeObject(value), type, SimpleJson.Options);
		}
	}

	public static class SimpleJson
	{
		internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

		public static PocoJsonSerializerStrategy PocoJsonSerializerStrategy { get; } = new PocoJsonSerializerStrategy();

		public static string SerializeObject(object json)
		{
			return JsonSerializer.Serialize(json, Options);
		}

		/// <summary>JsonObject for objects, JsonArray for arrays, long or double for numbers, string, bool or null.</summary>
		public static object DeserializeObject(string json)
		{
			using (var document = JsonDocument.Parse(json)) return Convert(document.RootElement);
		}

		public static T DeserializeObject<T>(string json)
		{
			return (T)PocoJsonSerializerStrategy.DeserializeObject(DeserializeObject(json), typeof(T));
		}

		static object Convert(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var obj = new JsonObject();
					foreach (var property in element.EnumerateObject()) obj[property.Name] = Convert(property.Value);
					return obj;
				case JsonValueKind.Array:
					var array = new JsonArray();
					foreach (var item in element.EnumerateArray()) array.Add(Convert(item));
					return array;
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number: return element.TryGetInt64(out long l) ? (object)l : element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
