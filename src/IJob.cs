public interface IJob
{
}
