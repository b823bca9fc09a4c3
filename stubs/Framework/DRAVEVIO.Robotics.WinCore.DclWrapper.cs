// Stand-in for the robot controller: one simulated controller shared by every Controller object. It starts from
// CONTROLLER_MODE, CONTROLLER_STATE and CONTROLLER_OPTIONS (comma-separated); the static setters change it and
// raise the change events on every live Controller.
namespace DRAVEVIO.Robotics.WinCore.DclWrapper
{
    using System;
    using System.Collections.Generic;

    public class DclBase : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public class Controller : DclBase
    {
        private static readonly List<Controller> _live = new List<Controller>();
        private static OperatingModeType _operatingMode = Read("CONTROLLER_MODE", OperatingModeType.ManualReducedSpeed);
        private static StateType _state = Read("CONTROLLER_STATE", StateType.MotorsOn);
        private static string[] _options = (Environment.GetEnvironmentVariable("CONTROLLER_OPTIONS") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        public Controller()
        {
            lock (_live)
            {
                _live.Add(this);
            }
        }

        public enum OperatingModeType { ManualReducedSpeed, ManualFullSpeed, Auto };

        public enum StateType { MotorsOff, MotorsOn, SystemFailure };

        public event EventHandler<StateTypeArgs> StateChange;

        public event EventHandler<OperatingModeTypeArgs> OperatingModeChange;

        public OperatingModeType OperatingMode
        {
            get { return _operatingMode; }
        }

        public StateType State
        {
            get { return _state; }
        }

        public bool IsOptionPresent(string name)
        {
            return Array.IndexOf(_options, name) >= 0;
        }

        public static void SetOperatingMode(OperatingModeType operatingMode)
        {
            _operatingMode = operatingMode;
            foreach (Controller controller in Live())
            {
                controller.OperatingModeChange?.Invoke(controller, new OperatingModeTypeArgs(operatingMode));
            }
        }

        public static void SetState(StateType state)
        {
            _state = state;
            foreach (Controller controller in Live())
            {
                controller.StateChange?.Invoke(controller, new StateTypeArgs(state));
            }
        }

        public static void SetOptions(params string[] options)
        {
            _options = options;
        }

        public override void Dispose()
        {
            lock (_live)
            {
                _live.Remove(this);
            }
        }

        private static Controller[] Live()
        {
            lock (_live)
            {
                return _live.ToArray();
            }
        }

        private static T Read<T>(string name, T otherwise)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? otherwise : (T)Enum.Parse(typeof(T), value, true);
        }

        public class StateTypeArgs : EventArgs
        {
            public StateTypeArgs(StateType state)
            {
                State = state;
            }

            public StateType State { get; }
        }

        public class OperatingModeTypeArgs : EventArgs
        {
            public OperatingModeTypeArgs(OperatingModeType operatingMode)
            {
                OperatingMode = operatingMode;
            }

            public OperatingModeType OperatingMode { get; }
        }
    }
}
