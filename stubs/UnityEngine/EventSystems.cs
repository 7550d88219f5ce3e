// Stands in for UnityEngine.EventSystems: the pointer handler interfaces and event data; no pointer is ever over anything.
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current => Engine.behaviours.OfType<EventSystem>().FirstOrDefault(e => e && e.isActiveAndEnabled);

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }

    public class BaseEventData
    {
        public GameObject selectedObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// PointerEventData carries only these three members here; Unity's class also holds the
        /// pointer's position, button, id and other pointer state.
        /// </summary>
        public GameObject rawPointerPress { get; set; }
        public Vector2 delta { get; set; }
        public bool eligibleForClick { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}
