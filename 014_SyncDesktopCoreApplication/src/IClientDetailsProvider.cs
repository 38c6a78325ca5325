/*
 * Supplies client details as a concrete, mutable string-to-string Dictionary.
 */
using System.Collections.Generic;

namespace Sync.Desktop.Core.Application
{
    public interface IClientDetailsProvider
    {
        Dictionary<string, string> GetClientDetails();
    }
}
