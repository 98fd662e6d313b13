/// <summary>
/// Easing curves for tweens: each maps progress 0..1 to eased progress 0..1.
/// </summary>
public static class EasingFunctions
{
    public static float Linear(float k)
    {
        return k;
    }

    public static class Quadratic
    {
        /// <summary>
        /// Eases out: 0.5 gives 0.75, and 1 stays 1.
        /// </summary>
        public static float Out(float k)
        {
            return k * (2f - k);
        }
    }

    public static class Cubic
    {
        public static float Out(float k)
        {
            // Shifts to k−1 so the cube ends at 1; 0.5 gives 0.875.
            k -= 1f;
            return k * k * k + 1f;
        }

        public static float InOut(float k)
        {
            // Doubles k so each half runs 0..1; 0.75 becomes −0.5 below, giving 0.9375.
            k *= 2f;
            if (k < 1f)
                return 0.5f * k * k * k;
            k -= 2f;
            return 0.5f * (k * k * k + 2f);
        }
    }

    public static class Quintic
    {
        public static float InOut(float k)
        {
            // Same halves as Cubic.InOut with a fifth power; 0.75 gives about 0.984.
            k *= 2f;
            if (k < 1f)
                return 0.5f * k * k * k * k * k;
            k -= 2f;
            return 0.5f * (k * k * k * k * k + 2f);
        }
    }
}
