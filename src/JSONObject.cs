using System.Collections.Generic;
using System.Text.Json;

namespace Zenlara.JSON
{
	/// <summary>
	/// A parsed JSON text, read as a flat object of keys and values.
	/// </summary>
	public class JSONObject
	{
		protected JsonElement m_Root;

		/// <summary>
		/// Parses _Text. _MaxDepth below 0 means no limit; _StoreExcessLevels and _Strict are kept
		/// for the callers and change nothing here.
		/// </summary>
		public static JSONObject Create(string _Text, int _MaxDepth, bool _StoreExcessLevels, bool _Strict) {
			JsonDocumentOptions options = new JsonDocumentOptions();
			options.AllowTrailingCommas = true;
			options.CommentHandling = JsonCommentHandling.Skip;
			if (_MaxDepth > 0) {
				options.MaxDepth = _MaxDepth;
			}
			JSONObject result = new JSONObject();
			result.m_Root = JsonDocument.Parse(_Text, options).RootElement;
			return result;
		}

		/// <summary>
		/// The object's keys with their values as text: strings as they are, other values as
		/// their JSON text.
		/// </summary>
		public Dictionary<string, string> ToDictionary() {
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (JsonProperty property in m_Root.EnumerateObject()) {
				result[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
			}
			return result;
		}
	}
}
