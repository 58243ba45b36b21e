using UnityEngine;

public class CrosshairController : MonoBehaviour
{
    public RectTransform crosshair;

    // Spread is already in UI units; the crosshair is a square of that size
    public void SetCrosshairSpread(float spread)
    {
        crosshair.sizeDelta = new Vector2(spread, spread);
    }
}
