/*
 * Contract of one service call: client ID, keep-alive period, optional timeout and user agent, and
 * Execute to send the call and return the wrapped reply.
 */
using System;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public interface IRequest<TResponse>
    {
        Guid ClientID { get; set; }

        TimeSpan KeepAlivePeriod { get; set; }

        TimeSpan? Timeout { get; set; }

        string UserAgent { get; set; }

        Response<TResponse> Execute();
    }
}
