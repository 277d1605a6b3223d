/// <summary>
/// A unit of work queued on a runner.
/// </summary>
public interface IJob
{
}
