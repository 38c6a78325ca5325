using System;
using System.Collections.Generic;
using System.Reflection;

namespace Sync.Desktop.Core.Items.StateMachine
{
    public static class ItemStateHelper
    {
        private static readonly Dictionary<ItemState, ItemStateAttribute> Attributes = LoadAttributes();

        /// <summary>Returns the attribute declared on the state (an empty one when the state declares none).</summary>
        public static ItemStateAttribute GetAttributesOfItemState(ItemState itemState)
        {
            ItemStateAttribute attribute;
            return Attributes.TryGetValue(itemState, out attribute) ? attribute : new ItemStateAttribute();
        }

        private static Dictionary<ItemState, ItemStateAttribute> LoadAttributes()
        {
            // Several names share one value (the engine's names): the attribute of the declaring name is kept.
            var attributes = new Dictionary<ItemState, ItemStateAttribute>();
            foreach (FieldInfo field in typeof(ItemState).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = (ItemStateAttribute)Attribute.GetCustomAttribute(field, typeof(ItemStateAttribute));
                if (attribute != null)
                {
                    attributes[(ItemState)field.GetValue(null)] = attribute;
                }
            }

            return attributes;
        }
    }
}
