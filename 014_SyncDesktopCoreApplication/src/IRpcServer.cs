/*
 * A generic RPC server contract, contravariant in its configuration class type, with one start
 * call.
 */
namespace Sync.Desktop.Core.Application
{
    public interface IRpcServer<in TConfiguration> where TConfiguration : class
    {
        void StartExtendedApi();
    }
}
