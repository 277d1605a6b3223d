namespace TorbeRo.Backup.Engine
{
    /// <summary>What a hybrid copy pass has to do: the delete commands found by the first pass.</summary>
    public class HybridRequest
    {
        public HybridRequest()
        {
            Commands = new HybridCommandSet();
        }

        public HybridCommandSet Commands { get; private set; }
    }
}
