/*
 * Holds a well-known metadata tag string as a compile-time constant.
 */
namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal static class WellKnownMetadataTags
    {
        public const string MyFollowed = "my:$followed";
    }
}
