/// <summary>
/// Label paired with an integer count; no rule ties the two together.
/// </summary>
internal class NamedValue
{
    private string label;
    private int count;

    public string Label
    {
        get { return label; }
        set { label = value; }
    }

    public int Count
    {
        get { return count; }
        set { count = value; }
    }
}
