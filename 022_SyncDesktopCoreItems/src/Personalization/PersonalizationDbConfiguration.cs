/*
 * Holds the folder path for personalization database data; the path is checked with Guard.NotNull
 * on construction.
 */
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Items.Personalization
{
    public sealed class PersonalizationDbConfiguration
    {
        public PersonalizationDbConfiguration(string dataFolderPath)
        {
            Guard.NotNull(dataFolderPath, "dataFolderPath");

            this.DataFolderPath = dataFolderPath;
        }

        public string DataFolderPath { get; }
    }
}
