// Stand-in for Unity's StandaloneInputModule (UnityEngine.EventSystems), reading Rewired players: UI navigation, submit and cancel.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Sits on the EventSystem's object. Each frame it reads the Rewired players listed in playerIds
    // and sends the selected object OnMove (Selectable moves the selection along its Navigation),
    // OnSubmit (Button fires onClick) and OnCancel, while the event system sends navigation events.
    public class StandaloneInputModule : UIBehaviour
    {
        private const string HorizontalAction = "UIHorizontal";
        private const string VerticalAction = "UIVertical";
        private const string SubmitAction = "UISubmit";
        private const string CancelAction = "UICancel";
        private const float AxisThreshold = 0.5f;
        private const float RepeatDelay = 0.5f;
        private const float RepeatInterval = 0.1f;

        // Stand-in only: the ids of the Rewired players that drive the UI; the game's UIManager sets them.
        public List<int> playerIds = new List<int>();

        // Runtime state: Instantiate does not copy it.
        [System.NonSerialized]
        private MoveDirection m_HeldDirection = MoveDirection.None;

        [System.NonSerialized]
        private float m_NextMoveTime;

        [System.NonSerialized]
        private bool m_Activated;

        private void Update()
        {
            EventSystem eventSystem = GetComponent<EventSystem>();
            if (eventSystem == null || !eventSystem.isActiveAndEnabled || EventSystem.current != eventSystem)
            {
                return;
            }
            if (!m_Activated)
            {
                // Like Unity when the module becomes active: select the first object if nothing is.
                m_Activated = true;
                if (eventSystem.currentSelectedGameObject == null && eventSystem.firstSelectedGameObject != null)
                {
                    eventSystem.SetSelectedGameObject(eventSystem.firstSelectedGameObject);
                }
            }

            Vector2 move = Vector2.zero;
            bool submit = false;
            bool cancel = false;
            foreach (int id in playerIds)
            {
                Rewired.Player player = Rewired.ReInput.players.GetPlayer(id);
                if (player == null)
                {
                    continue;
                }
                move.x += player.GetAxis(HorizontalAction);
                move.y += player.GetAxis(VerticalAction);
                submit |= player.GetButtonDown(SubmitAction);
                cancel |= player.GetButtonDown(CancelAction);
            }

            bool sendMove = UpdateHeldDirection(move);
            if (!eventSystem.sendNavigationEvents)
            {
                return;
            }
            if (sendMove)
            {
                AxisEventData axisData = new AxisEventData(eventSystem);
                axisData.moveDir = m_HeldDirection;
                ExecuteEvents.Execute<IMoveHandler>(eventSystem.currentSelectedGameObject, h => h.OnMove(axisData));
            }
            if (submit)
            {
                BaseEventData data = new BaseEventData(eventSystem);
                ExecuteEvents.Execute<ISubmitHandler>(eventSystem.currentSelectedGameObject, h => h.OnSubmit(data));
            }
            if (cancel)
            {
                BaseEventData data = new BaseEventData(eventSystem);
                ExecuteEvents.Execute<ICancelHandler>(eventSystem.currentSelectedGameObject, h => h.OnCancel(data));
            }
        }

        // A move is due when the stick first passes the threshold in a direction, then after the
        // repeat delay and at every repeat interval while it is held there (unscaled time).
        private bool UpdateHeldDirection(Vector2 move)
        {
            MoveDirection direction = MoveDirection.None;
            if (Mathf.Abs(move.x) > AxisThreshold || Mathf.Abs(move.y) > AxisThreshold)
            {
                if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
                {
                    direction = move.x > 0f ? MoveDirection.Right : MoveDirection.Left;
                }
                else
                {
                    direction = move.y > 0f ? MoveDirection.Up : MoveDirection.Down;
                }
            }
            float now = Time.unscaledTime;
            if (direction == MoveDirection.None)
            {
                m_HeldDirection = MoveDirection.None;
                return false;
            }
            if (direction != m_HeldDirection)
            {
                m_HeldDirection = direction;
                m_NextMoveTime = now + RepeatDelay;
                return true;
            }
            if (now >= m_NextMoveTime)
            {
                m_NextMoveTime = now + RepeatInterval;
                return true;
            }
            return false;
        }
    }
}
