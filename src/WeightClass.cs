/*
 * Asset of multipliers and divisors that set how heavy a weapon makes movement, sway, equipping
 * and scoping feel.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "NewWeightClass", menuName = "Game Content/WeightClass", order = 1)]
public class WeightClass : ScriptableObject
{
    /// <summary>
    /// A value of 1 leaves behaviour unchanged.
    /// </summary>
    public float movementSmoothingMultiplier = 1;
    public float equipSpeedDiv = 1;
    public float gunSwayLinearMultiplier = 1;
    public float gunSwayRotMultiplier = 1;
    public float scopeSpeedDiv = 1;
    public float dashSpeedDiv = 1;
    public float slideFallOffMult = 1;
}
