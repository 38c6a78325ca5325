/*
 * Contravariant counter of T values with Has and All checks, Add, Update from old to new, Remove
 * and Reset.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    internal interface IValueCounter<in T>
    {
        bool Has(T value);

        bool All(T value);

        void Add(T value);

        void Update(T oldValue, T newValue);

        void Remove(T value);

        void Reset();
    }
}
