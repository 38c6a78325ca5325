/*
 * One rule that checks a path segment and returns a fixed segment.
 */
namespace Sync.Desktop.Core.Items.UnsupportedNames.Impl
{
    public interface ISupportedNameRule
    {
        bool IsPathSegmentSupported(string segment);
        string GetFixedPathSegment(string segment);
    }
}
