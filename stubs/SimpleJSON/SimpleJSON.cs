// Stand-in for the SimpleJSON library (JSON.Parse, JSONNode, JSONArray): the parsing is handed to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return new JSONNode(JsonDocument.Parse(aJSON).RootElement);
		}
	}

	// A node of the document; a missing key or index reads as an empty node (default element).
	public class JSONNode
	{
		protected JsonElement element;

		public JSONNode(JsonElement element)
		{
			this.element = element;
		}

		public JSONNode this[string aKey]
		{
			get
			{
				JsonElement child = default;
				if (element.ValueKind == JsonValueKind.Object)
					element.TryGetProperty(aKey, out child);
				return new JSONNode(child);
			}
		}

		public JSONNode this[int aIndex]
		{
			get
			{
				if (element.ValueKind == JsonValueKind.Array && aIndex >= 0 && aIndex < element.GetArrayLength())
					return new JSONNode(element[aIndex]);
				return new JSONNode(default);
			}
		}

		public string Value
		{
			get
			{
				switch (element.ValueKind)
				{
					case JsonValueKind.String:
						return element.GetString();
					case JsonValueKind.Number:
					case JsonValueKind.True:
					case JsonValueKind.False:
						return element.GetRawText();
				}
				return "";
			}
		}

		public int AsInt
		{
			get { return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0; }
		}

		public float AsFloat
		{
			get { return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0; }
		}

		public double AsDouble
		{
			get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0; }
		}

		public bool AsBool
		{
			get { return bool.TryParse(Value, out bool v) ? v : Value != ""; }
		}

		/// <summary>
		/// Never null here: any node, array or not, is wrapped as a JSONArray, whereas SimpleJSON's
		/// AsArray gives null for a node that is not an array.
		/// </summary>
		public JSONArray AsArray
		{
			get { return new JSONArray(element); }
		}

		public int Count
		{
			get
			{
				if (element.ValueKind == JsonValueKind.Array)
					return element.GetArrayLength();
				int count = 0;
				foreach (string key in Keys)
					count++;
				return count;
			}
		}

		public IEnumerable<string> Keys
		{
			get
			{
				if (element.ValueKind == JsonValueKind.Object)
					foreach (JsonProperty property in element.EnumerateObject())
						yield return property.Name;
			}
		}
	}

	public class JSONArray : JSONNode
	{
		public JSONArray(JsonElement element) : base(element)
		{
		}
	}
}
