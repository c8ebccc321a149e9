/// <summary>The axis along which TerrainBoxRenderer scrolls its terrain.</summary>
public enum MovementAxis
{
    X,
    Z
}
