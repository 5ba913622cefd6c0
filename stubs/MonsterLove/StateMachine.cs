// Stand-in for MonsterLove.StateMachine: an enum state machine that binds <State>_Enter/_Update/_Exit methods by name, run by StateMachineRunner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MonsterLove.StateMachine
{
    public enum StateTransition
    {
        /// <summary>Waits for a running Exit/Enter coroutine to finish before the next change.</summary>
        Safe,
        /// <summary>Stops a running transition and changes at once.</summary>
        Overwrite
    }

    internal interface IStateMachine
    {
        MonoBehaviour Component { get; }
        bool IsInTransition { get; }
        void Update();
        void FixedUpdate();
        void LateUpdate();
    }

    public class StateMachine<T> : IStateMachine where T : struct, Enum
    {
        private class StateMapping
        {
            public T state;
            public MethodInfo enter;
            public MethodInfo update;
            public MethodInfo fixedUpdate;
            public MethodInfo lateUpdate;
            public MethodInfo exit;
        }

        private readonly MonoBehaviour component;
        private readonly Dictionary<T, StateMapping> stateLookup = new Dictionary<T, StateMapping>();
        private StateMapping currentState;
        private StateMapping lastState;
        private StateMapping queuedState;
        private bool isInTransition;
        private IEnumerator enterRoutine;
        private IEnumerator exitRoutine;
        private Coroutine transitionCoroutine;

        private StateMachine(MonoBehaviour component)
        {
            this.component = component;

            foreach (T value in Enum.GetValues(typeof(T)))
            {
                string name = value.ToString();
                StateMapping mapping = new StateMapping();
                mapping.state = value;
                mapping.enter = FindMethod(name + "_Enter");
                mapping.update = FindMethod(name + "_Update");
                mapping.fixedUpdate = FindMethod(name + "_FixedUpdate");
                mapping.lateUpdate = FindMethod(name + "_LateUpdate");
                mapping.exit = FindMethod(name + "_Exit");
                stateLookup[value] = mapping;
            }
        }

        /// <summary>
        /// Binds the component's state methods and adds (or reuses) a StateMachineRunner on its
        /// GameObject, which calls the current state's Update, FixedUpdate and LateUpdate.
        /// </summary>
        public static StateMachine<T> Initialize(MonoBehaviour component)
        {
            StateMachineRunner runner = component.GetComponent<StateMachineRunner>();
            if (runner == null)
                runner = component.gameObject.AddComponent<StateMachineRunner>();
            StateMachine<T> fsm = new StateMachine<T>(component);
            runner.Add(fsm);
            return fsm;
        }

        /// <summary>The current state; the enum's default before the first change.</summary>
        public T State
        {
            get { return currentState != null ? currentState.state : default(T); }
        }

        /// <summary>The state before the current one; the enum's default until there is one.</summary>
        public T LastState
        {
            get { return lastState != null ? lastState.state : default(T); }
        }

        public bool IsInTransition
        {
            get { return isInTransition; }
        }

        MonoBehaviour IStateMachine.Component
        {
            get { return component; }
        }

        public void ChangeState(T newState)
        {
            ChangeState(newState, StateTransition.Safe);
        }

        /// <summary>
        /// Runs the old state's Exit, then the new state's Enter. A change to the current state does
        /// nothing. An Exit or Enter that returns IEnumerator runs as a coroutine on the component;
        /// during it a Safe change is queued until it ends (the last one wins), an Overwrite change
        /// stops it and changes at once.
        /// </summary>
        public void ChangeState(T newState, StateTransition transition)
        {
            StateMapping nextState = stateLookup[newState];

            if (isInTransition)
            {
                if (transition == StateTransition.Safe)
                {
                    queuedState = nextState;
                    return;
                }
                StopTransition();
            }

            if (currentState == nextState)
                return;

            exitRoutine = null;
            enterRoutine = null;
            if (currentState != null && currentState.exit != null)
                exitRoutine = Invoke(currentState.exit) as IEnumerator;

            lastState = currentState;
            currentState = nextState;

            if (exitRoutine != null)
            {
                // The Enter waits for the Exit coroutine.
                isInTransition = true;
                transitionCoroutine = component.StartCoroutine(RunTransition());
                return;
            }

            EnterCurrent();
        }

        private void EnterCurrent()
        {
            if (currentState.enter != null)
                enterRoutine = Invoke(currentState.enter) as IEnumerator;

            if (enterRoutine != null)
            {
                isInTransition = true;
                transitionCoroutine = component.StartCoroutine(RunTransition());
            }
            else
            {
                FinishTransition();
            }
        }

        private IEnumerator RunTransition()
        {
            if (exitRoutine != null)
            {
                yield return component.StartCoroutine(exitRoutine);
                exitRoutine = null;
                if (currentState.enter != null)
                    enterRoutine = Invoke(currentState.enter) as IEnumerator;
            }
            if (enterRoutine != null)
            {
                yield return component.StartCoroutine(enterRoutine);
                enterRoutine = null;
            }
            transitionCoroutine = null;
            FinishTransition();
        }

        private void FinishTransition()
        {
            isInTransition = false;

            if (queuedState != null)
            {
                StateMapping queued = queuedState;
                queuedState = null;
                ChangeState(queued.state, StateTransition.Safe);
            }
        }

        private void StopTransition()
        {
            if (exitRoutine != null)
                component.StopCoroutine(exitRoutine);
            if (enterRoutine != null)
                component.StopCoroutine(enterRoutine);
            if (transitionCoroutine != null)
                component.StopCoroutine(transitionCoroutine);
            exitRoutine = null;
            enterRoutine = null;
            transitionCoroutine = null;
            queuedState = null;
            isInTransition = false;
        }

        void IStateMachine.Update()
        {
            if (currentState != null && currentState.update != null)
                Invoke(currentState.update);
        }

        void IStateMachine.FixedUpdate()
        {
            if (currentState != null && currentState.fixedUpdate != null)
                Invoke(currentState.fixedUpdate);
        }

        void IStateMachine.LateUpdate()
        {
            if (currentState != null && currentState.lateUpdate != null)
                Invoke(currentState.lateUpdate);
        }

        private object Invoke(MethodInfo method)
        {
            try
            {
                return method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                // Rethrow the state method's own exception, not the reflection wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// A parameterless instance method, public or private, declared on the component's class or
        /// any base class (the nearest one wins).
        /// </summary>
        private MethodInfo FindMethod(string name)
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                    return method;
            }
            return null;
        }
    }

    /// <summary>
    /// Added to the GameObject by StateMachine.Initialize; each frame it runs the current state's
    /// Update (and FixedUpdate, LateUpdate) of every machine whose component is enabled and not in
    /// a transition. Destroying it stops the state updates.
    /// </summary>
    public class StateMachineRunner : MonoBehaviour
    {
        private readonly List<IStateMachine> stateMachineList = new List<IStateMachine>();

        internal void Add(IStateMachine fsm)
        {
            stateMachineList.Add(fsm);
        }

        private bool ShouldRun(IStateMachine fsm)
        {
            MonoBehaviour owner = fsm.Component;
            return owner != null && owner.isActiveAndEnabled && !fsm.IsInTransition;
        }

        private void FixedUpdate()
        {
            foreach (IStateMachine fsm in stateMachineList.ToArray())
            {
                if (ShouldRun(fsm))
                    fsm.FixedUpdate();
            }
        }

        private void Update()
        {
            foreach (IStateMachine fsm in stateMachineList.ToArray())
            {
                if (ShouldRun(fsm))
                    fsm.Update();
            }
        }

        private void LateUpdate()
        {
            foreach (IStateMachine fsm in stateMachineList.ToArray())
            {
                if (ShouldRun(fsm))
                    fsm.LateUpdate();
            }
        }
    }
}
