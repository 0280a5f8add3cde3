// Stands in for the Unity engine: JsonUtility, handed on to System.Text.Json under Unity's rules.
using System;
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine {
	public static class JsonUtility {
		// Unity fills only public fields whose type it can serialize: never a property, never a dictionary
		// (nor an array of them), never a class or struct without [Serializable]. Unknown keys are skipped.
		static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			IncludeFields = true,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityRules } }
		};

		static void UnityRules(JsonTypeInfo info) {
			if (info.Kind != JsonTypeInfoKind.Object) return;
			for (int i = info.Properties.Count - 1; i >= 0; i--)
				if (!(info.Properties[i].AttributeProvider is FieldInfo) || !Serializable(info.Properties[i].PropertyType)) info.Properties.RemoveAt(i);
		}

		static bool Serializable(Type t) {
			if (t.IsArray) t = t.GetElementType();
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Namespace == "UnityEngine" || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(t));
		}

		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
	}
}
