// Stand-in for Unity's event data, handler interfaces and MoveDirection (UnityEngine.EventSystems), and the dispatch to a GameObject's handlers.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        // Setting it selects the object through the event system (how navigation moves the selection).
        public GameObject selectedObject
        {
            get { return m_EventSystem.currentSelectedGameObject; }
            set { m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir;

        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ICancelHandler : IEventSystemHandler
    {
        void OnCancel(BaseEventData eventData);
    }

    public interface IMoveHandler : IEventSystemHandler
    {
        void OnMove(AxisEventData eventData);
    }

    internal static class ExecuteEvents
    {
        // Calls handler on every component of go that implements T, as Unity does: nothing when go
        // is missing or inactive, and disabled behaviours are left out. Returns whether any got it.
        public static bool Execute<T>(GameObject go, Action<T> handler) where T : class, IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            List<T> handlers = new List<T>();
            foreach (T candidate in go.GetComponentsInChildren<T>(false))
            {
                Component component = candidate as Component;
                if (component == null || component.gameObject != go)
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                handlers.Add(candidate);
            }
            foreach (T target in handlers)
            {
                handler(target);
            }
            return handlers.Count > 0;
        }
    }
}
