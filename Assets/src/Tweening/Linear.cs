namespace Tweening
{
    /// <summary>
    /// No easing: every mode returns the ratio unchanged.
    /// </summary>
    internal class Linear : IEaser
    {
        public float EaseIn(float ratio)
        {
            return ratio;
        }

        public float EaseOut(float ratio)
        {
            return ratio;
        }

        public float EaseInOut(float ratio)
        {
            return ratio;
        }
    }
}
