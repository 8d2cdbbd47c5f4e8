// Stand-in for the MiniJSON helper (MiniJSON.Json): hands on to System.Text.Json. Objects come back
// as Dictionary<string, object>, arrays as List<object>, integers as long, other numbers as double;
// text that is not JSON comes back as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) return ToObject(doc.RootElement);
			} catch (JsonException) {
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = ToObject(p.Value);
				return d;
			case JsonValueKind.Array:
				List<object> l = new List<object>();
				foreach (JsonElement i in e.EnumerateArray()) l.Add(ToObject(i));
				return l;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
		}

		/// <summary>IDictionary, IList, strings, numbers, bools and null; anything else as its
		/// ToString text (the saves keep dates that way).</summary>
		public static string Serialize(object obj)
		{
			MemoryStream s = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(s, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(w, obj);
			return System.Text.Encoding.UTF8.GetString(s.ToArray());
		}

		static void Write(Utf8JsonWriter w, object o)
		{
			if (o == null) w.WriteNullValue();
			else if (o is string || o is char || o is Enum) w.WriteStringValue(o.ToString());
			else if (o is bool b) w.WriteBooleanValue(b);
			else if (o is IDictionary d) {
				w.WriteStartObject();
				foreach (DictionaryEntry e in d) { w.WritePropertyName(e.Key.ToString()); Write(w, e.Value); }
				w.WriteEndObject();
			} else if (o is IList l) {
				w.WriteStartArray();
				foreach (object i in l) Write(w, i);
				w.WriteEndArray();
			} else if (o.GetType().IsPrimitive || o is decimal) w.WriteRawValue(Convert.ToString(o, CultureInfo.InvariantCulture));
			else w.WriteStringValue(o.ToString());
		}
	}
}
