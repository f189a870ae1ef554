/*
 * Reflection finds each type's fields and properties marked Serialized, walking up its base
 * classes, and caches them as getter/setter pairs. serialize and deserialize loop over those
 * pairs, and serializeValue and deserializeValue recurse through nested objects, lists and
 * dictionaries. On the way back, a string standing for an object is not looked up at once: a
 * handler is queued on Deserializer.Instance to fill the member, list slot or dictionary entry
 * later, and the call returns the private deferred marker so the caller leaves that slot alone for
 * now. A static counter hands out numeric ids, and ids read back outside blueprints push it
 * forward. Two generic methods pass straight through to protobuf-net.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

///<summary>
///Turns ISerialized objects into the Dictionary&lt;string, object&gt; form MiniJSON writes (one object per line),
///based on their [Serialized] members, and back. References to other objects are written as their id.
///</summary>
public static class Serializer {

	/// <summary>
	/// One serialized field or property: the name it is stored under, its declared type,
	/// reflection-backed accessors, and flags taken from its attributes by getMembers. set stays
	/// null for a property with no setter at all, and deserialize then skips that member.
	/// </summary>
	private class Member {
		public string name;
		public Type type;
		public Func<object, object> get;
		public Action<object, object> set;
		public bool isReference;
		public bool dontInstantiateNew;
		public SerializationConstraintAttribute[] constraints;
	}

	/// <summary>
	/// Marker returned by deserializeValue when nothing should be assigned now: either a reference
	/// that a queued handler sets later, or a value that couldn't be read. It is only ever compared
	/// by reference.
	/// </summary>
	private static readonly object deferred = new object();
	/// <summary>
	/// Filled lazily by getMembers, with one list per concrete type.
	/// </summary>
	private static readonly Dictionary<Type, List<Member>> membersCache = new Dictionary<Type, List<Member>>();
	/// <summary>
	/// Highest id handed out or read back so far; ids are this number as a decimal string.
	/// </summary>
	private static long lastId;

	/// <summary>
	/// Increments before converting, so with nothing loaded the first id is "1".
	/// </summary>
	public static string nextId(ISerialized obj) {
		lastId++;
		return lastId.ToString(CultureInfo.InvariantCulture);
	}

	private static void reserveId(string id) {
		long number;
		// Ids that aren't plain integers are ignored; loading "42" while lastId is 7 raises it to
		// 42, so the next nextId returns "43".
		if (long.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number > lastId) {
			lastId = number;
		}
	}

	public static Dictionary<string, object> serialize(SerializationContext context, ISerialized obj) {
		Dictionary<string, object> values = new Dictionary<string, object>();
		values["@type"] = obj.getReferenceName();
		if (obj.canBeReferenced()) {
			values["@id"] = obj.getId();
		}
		foreach (Member member in getMembers(obj.GetType())) {
			object value = member.get(obj);
			bool skip = false;
			// A member is left out if any constraint rejects its value; every constraint is still
			// asked, because |= doesn't short-circuit.
			foreach (SerializationConstraintAttribute constraint in member.constraints) {
				skip |= !constraint.shouldSerialize(context, value);
			}
			if (!skip) {
				// isReference decides whether a nested ISerialized becomes its id or a full nested
				// dictionary.
				values[member.name] = serializeValue(context, value, member.isReference);
			}
		}
		obj.serialize(context, values);
		return values;
	}

	public static void deserialize(SerializationContext context, ISerialized obj, Dictionary<string, object> values) {
		object id;
		if (values.TryGetValue("@id", out id) && id is string) {
			// Registered before the members are read, so references to this object queued during
			// its own load can resolve; members absent from values keep their current value.
			Deserializer.Instance.registerReference((string)id, obj);
			// blueprints can be built several times, so their objects get fresh ids
			if (!context.isContext(SerializationContext.Context.Blueprint)) {
				obj.setId((string)id);
				// Keeps later nextId calls from handing out an id that a loaded object already
				// uses.
				reserveId((string)id);
			}
		}
		foreach (Member member in getMembers(obj.GetType())) {
			object raw;
			if (member.set == null || !values.TryGetValue(member.name, out raw)) {
				continue;
			}
			// The lambda captures this copy, so the queued setter stays bound to this member.
			Member m = member;
			// The current value is passed so a DontInstantiateNewWhenDeserializing member, or one
			// whose type lacks a parameterless constructor, is filled in place rather than
			// replaced.
			object value = deserializeValue(context, raw, member.type, member.get(obj), member.dontInstantiateNew, v => m.set(obj, v));
			// For a deferred result the queued handler assigns the member; if the reference never
			// resolves, the member keeps what it had.
			if (value != deferred) {
				member.set(obj, value);
			}
		}
		// Set before the object's own deserialize hook runs, when all members except pending
		// references already hold their loaded values.
		obj.setIsDeserialized(true);
		obj.deserialize(context, values);
	}

	public static ISerialized instantiateMonoBehaviour(SerializationContext context, Dictionary<string, object> values) {
		// Only clones the prefab named by "@type"; no member values are read here.
		string referenceName = (string)values["@type"];
		SerializedMonoBehaviour prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab(referenceName);
		if (prefab == null) {
			Debug.LogWarning("Can't instantiate \"" + referenceName + "\": no such object");
			return null;
		}
		SerializedMonoBehaviour instance = UnityEngine.Object.Instantiate(prefab);
		// Only savegame loads register the clone with the running game.
		if (context.isContext(SerializationContext.Context.Savegame) && GameController.Instance != null) {
			GameController.Instance.addSerializedObject(instance);
		}
		return instance;
	}

	/// <summary>
	/// Four doubles in the order r, g, b, a.
	/// </summary>
	public static object makeSerializable(Color color) {
		return new List<object> { (double)color.r, (double)color.g, (double)color.b, (double)color.a };
	}

	public static Color deserializeColor(object value) {
		float[] c = toFloats(value);
		// Accepts three or four numbers; with three, alpha is 1, so [1, 0, 0] gives opaque red.
		return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
	}

	// protobuf-net, for the callers that import ProtoBuf and reach this class by its short name
	public static void Serialize<T>(Stream destination, T instance) {
		ProtoBuf.Serializer.Serialize(destination, instance);
	}

	public static T Deserialize<T>(Stream source) {
		return ProtoBuf.Serializer.Deserialize<T>(source);
	}

	/// <summary>
	/// Maps a value to what MiniJSON can write. Floating types are checked before IsPrimitive,
	/// which would otherwise turn 1.5f into the long 2. Values matching no case log a warning and
	/// become null.
	/// </summary>
	private static object serializeValue(SerializationContext context, object value, bool asReference) {
		if (value == null || value is string || value is bool) {
			return value;
		}
		if (value is Enum) {
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}
		if (value is float || value is double || value is decimal) {
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}
		if (value.GetType().IsPrimitive) {
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}
		if (value is Vector2) {
			Vector2 v = (Vector2)value;
			return new List<object> { (double)v.x, (double)v.y };
		}
		if (value is Vector3) {
			Vector3 v = (Vector3)value;
			return new List<object> { (double)v.x, (double)v.y, (double)v.z };
		}
		if (value is Vector4) {
			Vector4 v = (Vector4)value;
			return new List<object> { (double)v.x, (double)v.y, (double)v.z, (double)v.w };
		}
		if (value is Quaternion) {
			Quaternion q = (Quaternion)value;
			return new List<object> { (double)q.x, (double)q.y, (double)q.z, (double)q.w };
		}
		if (value is Color) {
			return makeSerializable((Color)value);
		}
		// Always written as its id, even when asReference is false.
		if (value is SerializedMonoBehaviour) {
			// an object that isn't saved can't be referenced
			return ((SerializedMonoBehaviour)value).canBeSerialized() ? ((SerializedMonoBehaviour)value).getId() : null;
		}
		if (value is ISerialized) {
			ISerialized serialized = (ISerialized)value;
			// A value meant as a reference but unable to be referenced is written out whole
			// instead.
			if (asReference && serialized.canBeReferenced()) {
				return serialized.getId();
			}
			return serialize(context, serialized);
		}
		if (value is NameReferenceableEntity) {
			// Written by reference name; deserializeValue looks it up again through resolveNamed.
			return ((NameReferenceableEntity)value).getReferenceName();
		}
		if (value is IDictionary) {
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in (IDictionary)value) {
				// Keys must be strings, so an enum key worth 2 becomes "2", which deserializeValue
				// parses back with long.Parse.
				dictionary[Convert.ToString(entry.Key is Enum ? Convert.ToInt64(entry.Key) : entry.Key, CultureInfo.InvariantCulture)] = serializeValue(context, entry.Value, asReference);
			}
			return dictionary;
		}
		if (value is IEnumerable) {
			List<object> list = new List<object>();
			foreach (object element in (IEnumerable)value) {
				// Unsaved behaviours are dropped from the list entirely rather than leaving a
				// null.
				if (!(element is SerializedMonoBehaviour) || ((SerializedMonoBehaviour)element).canBeSerialized()) {
					list.Add(serializeValue(context, element, asReference));
				}
			}
			return list;
		}
		Debug.LogWarning("Can't serialize value of type " + value.GetType());
		return null;
	}

	/// <summary>
	/// Works from the declared type rather than from what raw holds. It returns deferred when the
	/// caller must not assign, and lateSet is how a pending reference reaches its slot later.
	/// </summary>
	private static object deserializeValue(SerializationContext context, object raw, Type type, object existing, bool dontInstantiateNew, Action<object> lateSet) {
		if (raw == null) {
			// A null value resets value types to their default, such as 0 for an int.
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
		if (type == typeof(object)) {
			return raw;
		}
		if (type == typeof(string)) {
			return Convert.ToString(raw, CultureInfo.InvariantCulture);
		}
		Type nullable = Nullable.GetUnderlyingType(type);
		if (nullable != null) {
			// From here on an int? member is read as an int.
			type = nullable;
		}
		if (type.IsEnum) {
			// Accepts either the number serializeValue writes or an enum member's name.
			return raw is string ? Enum.Parse(type, (string)raw) : Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
		}
		if (type.IsPrimitive || type == typeof(decimal)) {
			// Converts whatever numeric type the parser produced; for example, the double 2.5
			// becomes 2.5f for a float member.
			return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
		}
		if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color)) {
			float[] c = toFloats(raw);
			if (type == typeof(Vector2)) return new Vector2(c[0], c[1]);
			if (type == typeof(Vector3)) return new Vector3(c[0], c[1], c[2]);
			if (type == typeof(Vector4)) return new Vector4(c[0], c[1], c[2], c[3]);
			if (type == typeof(Quaternion)) return new Quaternion(c[0], c[1], c[2], c[3]);
			return deserializeColor(raw);
		}
		// Any string read for an interface-typed member is also treated as an id. The handler runs
		// after the whole load, so the target may appear later in the data; a target that is
		// missing or of the wrong type never reaches lateSet.
		if (raw is string && (typeof(ISerialized).IsAssignableFrom(type) || type.IsInterface || typeof(SerializedMonoBehaviour).IsAssignableFrom(type))) {
			string id = (string)raw;
			Deserializer.Instance.addAfterDeserializationHandler(() => {
				object target = Deserializer.Instance.resolveReference<object>(id);
				if (target != null && type.IsInstanceOfType(target)) {
					lateSet(target);
				}
			});
			return deferred;
		}
		if (raw is string && typeof(NameReferenceableEntity).IsAssignableFrom(type)) {
			return resolveNamed((string)raw, type);
		}
		// Nested objects written out whole; "@type" may choose a subclass of the declared type,
		// and a name that isn't found or doesn't fit falls back to the declared type.
		if (raw is Dictionary<string, object> && typeof(ISerialized).IsAssignableFrom(type) && !typeof(UnityEngine.Object).IsAssignableFrom(type)) {
			Dictionary<string, object> values = (Dictionary<string, object>)raw;
			ISerialized obj = dontInstantiateNew ? existing as ISerialized : null;
			if (obj == null) {
				Type concreteType = type;
				object typeName;
				if (values.TryGetValue("@type", out typeName) && typeName is string) {
					Type named = findType((string)typeName);
					if (named != null && type.IsAssignableFrom(named)) {
						concreteType = named;
					}
				}
				bool hasDefaultConstructor = concreteType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
				// Without a parameterless constructor, the member's existing object is reused if
				// it has one.
				obj = hasDefaultConstructor ? (ISerialized)Activator.CreateInstance(concreteType, true) : existing as ISerialized;
				if (obj == null) {
					Debug.LogWarning("Can't deserialize " + concreteType + ": no parameterless constructor");
					return deferred;
				}
			}
			deserialize(context, obj, values);
			return obj;
		}
		if (raw is Dictionary<string, object> && typeof(IDictionary).IsAssignableFrom(type)) {
			// Non-generic dictionaries are treated as string to object.
			Type[] args = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(string), typeof(object) };
			// An interface type is created as a Dictionary<,> with the same type arguments.
			IDictionary dictionary = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(args) : type);
			foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)raw) {
				object key = args[0].IsEnum ? Enum.ToObject(args[0], long.Parse(entry.Key, CultureInfo.InvariantCulture)) : Convert.ChangeType(entry.Key, args[0], CultureInfo.InvariantCulture);
				object value = deserializeValue(context, entry.Value, args[1], null, false, v => dictionary[key] = v);
				// A pending reference stores null now so the key exists; lateSet overwrites it
				// once the reference resolves.
				dictionary[key] = value == deferred ? null : value;
			}
			return dictionary;
		}
		if (raw is List<object>) {
			List<object> rawList = (List<object>)raw;
			// Arrays are created at full length up front; other lists get one placeholder per
			// element, so indices match rawList and lateSet can write by index.
			Type elementType = type.IsArray ? type.GetElementType() : (type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object));
			IList list = type.IsArray ? (IList)Array.CreateInstance(elementType, rawList.Count)
				: (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type);
			// isSet[i] becomes true once element i holds a value, either now or from a resolved
			// reference.
			bool[] isSet = new bool[rawList.Count];
			for (int i = 0; i < rawList.Count; i++) {
				int index = i;
				if (!type.IsArray) {
					list.Add(elementType.IsValueType ? Activator.CreateInstance(elementType) : null);
				}
				object element = deserializeValue(context, rawList[i], elementType, null, false, v => { list[index] = v; isSet[index] = true; });
				if (element != deferred) {
					list[i] = element;
					isSet[i] = true;
				}
			}
			// Arrays keep unresolved slots at their default value, because their length is fixed.
			if (!type.IsArray && Array.IndexOf(isSet, false) >= 0) {
				// runs after the references of the elements are resolved: an element that resolved to nothing leaves no gap
				Deserializer.Instance.addAfterDeserializationHandler(() => {
					// Removes from the back so earlier indices still line up with isSet; with
					// slots 1 and 3 unset, 3 goes first, then 1.
					for (int i = rawList.Count - 1; i >= 0; i--) {
						if (!isSet[i]) {
							list.RemoveAt(i);
						}
					}
				});
			}
			return list;
		}
		Debug.LogWarning("Can't deserialize value of type " + type + " from " + raw);
		return deferred;
	}

	private static object resolveNamed(string referenceName, Type type) {
		ReferenceableScriptableObject obj = ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<ReferenceableScriptableObject>(referenceName);
		// A name matching an asset of another type gives null.
		return obj != null && type.IsInstanceOfType(obj) ? obj : null;
	}

	private static Type findType(string typeName) {
		// Accepts an assembly-qualified name or a full name from this class's assembly; returns
		// null if neither lookup finds it.
		Type type = Type.GetType(typeName);
		if (type == null) {
			type = typeof(Serializer).Assembly.GetType(typeName);
		}
		return type;
	}

	private static float[] toFloats(object raw) {
		// Expects a list of numbers, the shape arrays have after parsing.
		List<object> list = (List<object>)raw;
		float[] result = new float[list.Count];
		for (int i = 0; i < list.Count; i++) {
			result[i] = Convert.ToSingle(list[i], CultureInfo.InvariantCulture);
		}
		return result;
	}

	/// <summary>
	/// Walks from the type up through its base classes, taking only members declared at each level.
	/// Because the first name seen wins, a derived member hides a base member saved under the same
	/// name. The attribute's name, if set, replaces the member name.
	/// </summary>
	private static List<Member> getMembers(Type type) {
		List<Member> members;
		if (membersCache.TryGetValue(type, out members)) {
			return members;
		}
		members = new List<Member>();
		HashSet<string> seen = new HashSet<string>();
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
			foreach (MemberInfo info in t.GetMembers(flags)) {
				Serialized attribute = (Serialized)Attribute.GetCustomAttribute(info, typeof(Serialized), false);
				if (attribute == null || !(info is FieldInfo || info is PropertyInfo)) {
					continue;
				}
				Member member = new Member();
				member.name = string.IsNullOrEmpty(attribute.name) ? info.Name : attribute.name;
				if (!seen.Add(member.name)) {
					continue;
				}
				member.isReference = attribute is SerializedReference;
				member.dontInstantiateNew = Attribute.IsDefined(info, typeof(DontInstantiateNewWhenDeserializing));
				member.constraints = (SerializationConstraintAttribute[])Attribute.GetCustomAttributes(info, typeof(SerializationConstraintAttribute), false);
				FieldInfo field = info as FieldInfo;
				if (field != null) {
					member.type = field.FieldType;
					member.get = field.GetValue;
					member.set = field.SetValue;
				} else {
					PropertyInfo property = (PropertyInfo)info;
					// GetSetMethod(true) also returns private setters, so a property with a
					// private set can still be read back.
					MethodInfo setter = property.GetSetMethod(true);
					member.type = property.PropertyType;
					member.get = o => property.GetValue(o, null);
					if (setter != null) {
						member.set = (o, v) => property.SetValue(o, v, null);
					}
				}
				members.Add(member);
			}
		}
		membersCache[type] = members;
		return members;
	}
}
