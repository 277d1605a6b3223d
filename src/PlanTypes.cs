public enum PlanTypes
{
}
