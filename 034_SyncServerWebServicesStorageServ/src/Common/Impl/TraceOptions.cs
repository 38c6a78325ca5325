/*
 * Bit flags choosing which parts of a request and response get traced.
 */
using System;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    [Flags]
    public enum TraceOptions
    {
        None = 0,
        Headers = 1,
        RequestBody = 2,
        ResponseBody = 4,
        /// <summary>
        /// Equals 7, with every defined bit set.
        /// </summary>
        Full = Headers | RequestBody | ResponseBody
    }
}
