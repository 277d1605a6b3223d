/*
 * One path chosen in a plan; the parameterless constructor leaves Path null.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public class PlanItem
    {
        public PlanItem()
        {
        }

        public PlanItem(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }
}
