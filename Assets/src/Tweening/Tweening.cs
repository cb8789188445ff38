namespace Tweening
{
    // Easing interface (ease in, out & inout)
    internal interface IEaser
    {
        /// <summary>
        /// Each method maps a progress ratio to an eased value.
        /// </summary>
        float EaseIn(float ratio);
        float EaseOut(float ratio);
        float EaseInOut(float ratio);
    }

    // Ease specifier
    internal enum EaseMode { In, Out, InOut };
}
