/// <summary>
/// Label paired with an integer index; no rule ties the two together.
/// </summary>
internal class NamedValue
{
    private string label;
    private int index;

    public string Label
    {
        get { return label; }
        set { label = value; }
    }

    public int Index
    {
        get { return index; }
        set { index = value; }
    }
}
