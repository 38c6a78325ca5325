/*
 * Declares a lookup of a processor instance by its reference type T.
 */
namespace Sync.Desktop.Core.Thrift.Server {
    public interface IThriftServiceHandlerProcessorsProvider {
        T GetProcessor<T>()
            where T : class;
    }
}
