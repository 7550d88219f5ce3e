// Stands in for UnityEngine.UI: the components hold what is set on them; Button.onClick really calls its listeners.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        /// <summary>
        /// Both sizes are fixed at 0 in this stub, unlike Unity, which measures them from the
        /// text's layout.
        /// </summary>
        public float preferredWidth => 0;
        public float preferredHeight => 0;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// Setting isOn calls no listeners here, while Unity's Toggle invokes onValueChanged.
        /// </summary>
        public bool isOn { get; set; }
    }

    public class Scrollbar : Selectable
    {
        public float value { get; set; }
        public float size { get; set; }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public void StopMovement() { }
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible }

        public Constraint constraint { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }

    public class ContentSizeFitter : UIBehaviour { }

    public class GraphicRaycaster : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing in this stub; Unity queues the layout rebuild.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
