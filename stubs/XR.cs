// Stand-in for Unity's XR input API (UnityEngine.XR) and the XR Interaction Toolkit, not Unity: the host
// connects the devices and holds their buttons; each keeps the last haptic impulse it was sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.XR
{
    public enum InputDeviceRole { LeftHanded, RightHanded }

    public struct InputFeatureUsage<T>
    {
        public string name;
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> primaryButton = new InputFeatureUsage<bool> { name = "PrimaryButton" };
    }

    /// <summary>
    /// InputDevice is a class here, so the host's object and the one the game gets are the same
    /// instance; Unity's InputDevice is a struct.
    /// </summary>
    public class InputDevice
    {
        public InputDeviceRole role;
        public bool primaryButton;
        public (float amplitude, float duration)? lastImpulse;

        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value)
        {
            value = primaryButton;
            return usage.name == CommonUsages.primaryButton.name;
        }

        public bool SendHapticImpulse(uint channel, float amplitude, float duration)
        {
            lastImpulse = (amplitude, duration);
            return true;
        }
    }

    public static class InputDevices
    {
        public static readonly List<InputDevice> connected = new List<InputDevice>();

        public static void GetDevicesWithRole(InputDeviceRole role, List<InputDevice> inputDevices)
        {
            inputDevices.Clear();
            inputDevices.AddRange(connected.Where(d => d.role == role));
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class ActionBasedController : MonoBehaviour
    {
        public (float amplitude, float duration)? lastImpulse;

        public bool SendHapticImpulse(float amplitude, float duration)
        {
            lastImpulse = (amplitude, duration);
            return true;
        }
    }

    public class XRInteractorLineVisual : MonoBehaviour { }
}
