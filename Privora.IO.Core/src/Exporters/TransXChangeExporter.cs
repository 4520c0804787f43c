/*
 * Serialises a TransXChange object graph to an XML file with XmlSerializer, after walking the
 * graph by reflection and replacing each empty list property with null. Export runs the pruning
 * first, so the caller's object is changed in place before any XML is written. XmlSerializer
 * writes no element for a null member, so pruned collections leave no empty element in the output.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Privora.IO.Contract;

namespace Privora.IO.Core.Exporters
{
    public class TransXChangeExporter : ITransXChangeExporter
    {
        public void Export(TransXChange txc, string filename)
        {
            SetNullIfEmptyRecursively(txc);
            var serialiser = new XmlSerializer(typeof(TransXChange));
            // StreamWriter creates the file, or overwrites one already at this path.
            using (var textWriter = new StreamWriter(filename))
            {
                serialiser.Serialize(textWriter, txc);
            }
        }

        public void SetNullIfEmptyRecursively(object obj)
        {
            if (obj is null)
            {
                return;
            }

            var objType = obj.GetType();
            var properties = objType.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);


            foreach (var prop in properties)
            {
                // Strings, dictionaries and these simple types hold no lists to prune, so they are
                // neither read nor recursed into.
                if (typeof(IDictionary).IsAssignableFrom(prop.PropertyType)
                    || typeof(string).IsAssignableFrom(prop.PropertyType)
                    || typeof(int).IsAssignableFrom(prop.PropertyType)
                    || typeof(char).IsAssignableFrom(prop.PropertyType)
                    || typeof(DateTime).IsAssignableFrom(prop.PropertyType)
                )
                {
                    continue;
                }

                // Ignored properties are never serialised, so they are left as they are.
                if (prop.GetCustomAttributes(false).Any(a => a is XmlIgnoreAttribute))
                {
                    continue;
                }

                var value = prop.GetValue(obj);
                if (typeof(IList).IsAssignableFrom(prop.PropertyType))
                {
                    var list = (IList)value;
                    // Only a non-null list with zero items is replaced. Afterwards value still
                    // holds the old empty list, so the loop below runs no iterations.
                    if (list is { Count: 0 })
                    {
                        prop.SetValue(obj, null);
                    }

                    if (value is not null)
                    {
                        foreach (var item in list)
                        {
                            SetNullIfEmptyRecursively(item);
                        }
                    }
                }
                else
                {
                    SetNullIfEmptyRecursively(value);
                }
            }
        }
    }
}
