/*
 * Distinguishes two reinforcement faces; Top is zero, the default.
 */
namespace SmartRebar.Models
{
    public enum ReinforcementFaceKind
    {
        Top,
        Bottom
    }
}
