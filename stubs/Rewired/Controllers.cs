// Stand-in for Rewired's controllers (Rewired): Controller, Joystick with vibration, controller templates, connection event args.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Joystick = 2
    }

    public abstract class Controller
    {
        public int id { get; internal set; }
        public string hardwareName { get; internal set; }
        public ControllerType type { get; internal set; }
        public Guid hardwareTypeGuid { get; internal set; }

        internal readonly List<IControllerTemplate> templates = new List<IControllerTemplate>();

        public int templateCount
        {
            get { return templates.Count; }
        }

        public IList<IControllerTemplate> Templates
        {
            get { return templates.AsReadOnly(); }
        }
    }

    /// <summary>
    /// A gamepad connected through Rewired.InputDevice. Its elements are numbered by action: the
    /// element bound to an action has elementIdentifierId equal to the action id.
    /// </summary>
    public sealed class Joystick : Controller
    {
        /// <summary>
        /// Stand-in only: the hardware GUID of every stand-in gamepad (a glyph table lists it to
        /// show that gamepad's glyphs).
        /// </summary>
        public static readonly Guid StandInHardwareGuid = new Guid("5a1e3c2b-0000-4000-8000-000000000001");

        public bool supportsVibration { get; internal set; }
        public float vibrationLeftMotor { get; private set; }
        public float vibrationRightMotor { get; private set; }

        internal Joystick(int id)
        {
            this.id = id;
            hardwareName = "Stand-in Gamepad";
            type = ControllerType.Joystick;
            hardwareTypeGuid = StandInHardwareGuid;
            supportsVibration = true;
            templates.Add(new GamepadTemplate());
        }

        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            if (!supportsVibration) return;
            vibrationLeftMotor = Math.Clamp(leftMotorLevel, 0f, 1f);
            vibrationRightMotor = Math.Clamp(rightMotorLevel, 0f, 1f);
        }
    }

    public interface IControllerTemplateElement
    {
        int id { get; }
    }

    public struct ControllerTemplateElementTarget
    {
        public IControllerTemplateElement element;
    }

    /// <summary>
    /// A standard layout that a joystick's elements are matched to, for glyphs of unknown hardware.
    /// </summary>
    public interface IControllerTemplate
    {
        Guid typeGuid { get; }

        /// <summary>
        /// Adds the template elements that the element map's joystick element corresponds to, and
        /// returns how many were added.
        /// </summary>
        int GetElementTargets(ActionElementMap actionElementMap, IList<ControllerTemplateElementTarget> results);
    }

    /// <summary>
    /// The stand-in gamepad's template: its elements carry the same ids as the gamepad's.
    /// </summary>
    internal sealed class GamepadTemplate : IControllerTemplate
    {
        private sealed class Element : IControllerTemplateElement
        {
            public int id { get; set; }
        }

        public static readonly Guid Guid = new Guid("5a1e3c2b-0000-4000-8000-000000000002");

        public Guid typeGuid
        {
            get { return Guid; }
        }

        public int GetElementTargets(ActionElementMap actionElementMap, IList<ControllerTemplateElementTarget> results)
        {
            if (actionElementMap == null || actionElementMap.controllerMap == null
                || actionElementMap.controllerMap.controllerType != ControllerType.Joystick)
            {
                return 0;
            }
            results.Add(new ControllerTemplateElementTarget { element = new Element { id = actionElementMap.elementIdentifierId } });
            return 1;
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public Controller controller { get; private set; }

        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
        }
    }
}
