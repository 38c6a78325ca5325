using Sync.Desktop.Core.Common.Services.Impl;

namespace Sync.Desktop.Core.Application.Shell.Impl
{
    public class DefaultShareIconManager : Service, IShareIconManager
    {
    }
}
