/*
 * Base for components that bind one transport variable through Attach and Detach. Each exposes
 * that variable as a control with desired and current values, adjustable by a delta and readable
 * as formatted strings.
 */
using PridaNix.Transport.Variables;
using UnityEngine;

public abstract class VariableVisualiserBase : MonoBehaviour
{
        public string Name = string.Empty;
        public string DisplayName = string.Empty;
        public string ProcessName = string.Empty;
        public string Units = string.Empty;
        /// <summary>
        /// Display multiplier; BoundsVisualiser multiplies volumes by it before formatting.
        /// </summary>
        public float UnitScale = 1f;
        public float DeltaScale = 1f;
        public float MinVal = 0.01f;
        public float MaxVal = 10000f;

        public abstract void Attach(IVariable variable);
        public abstract void Detach();
        public abstract void AdjustControl(float valueDelta, out float desiredValue, out float currentValue);
        public abstract void GetControlValue(out float desiredValue, out float currentValue);
        public abstract void GetControlValueStrings(out string name, out string desiredValue, out string currentValue);
}
