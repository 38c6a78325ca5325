/*
 * Gives one shared path comparer, Instance, whose segments compare with the HFS+ string comparer;
 * the private constructor allows no other instance.
 */
namespace Sync.Common.Entities.FileSystem.Internal
{
    /// <summary>
    /// Compares paths on HFS+ volumes.
    /// </summary>
    internal sealed class HfsPlusPathComparer : PathComparer
    {
        public static readonly HfsPlusPathComparer Instance = new HfsPlusPathComparer();

        private HfsPlusPathComparer()
            : base(new HfsPlusSpecificStringComparer())
        {
        }
    }
}
