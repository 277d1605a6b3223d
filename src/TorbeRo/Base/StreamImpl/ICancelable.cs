namespace TorbeRo.Base.StreamImpl
{
    public interface ICancelable
    {
    }
}
