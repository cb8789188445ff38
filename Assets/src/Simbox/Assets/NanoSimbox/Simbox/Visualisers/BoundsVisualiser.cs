/*
 * Shows and resizes the simulation box. Attach binds only the variable named "Simulation Box".
 * Each frame, Update mirrors that variable's current and desired boxes onto two child
 * BoundsControllers, or hides them when nothing is bound. AdjustControl grows or shrinks the
 * desired box within a volume range, and the getters report desired and current volumes, raw or as
 * scaled text.
 */
using PridaNix.Maths;
using PridaNix.Transport.Variables;
using SlimMath;
using UnityEngine;

namespace Simbox.Assets.NanoSimbox.Simbox.Visualisers
{
    public class BoundsVisualiser : VariableVisualiserBase
    {
        private IVariable<BoundingBox> BoundingBoxVariable;
        private BoundsController CurrentBoundingBox;
        private BoundsController DesiredBoundingBox;

        public override void Attach(IVariable variable)
        {
            // Variables with other names leave any earlier binding untouched; a matching name on a
            // variable of another type becomes null through the as-cast, which Update treats as
            // unbound.
            if (variable.Name.Name == "Simulation Box")
            {
                BoundingBoxVariable = variable as IVariable<BoundingBox>;
            }
        }

        public override void Detach()
        {
            BoundingBoxVariable = null;
        }

        private void Awake()
        {
            FindBoundsControllers();
        }

        private void Update()
        {
            if (BoundingBoxVariable != null)
            {
                CurrentBoundingBox.gameObject.SetActive(true);
                DesiredBoundingBox.gameObject.SetActive(true);
                CurrentBoundingBox.Bounds = BoundingBoxVariable.Value;
                DesiredBoundingBox.Bounds = BoundingBoxVariable.DesiredValue;
            }
            else
            {
                CurrentBoundingBox.gameObject.SetActive(false);
                DesiredBoundingBox.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sorts the two child controllers by ControllerType; with a count other than two, or two
        /// of the same type, both fields stay unassigned.
        /// </summary>
        private void FindBoundsControllers()
        {
            var controllers = GetComponentsInChildren<BoundsController>();
            if (controllers.Length != 2)
                return;

            var first = controllers[0];
            var second = controllers[1];

            if (first.ControllerType == second.ControllerType)
            {
                Debug.LogError("More than one " + first.ControllerType + " bound controller found.", this);
                return;
            }

            if (first.ControllerType == BoundsController.Type.Current)
            {
                CurrentBoundingBox = first;
                DesiredBoundingBox = second;
            }
            else
            {
                CurrentBoundingBox = second;
                DesiredBoundingBox = first;
            }
        }

        public override void AdjustControl(float valueDelta, out float desiredValue, out float currentValue)
        {
            // Zero outputs are what callers get when no variable is bound.
            desiredValue = 0f;
            currentValue = 0f;

            if (BoundingBoxVariable == null)
                return;

            // Edge lengths of the desired box, with the delta added to every axis alike; a
            // 10×10×10 box with valueDelta 2 becomes 12×12×12.
            var length = BoundingBoxVariable.DesiredValue.Maximum - BoundingBoxVariable.DesiredValue.Minimum;
            length.X += valueDelta;
            length.Y += valueDelta;
            length.Z += valueDelta;

            // Centred on the origin only to measure volume: 12×12×12 spans −6 to 6 and gives 1728.
            var newBoundingBox = new BoundingBox(-length * 0.5f, length * 0.5f);
            var volume = newBoundingBox.CalculateVolume();

            // Keeps the requested volume within 0.01 to 15,000,000; 1728 passes unchanged.
            volume = Mathf.Clamp(volume, 0.01f, 15000000);

            // The new desired box is built from the clamped volume alone, so the earlier box's
            // shape and position are not carried over.
            newBoundingBox = MathUtilities.CreateCube(volume);
            BoundingBoxVariable.DesiredValue = newBoundingBox;
                
            desiredValue = BoundingBoxVariable.DesiredValue.CalculateVolume();
            currentValue = BoundingBoxVariable.Value.CalculateVolume();
        }

        public override void GetControlValue(out float desiredValue, out float currentValue)
        {
            desiredValue = 0f;
            currentValue = 0f;

            if (BoundingBoxVariable == null)
                return;

            desiredValue = BoundingBoxVariable.DesiredValue.CalculateVolume();
            currentValue = BoundingBoxVariable.Value.CalculateVolume();
        }

        public override void GetControlValueStrings(out string name, out string desiredValue, out string currentValue)
        {
            float desired, current;
            GetControlValue(out desired, out current);

            name = Name;
            // N2 gives two decimals with culture group separators, so under an English culture
            // 1728 at UnitScale 1 becomes "1,728.00" followed by a space and Units.
            desiredValue = (desired*UnitScale).ToString("N2") + " " + Units;
            currentValue = (current*UnitScale).ToString("N2") + " " + Units;
        }
    }
}
