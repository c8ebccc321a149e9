/*
 * Holds one layer slot's on/off switch with its target face and direction, which default to the
 * bottom face and the major direction.
 */
namespace SmartRebar.Models
{
    public sealed class LayerGenerationMapping
    {
        public bool Enabled { get; set; }
        public ReinforcementFaceKind Face { get; set; } = ReinforcementFaceKind.Bottom;
        public ReinforcementDirectionKind Direction { get; set; } = ReinforcementDirectionKind.Major;
    }
}
