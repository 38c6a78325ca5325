/*
 * Writes an object graph as indented, human-readable text using reflection. Scalars, strings and
 * types the predicate declines to expand print through ToString. Collections print one '-' line
 * per item. Other objects print a header of type name, optional ID property value and a '#n'
 * number, followed by their properties. Each SerializeTo call uses a fresh instance, whose table
 * of already written objects makes repeats and cycles print as '#n' back-references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Collections;
using System.Text;

namespace Sync.Common.Utils
{
    public class TextSerializer
    {
        private readonly Predicate<Type> shouldExpandPredicate;

        /// <summary>
        /// Maps a type to the name of a property whose value is appended to the header of objects
        /// of that type.
        /// </summary>
        private readonly Dictionary<Type, string> idProperties = new Dictionary<Type, string>();
        private readonly Dictionary<object, long> serialized;
        private readonly IndentedTextWriter textWriter;

        /// <summary>
        /// Incremented before each assignment, so the first expanded object is numbered #2.
        /// </summary>
        private long objectID;

        private TextSerializer(TextWriter output, Predicate<Type> shouldExpandPredicate, IEnumerable<KeyValuePair<Type, string>> idProperties)
        {
            objectID = 1;
            serialized = new Dictionary<object, long>();
            textWriter = new IndentedTextWriter(output, "\t");
            this.shouldExpandPredicate = shouldExpandPredicate;

            if (idProperties != null)
            {
                foreach (var idProperty in idProperties)
                {
                    this.idProperties[idProperty.Key] = idProperty.Value;
                }
            }
        }

        public static string Serialize(object obj, int? depth = null, Predicate<Type> shouldExpandPredicate = null,
                                       IEnumerable<KeyValuePair<Type, string>> idProperties = null)
        {
            var stringBuilder = new StringBuilder();
            var output = new StringWriter(stringBuilder);
            SerializeTo(output, obj, depth, shouldExpandPredicate, idProperties);
            output.Flush();
            return stringBuilder.ToString();
        }

        public static void SerializeTo(TextWriter textWriter, object obj, int? depth = null, Predicate<Type> shouldExpandPredicate = null,
                                       IEnumerable<KeyValuePair<Type, string>> idProperties = null)
        {
            var textSerializer = new TextSerializer(textWriter, shouldExpandPredicate, idProperties);
            // A missing depth becomes Int32.MaxValue, so nesting is limited only by repeats and
            // the size of the graph.
            textSerializer.SerializeValue(obj, depth ?? Int32.MaxValue);
            textWriter.WriteLine();
        }

        /// <summary>
        /// Yields the type, then its interfaces, then the type again followed by each base class.
        /// GetIDPropertyValue takes the first match, so an entry for the exact type wins over
        /// interfaces and bases.
        /// </summary>
        private static IEnumerable<Type> GetAllImplementedTypes(Type type)
        {
            yield return type;

            foreach (var @interface in type.GetInterfaces())
            {
                yield return @interface;
            }

            var baseType = type;
            do
            {
                yield return baseType;
            }
            while ((baseType = baseType.BaseType) != null);
        }

        /// <summary>
        /// Properties are written in three groups: scalars and unexpanded types first, then other
        /// objects, then enumerables. Strings are enumerable, so unless the predicate declines them
        /// they fall in the last group.
        /// </summary>
        private int GetGroupID(PropertyInfo pi)
        {
            var propertyType = pi.PropertyType;
            if (propertyType.IsValueType || ShouldNotExpand(propertyType))
                return 1;
            if (typeof(IEnumerable).IsAssignableFrom(propertyType))
                return 3;

            return 2;
        }

        private string GetIDPropertyValue(object obj)
        {
            foreach (var type in GetAllImplementedTypes(obj.GetType()))
            {
                string key;
                if (idProperties.TryGetValue(type, out key))
                {
                    var value = type.GetProperty(key).GetValue(obj, null);
                    return value?.ToString();
                }
            }

            return null;
        }

        private void SerializeValue(object obj, int depth)
        {
            if (obj is null)
            {
                textWriter.Write("<null>");
                return;
            }

            var type = obj.GetType();
            var isKeyValuePair = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
            // KeyValuePair is a struct but is expanded, so that its Key and Value appear as
            // properties.
            if ((type.IsValueType && !isKeyValuePair) || obj is string || ShouldNotExpand(type))
            {
                textWriter.Write(obj.ToString());
                return;
            }


            // Checked before the depth limit, so an object already written prints as its number
            // even at depth zero.
            if (serialized.TryGetValue(obj, out long objid))
            {
                textWriter.Write("#" + objid);
                return;
            }

            if (depth == 0)
            {
                textWriter.Write(obj.ToString());
                return;
            }

            textWriter.Write(type.Name);
            var idPropValue = GetIDPropertyValue(obj);
            if (idPropValue != null)
                textWriter.Write(" " + idPropValue);

            objectID++;
            serialized.Add(obj, objectID);
            textWriter.Write("\t#" + objectID);

            textWriter.Indent++;
            // Collections print only their items, not their own properties.
            if (obj is IEnumerable enumerable)
            {
                foreach (var e in enumerable)
                {
                    textWriter.WriteLine();
                    textWriter.Write("-");
                    textWriter.Indent++;
                    SerializeValue(e, depth - 1);
                    textWriter.Indent--;
                }
            }
            else
            {
                textWriter.WriteLine();
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
                    .GroupBy(GetGroupID)
                    .OrderBy(g => g.Key).ToList();
                foreach (var group in properties)
                {
                    // Trimming after the last dot turns an explicit interface implementation such
                    // as IFoo.Bar into Bar. Names without a dot stay whole.
                    var propertyInfos = group
                        .Select(pi => new { Name = pi.Name.Substring(pi.Name.LastIndexOf(".") + 1), Property = pi })
                        .OrderBy(p => p.Name)
                        .ToList();

                    foreach (var pi in propertyInfos)
                    {
                        textWriter.Write("{0} : ", pi.Name);
                        try
                        {
                            var value = pi.Property.GetValue(obj, null);
                            SerializeValue(value, depth - 1);
                        }
                        catch (Exception ex)
                        {
                            // A throwing getter writes the exception text in place of the value,
                            // and the remaining properties are still written.
                            textWriter.Write(ex);
                        }
                        // Line breaks go only between entries, so nothing trails the last property
                        // or group.
                        if (pi != propertyInfos[propertyInfos.Count - 1])
                            textWriter.WriteLine();
                    }
                    if (@group != properties[properties.Count - 1])
                        textWriter.WriteLine();
                }
            }
            textWriter.Indent--;
        }

        private bool ShouldNotExpand(Type type)
        {
            // With no predicate, every reference type is expanded.
            return shouldExpandPredicate != null && !shouldExpandPredicate(type);
        }
    }
}
