// Stands in for the Unity engine: application, logging, animator, rigidbody, attributes, enums and analytics.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public static class Application {
		public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "UnityStandIn");
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit() { Debug.Log("Quit"); }
	}

	// Log lines go to standard error, so the host's standard output shows only the screen.
	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	// Parameter values are kept by name in parameters (a trigger is true until reset); state is the last state played.
	public class Animator : Behaviour {
		public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public string state { get; private set; }
		public float speed { get; set; } = 1;
		public void Play(string stateName) { state = stateName; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetTrigger(string name) { parameters[name] = true; }
		public void ResetTrigger(string name) { parameters[name] = false; }
	}

	public enum ForceMode { Acceleration = 5 }

	public class Rigidbody : Component {
		public Vector3 angularVelocity { get; set; }
		public float maxAngularVelocity { get; set; } = 7;
		// Acceleration: the torque, turned to world space, adds to the angular velocity over the frame.
		public void AddRelativeTorque(Vector3 torque, ForceMode mode) {
			Vector3 w = angularVelocity + transform.rotation * torque * Time.deltaTime;
			angularVelocity = w.magnitude > maxAngularVelocity ? w / w.magnitude * maxAngularVelocity : w;
		}
		// The physics step turns the body by its angular velocity (radians per second).
		internal void Step(float dt) {
			float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
			if (angle > 0) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity) * transform.rotation;
		}
	}

	public enum KeyCode { Escape = 27, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

	public sealed class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public class YieldInstruction { }
	public class AsyncOperation : YieldInstruction { }

	public sealed class Resources {
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}

	public class TextAsset : Object {
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public sealed class HideInInspector : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }
	public abstract class PropertyAttribute : Attribute {
		protected PropertyAttribute() { }
	}
}

namespace UnityEngine.Analytics {
	public enum AnalyticsResult { Ok }

	public static class Analytics {
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			Debug.Log("Analytics " + customEventName + " " + string.Join(", ", eventData));
			return AnalyticsResult.Ok;
		}
	}
}

// GlobalController imports these two namespaces but uses no type from them; a namespace is only
// visible through a public type in it, so each holds this one placeholder.
namespace UnityEngine.Events {
	public static class Placeholder { }
}

namespace UnityEngine.Purchasing {
	public static class Placeholder { }
}
