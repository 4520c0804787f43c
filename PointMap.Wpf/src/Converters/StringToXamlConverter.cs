/*
 * StringToXamlConverter turns a XAML string into a FlowDocument using a TextRange load. It turns
 * the document back into a XAML string with a TextRange save. A null value passes through
 * unchanged in both directions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace PointMap.Wpf.Converters
{
    public class StringToXamlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                FlowDocument document = new FlowDocument();
                string xaml = value.ToString();
                // The string is encoded as UTF-8 bytes, because TextRange.Load reads from a
                // stream.
                using (MemoryStream xamlStream = new MemoryStream(new UTF8Encoding().GetBytes(xaml)))
                {
                    TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
                    // The range covers the whole empty document, so the loaded content becomes its
                    // full content.
                    range.Load(xamlStream, DataFormats.Xaml);
                }
                return document;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Any non-null value that is not a FlowDocument fails this cast with an
                // InvalidCastException.
                FlowDocument document = (FlowDocument)value;
                TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
                using (MemoryStream xamlStream = new MemoryStream())
                {
                    range.Save(xamlStream, DataFormats.Xaml.ToString());
                    // After Save, the stream position is at its end, so it must be rewound before
                    // reading, or the result would be empty.
                    xamlStream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(xamlStream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            return value;
        }
    }
}
