// Stand-in for Unity's UnityEvent and UnityAction (UnityEngine.Events): a list of listeners called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // The listeners stand in for the calls Unity keeps in the scene; the list is serialized so that
    // Instantiate copies it (a copied listener still targets the original object's method).
    [Serializable]
    public abstract class UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [SerializeField]
        private List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_Calls.Add(call);
        }

        public void Invoke()
        {
            // A copy, so a listener may add or remove listeners while the event runs.
            UnityAction[] calls = m_Calls.ToArray();
            for (int i = 0; i < calls.Length; i++)
            {
                calls[i]();
            }
        }
    }
}
