/*
 * Declares a one-argument function delegate, shaped like Func<T, TResult>.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public delegate TResult Fn<T, TResult>(T arg);
}
