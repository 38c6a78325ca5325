/*
 * Keeps one count of true values and one of false values, so questions about which values are
 * present are answered from two counters instead of a scan. Callers must report every value that
 * enters, leaves or changes through Add, Remove and Update, and Reset sets both counts to zero.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Impl.Services;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal sealed class BoolValueCounter : IValueCounter<bool>
    {
        private int trueValues;
        private int falseValues;

        public bool Has(bool value)
        {
            return value ? trueValues > 0 : falseValues > 0;
        }

        public bool All(bool value)
        {
            return value ? trueValues >= 0 && falseValues == 0 : falseValues >= 0 && trueValues == 0;
        }

        public void Add(bool value)
        {
            if (value)
            {
                trueValues++;
            }
            else
            {
                falseValues++;
            }
        }

        public void Update(bool oldValue, bool newValue)
        {
            // Removing before adding leaves the counts unchanged when both values are equal; the
            // old value must already be counted, or the guards in Remove fail.
            Remove(oldValue);
            Add(newValue);
        }

        public void Remove(bool value)
        {
            if (value)
            {
                trueValues--;
            }
            else
            {
                falseValues--;
            }

            Guard.Assert(trueValues >= 0, "trueValues >= 0");
            Guard.Assert(falseValues >= 0, "falseValues >= 0");
        }

        public void Reset()
        {
            trueValues = 0;
            falseValues = 0;
        }
    }
}
