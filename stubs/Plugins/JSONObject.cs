// Stand-in for JSONObject, the JSON library for Unity that the game's scripts read service answers with.
// Parsing and printing are handed to System.Text.Json; this class only keeps the tree the way the
// scripts read it. An absent key gives null, as in the library (the web service sends every key the
// client reads, with JSON null where it has no value). Scalars read plainly across types: .str of a
// number gives its text, .n/.f of a numeric string give its value, .n of a bool gives 1 or 0, .b of a
// number is true when it is not 0.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	private string text;
	private double number;
	private bool flag;

	/// <summary>Parses JSON text. Empty text gives a NULL object; with strict only an object or an array is accepted.</summary>
	public JSONObject(string str, bool strict)
	{
		if (string.IsNullOrWhiteSpace(str))
		{
			if (strict)
				throw new JsonException("Empty JSON text.");
			type = Type.NULL;
			return;
		}
		using (JsonDocument document = JsonDocument.Parse(str))
		{
			JsonValueKind kind = document.RootElement.ValueKind;
			if (strict && kind != JsonValueKind.Object && kind != JsonValueKind.Array)
				throw new JsonException("JSON text is not an object or an array.");
			Load(document.RootElement);
		}
	}

	private JSONObject(JsonElement element)
	{
		Load(element);
	}

	private JSONObject(Type type, string text)
	{
		this.type = type;
		this.text = text;
	}

	private void Load(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				list = new List<JSONObject>();
				keys = new List<string>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					keys.Add(property.Name);
					list.Add(new JSONObject(property.Value));
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				list = new List<JSONObject>();
				foreach (JsonElement item in element.EnumerateArray())
					list.Add(new JSONObject(item));
				break;
			case JsonValueKind.String:
				type = Type.STRING;
				text = element.GetString();
				break;
			case JsonValueKind.Number:
				type = Type.NUMBER;
				number = element.GetDouble();
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				type = Type.BOOL;
				flag = element.GetBoolean();
				break;
			default:
				type = Type.NULL;
				break;
		}
	}

	public Type type { get; private set; }

	/// <summary>The children of an object (in key order) or an array; null for a scalar.</summary>
	public List<JSONObject> list { get; private set; }

	/// <summary>The keys of an object, matching list by index; null otherwise.</summary>
	public List<string> keys { get; private set; }

	public string str
	{
		get
		{
			if (type == Type.STRING)
				return text;
			if (type == Type.NUMBER)
				return number.ToString("R", CultureInfo.InvariantCulture);
			return null;
		}
	}

	public float n
	{
		get
		{
			switch (type)
			{
				case Type.NUMBER:
					return (float)number;
				case Type.BOOL:
					return flag ? 1f : 0f;
				case Type.STRING:
					float value;
					return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
				default:
					return 0f;
			}
		}
	}

	public float f
	{
		get { return n; }
	}

	public bool b
	{
		get
		{
			if (type == Type.BOOL)
				return flag;
			if (type == Type.NUMBER)
				return number != 0;
			return false;
		}
	}

	public int Count
	{
		get { return list == null ? 0 : list.Count; }
	}

	public bool IsArray
	{
		get { return type == Type.ARRAY; }
	}

	public bool IsNull
	{
		get { return type == Type.NULL; }
	}

	public JSONObject this[int index]
	{
		get { return list == null ? null : list[index]; }
	}

	/// <summary>The value under a key of an object; null when the key is absent or this is no object.</summary>
	public JSONObject this[string key]
	{
		get
		{
			if (type != Type.OBJECT)
				return null;
			int index = keys.IndexOf(key);
			return index < 0 ? null : list[index];
		}
	}

	public bool HasField(string key)
	{
		return type == Type.OBJECT && keys.Contains(key);
	}

	/// <summary>Sets a string field (null gives a JSON null); a NULL object becomes an object first.</summary>
	public void AddField(string key, string value)
	{
		if (type == Type.NULL)
		{
			type = Type.OBJECT;
			list = new List<JSONObject>();
			keys = new List<string>();
		}
		JSONObject child = value == null ? new JSONObject(Type.NULL, null) : new JSONObject(Type.STRING, value);
		int index = keys.IndexOf(key);
		if (index < 0)
		{
			keys.Add(key);
			list.Add(child);
		}
		else
		{
			list[index] = child;
		}
	}

	/// <summary>Compact JSON text.</summary>
	public override string ToString()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
				Write(writer);
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	private void Write(Utf8JsonWriter writer)
	{
		switch (type)
		{
			case Type.OBJECT:
				writer.WriteStartObject();
				for (int i = 0; i < list.Count; i++)
				{
					writer.WritePropertyName(keys[i]);
					list[i].Write(writer);
				}
				writer.WriteEndObject();
				break;
			case Type.ARRAY:
				writer.WriteStartArray();
				foreach (JSONObject item in list)
					item.Write(writer);
				writer.WriteEndArray();
				break;
			case Type.STRING:
				writer.WriteStringValue(text);
				break;
			case Type.NUMBER:
				writer.WriteNumberValue(number);
				break;
			case Type.BOOL:
				writer.WriteBooleanValue(flag);
				break;
			default:
				writer.WriteNullValue();
				break;
		}
	}
}
