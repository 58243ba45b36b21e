using UnityEngine;

public static class Easings
{
    // Fast start that slows into the end; t runs from 0 to 1
    public static float EaseOutExpo(float t)
    {
        return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
    }
}
