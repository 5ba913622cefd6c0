// Stand-in for Rewired's controller maps (Rewired): ControllerMap, ActionElementMap, Pole, ControllerElementType.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Which half of an axis action an element drives: a key bound Positive pushes the axis to +1,
    /// Negative to -1.
    /// </summary>
    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public enum ControllerElementType
    {
        Button = 1
    }

    /// <summary>
    /// One binding in a map: an element of the controller (a keyboard key, or a joystick element
    /// numbered by elementIdentifierId) to an action.
    /// </summary>
    public class ActionElementMap
    {
        public int actionId;
        public KeyCode keyCode;
        public Pole axisContribution;
        public int elementIdentifierId;
        public ControllerElementType elementType = ControllerElementType.Button;
        public ControllerMap controllerMap { get; internal set; }
    }

    /// <summary>
    /// The bindings of one controller for one map category (Default, Keyboard One, Keyboard Two,
    /// UI), held by a player. Only enabled maps produce input.
    /// </summary>
    public class ControllerMap
    {
        public int categoryId { get; internal set; }
        public int layoutId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public bool enabled { get; set; }

        private readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        public IList<ActionElementMap> AllMaps
        {
            get { return elementMaps; }
        }

        internal ControllerMap(ControllerType controllerType, int controllerId, int categoryId, bool enabled)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
            this.enabled = enabled;
        }

        internal void Add(ActionElementMap map)
        {
            map.controllerMap = this;
            elementMaps.Add(map);
        }
    }
}
