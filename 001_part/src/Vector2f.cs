/// <summary>
/// A two-float value type with exact component-wise equality and preset zero, one and unit
/// direction vectors. Equals compares x and y with ==, so a NaN component makes a vector unequal
/// even to itself. The hash XORs x's hash with y's hash shifted left by two.
/// </summary>
public struct Vector2f
{
    public float x;
    public float y;

    public Vector2f(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public override bool Equals(object other)
    {
        if (!(other is Vector2f)) { return false; }

        Vector2f vector = (Vector2f)other;
        return x == vector.x && y == vector.y;
    }

    public override string ToString()
    {
        return "[" + x + ", " + y;
    }

    public override int GetHashCode()
    {
        return x.GetHashCode() ^ (y.GetHashCode() << 2);
    }

    public static readonly Vector2f zero = new Vector2f(0f, 0f);
    public static readonly Vector2f one = new Vector2f(1f, 1f);
    public static readonly Vector2f right = new Vector2f(1f, 0f);
    public static readonly Vector2f left = new Vector2f(-1f, 0f);
    public static readonly Vector2f up = new Vector2f(0f, 1f);
    public static readonly Vector2f down = new Vector2f(0f, -1f);
}
