/*
 * Distinguishes two reinforcement directions; Major is zero, the default.
 */
namespace SmartRebar.Models
{
    public enum ReinforcementDirectionKind
    {
        Major,
        Minor
    }
}
