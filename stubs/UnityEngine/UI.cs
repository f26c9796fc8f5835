// Stand-in for the Unity engine: uGUI widgets (UnityEngine.UI) and pointer events (UnityEngine.EventSystems).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	[RequireComponent(typeof(RectTransform))]
	public class UIBehaviour : MonoBehaviour { }

	public class PointerEventData
	{
		public Vector2 position { get; set; }
	}

	public class EventTrigger : MonoBehaviour
	{
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer))]
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
	}

	public class Text : Graphic { public string text = ""; }

	public class Image : Graphic
	{
		public Sprite sprite;
		float fill = 1;
		public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
	}

	public class RawImage : Graphic { public Rect uvRect = new Rect(0, 0, 1, 1); }

	public class Selectable : UIBehaviour { public bool interactable = true; }

	public class Button : Selectable { public UnityEvent onClick = new UnityEvent(); }

	public class Toggle : Selectable
	{
		bool on;
		public ToggleGroup group;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		public bool isOn
		{
			get => on;
			set
			{
				if (on == value) return;
				on = value;
				// Turning one toggle of a group on turns the others off.
				if (value && group)
					foreach (var other in group.transform.GetComponentsInChildren<Toggle>(true))
						if (other != this && other.group == group) other.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ToggleGroup : UIBehaviour { }

	/// <summary>
	/// The minimum is fixed at 0 here and no change event fires, unlike Unity's Slider, which has
	/// minValue and onValueChanged.
	/// </summary>
	public class Slider : Selectable
	{
		float v, max = 1;
		public float maxValue { get => max; set { max = value; v = Mathf.Clamp(v, 0, max); } }
		public float value { get => v; set => v = Mathf.Clamp(value, 0, max); }
	}

	public class InputField : Selectable
	{
		string t = "";
		public Text textComponent;
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();
		public string text
		{
			get => t;
			set
			{
				t = value ?? "";
				if (textComponent) textComponent.text = t;
			}
		}
	}

	public class GridLayoutGroup : UIBehaviour { public int constraintCount = 2; }

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which recomputes the layout at once.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
