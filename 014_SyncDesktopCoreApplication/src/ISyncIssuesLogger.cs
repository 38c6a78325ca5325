/*
 * Saves the current issues report to a file and returns a string; the path is optional and
 * defaults to null.
 */
namespace Sync.Desktop.Core.Application
{
    public interface ISyncIssuesLogger
    {
        string SaveCurrentIssuesReportToFile(string path = null);
    }
}
