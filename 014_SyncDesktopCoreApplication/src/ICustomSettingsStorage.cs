/*
 * A key/value settings store with whole-set read, replace and clear operations, and SaveChanges as
 * a separate step.
 */
using System.Collections.Generic;

namespace Sync.Desktop.Core.Application
{
    public interface ICustomSettingsStorage
    {
        IDictionary<string, string> ReadAll();

        void ReplaceAll(IDictionary<string, string> newSettings);

        void Clear();

        void SaveChanges();
    }
}
