// Replacement for MiniJSON (MiniJSON.Json): hands on to System.Text.Json. Objects are Dictionary<string,object>,
// arrays List<object>, whole numbers long, other numbers double; enums and other objects serialise as their ToString().
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>Parses JSON text; null for null or invalid text.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				Write(writer, obj);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		private static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					dict[p.Name] = ToObject(p.Value);
				}
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(ToObject(item));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long whole;
				return e.TryGetInt64(out whole) ? (object)whole : e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		private static void Write(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
			case null:
				w.WriteNullValue();
				break;
			case string s:
				w.WriteStringValue(s);
				break;
			case bool b:
				w.WriteBooleanValue(b);
				break;
			case IDictionary dict:
				w.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
				break;
			case IList list:
				w.WriteStartArray();
				foreach (object item in list)
				{
					Write(w, item);
				}
				w.WriteEndArray();
				break;
			case float f:
				w.WriteNumberValue(f);
				break;
			case double d:
				w.WriteNumberValue(d);
				break;
			case int or long:
				w.WriteNumberValue(Convert.ToInt64(value));
				break;
			// Numbers other than int, long, float and double (such as byte, short, uint or
			// decimal) are written as strings in this stub, whereas MiniJSON writes them as
			// numbers.
			default:
				w.WriteStringValue(value.ToString());
				break;
			}
		}
	}
}
