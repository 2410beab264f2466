/*
 * Adds no members; its T matches the ThreadInvoker<T> that MultiThreader<T> builds.
 */
namespace MeldaRix.Services.Threading
{
    public interface IMultiThreader<T> : IMultiThreader
    {
    }
}
