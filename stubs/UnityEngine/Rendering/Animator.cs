// Stand-in for Unity's Animator, RuntimeAnimatorController, AnimatorOverrideController and AnimatorUpdateMode
// (UnityEngine): parameters kept in dictionaries, no clips are played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        UnscaledTime = 2
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }

    public class Animator : Behaviour
    {
        [SerializeField]
        private RuntimeAnimatorController m_Controller;
        [SerializeField]
        private AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;

        // Runtime state, not copied by Instantiate.
        [NonSerialized]
        private float m_Speed = 1f;
        // Bools and triggers share one table, as a parameter has one type; with no state machine,
        // a trigger stays set until ResetTrigger.
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public AnimatorUpdateMode updateMode
        {
            get { return m_UpdateMode; }
            set { m_UpdateMode = value; }
        }

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public void SetTrigger(string name)
        {
            bools[name] = true;
        }

        public void ResetTrigger(string name)
        {
            bools[name] = false;
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetInteger(string name, int value)
        {
            ints[name] = value;
        }
    }
}
