// Stands in for the Unity engine: canvases and the uGUI and event system types (stored values, nothing drawn).
namespace UnityEngine {
	public sealed class Canvas : Behaviour {
		public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
		public float planeDistance { get; set; } = 100;
		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour { }

	// Nothing here raycasts the UI: the pointer is never over a UI object.
	public class EventSystem : UIBehaviour {
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
		public bool IsPointerOverGameObject() => false;
		void OnEnable() => current = this;
	}
}

namespace UnityEngine.UI {
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour {
		public virtual Color color { get; set; } = Color.white;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic {
		public virtual string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
	}

	public class Image : MaskableGraphic {
		public Sprite sprite { get; set; }
	}

	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable { }
}
