namespace Tweening
{
    /// <summary>
    /// Quadratic easing: EaseIn is ratio squared, EaseOut its mirror, and EaseInOut joins the two
    /// halves at 0.5, so 0 maps to 0 and 1 to 1 in every mode.
    /// </summary>
    internal class Quadratic : IEaser
    {
        public float EaseIn(float ratio)
        {
            return ratio * ratio;
        }

        public float EaseOut(float ratio)
        {
            return 1 - (1 - ratio) * (1 - ratio);
        }

        public float EaseInOut(float ratio)
        {
            return ratio < 0.5f ? 2 * ratio * ratio : 1 - 2 * (1 - ratio) * (1 - ratio);
        }
    }
}
