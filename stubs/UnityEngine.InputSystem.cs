// A plain stand-in for Unity's Input System package (namespace UnityEngine.InputSystem): the host
// holds an action's value or presses it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
    }

    public class InputActionAsset
    {
        private readonly Dictionary<string, InputAction> actions;

        public InputActionAsset(params string[] actionNames)
        {
            actions = actionNames.ToDictionary(name => name, _ => new InputAction());
        }

        public InputAction this[string actionName] => actions[actionName];
    }

    public class InputAction
    {
        private object value;

        public event Action<CallbackContext> performed;

        public TValue ReadValue<TValue>() where TValue : struct => value is TValue held ? held : default;

        /// <summary>
        /// The host holds this value until it holds another.
        /// </summary>
        public void Hold(object held) => value = held;

        public void Press() => performed?.Invoke(new CallbackContext());

        public struct CallbackContext
        {
        }
    }
}
