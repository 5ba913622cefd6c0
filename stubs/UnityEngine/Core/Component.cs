// Stand-in for Unity's Component and Behaviour (UnityEngine): owner object, GetComponent family, enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        // True while the component is enabled and its object active in hierarchy (OnStubEnable sent).
        [NonSerialized] internal bool m_EnabledActive;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.m_Transform; }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.tag == tag;
        }

        // Called by the core when the component becomes enabled and active in hierarchy.
        protected internal virtual void OnStubEnable()
        {
        }

        // Called by the core when the component stops being enabled and active in hierarchy.
        protected internal virtual void OnStubDisable()
        {
        }

        // Called by the core when the component is destroyed (after OnStubDisable).
        protected internal virtual void OnStubDestroy()
        {
        }

        // Whether the component counts as enabled (Behaviour overrides).
        internal virtual bool IsEnabledFlag
        {
            get { return true; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(transform, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(transform, includeInactive, list, false);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            Collect(transform, false, results, false);
        }

        public T GetComponentInParent<T>()
        {
            Transform t = transform;
            while ((object)t != null)
            {
                if (t.m_GameObject.activeInHierarchy)
                {
                    T found = t.m_GameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
                t = t.m_Parent;
            }
            return default(T);
        }

        // GetComponentInChildren always searches the object it is called on; the rest skip inactive objects unless asked.
        static bool Collect<T>(Transform t, bool includeInactive, List<T> list, bool firstOnly, bool root = true)
        {
            GameObject go = t.m_GameObject;
            if (!includeInactive && !(root && firstOnly) && !go.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in go.m_Components)
            {
                if (c is T)
                {
                    list.Add((T)(object)c);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                if (Collect(child, includeInactive, list, firstOnly, false) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (!m_Destroyed && (object)m_GameObject != null)
                {
                    Engine.UpdateEnabledState(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_EnabledActive; }
        }

        internal override bool IsEnabledFlag
        {
            get { return m_Enabled; }
        }
    }
}
