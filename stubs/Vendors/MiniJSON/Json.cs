// Stand-in for MiniJSON (MiniJSON.Json): hands on to System.Text.Json. Deserialize gives Dictionary<string, object>,
// List<object>, string, long (integers), double (other numbers), bool or null, and null for text that is not JSON;
// Serialize writes dictionaries, lists, strings, chars, bools, numbers (invariant, round-trippable, floats with a decimal point; NaN and
// infinities, which JSON lacks, as strings), enums as numbers, other values as their ToString() text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        private static readonly JsonWriterOptions writerOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return toObject(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object toObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = toObject(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(toObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, writerOptions))
                {
                    write(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        // a real number always keeps a decimal point or exponent, so it reads back as a double, not as a long
        private static void writeReal(Utf8JsonWriter writer, string text)
        {
            // For 1f the "R" text is "1", and this writes "1.0"; MiniJSON writes "1", which its
            // own parser reads back as a long.
            writer.WriteRawValue(text.IndexOfAny(new[] { '.', 'E' }) < 0 ? text + ".0" : text);
        }

        private static void write(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
                case char character:
                    writer.WriteStringValue(character.ToString());
                    break;
                case bool flag:
                    writer.WriteBooleanValue(flag);
                    break;
                // Enums are written as their numeric value here; MiniJSON writes an enum as a
                // quoted string of its ToString() name.
                case Enum enumValue:
                    writer.WriteNumberValue(Convert.ToInt64(enumValue, CultureInfo.InvariantCulture));
                    break;
                case float single:
                    if (float.IsFinite(single)) writeReal(writer, single.ToString("R", CultureInfo.InvariantCulture));
                    else writer.WriteStringValue(single.ToString(CultureInfo.InvariantCulture));
                    break;
                case double real:
                    if (double.IsFinite(real)) writeReal(writer, real.ToString("R", CultureInfo.InvariantCulture));
                    else writer.WriteStringValue(real.ToString(CultureInfo.InvariantCulture));
                    break;
                case IDictionary dictionary:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        writer.WritePropertyName(entry.Key.ToString());
                        write(writer, entry.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case IList list:
                    writer.WriteStartArray();
                    foreach (object item in list)
                    {
                        write(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                case IConvertible number when number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.Decimal:
                    // A decimal is written here with all its digits; MiniJSON converts it to a
                    // double first.
                    writer.WriteNumberValue(number.ToDecimal(CultureInfo.InvariantCulture));
                    break;
                default:
                    writer.WriteStringValue(value.ToString());
                    break;
            }
        }
    }
}
