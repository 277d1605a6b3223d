namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A host named by a plan.
    /// </summary>
    public class ResolvedPlanEntry
    {
        public ResolvedPlanEntry(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string GetName()
        {
            return Name;
        }
    }
}
