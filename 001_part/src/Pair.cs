/// <summary>
/// Two values kept together, such as an outline and its index in ZoneHeatmap.DrawAreaLabels.
/// </summary>
public class Pair<T1, T2>
{
    public T1 First;
    public T2 Second;

    public Pair(T1 first, T2 second)
    {
        First = first;
        Second = second;
    }
}
