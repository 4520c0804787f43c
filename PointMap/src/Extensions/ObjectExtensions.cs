using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using PointMap.Extensions;

namespace PointMap
{
	public static class ObjectExtensions
	{
		public static bool IsApproximatelyEquals(this double a, double b, double epsilon = 1e-9) => Math.Abs(a - b) <= epsilon;
		public static bool IsApproximatelyEquals(this int a, double b, double epsilon = 1e-9) => Math.Abs(a - b) <= epsilon;

		/// <summary>
		/// Cuts both coordinates to 1/factor (two decimals by default), so that nearly equal
		/// positions give the same dictionary key.
		/// </summary>
		public static KeyValuePair<double, double> Truncate(this KeyValuePair<double, double> kvp, int factor = 100) =>
			new KeyValuePair<double, double>(Math.Truncate(kvp.Key * factor) / factor, Math.Truncate(kvp.Value * factor) / factor);

		/// <summary>
		/// Bytes of the object written as JSON, repeated references counted once.
		/// </summary>
		public static long Size(this object obj) =>
			JsonSerializer.SerializeToUtf8Bytes(obj, obj.GetType(), new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.IgnoreCycles }).LongLength;

		public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek) =>
			dt.AddDays(-((7 + (dt.DayOfWeek - startOfWeek)) % 7)).Date;

		public static bool IsNumeric(this string value) =>
			double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

		public static bool CanWriteToFile(this FileInfo file)
		{
			var existed = file.Exists;
			try
			{
				using (file.Open(FileMode.OpenOrCreate, FileAccess.Write)) { }
				if (!existed)
					file.Delete();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Deep copy: every field is copied, and objects reached more than once are copied once.
		/// </summary>
		public static T Clone<T>(this T source) => (T)DeepCopy(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));

		private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		private static object DeepCopy(object source, Dictionary<object, object> copies)
		{
			if (source == null)
				return null;
			var type = source.GetType();
			if (type.IsPrimitive || type.IsEnum || source is string || source is decimal || source is DateTime || source is Delegate || source is Type)
				return source;
			if (!type.IsValueType && copies.TryGetValue(source, out var done))
				return done;
			if (source is Array array)
			{
				var arrayCopy = (Array)array.Clone();
				copies[source] = arrayCopy;
				if (!type.GetElementType().IsPrimitive)
					for (var i = 0; i < array.Length; i++)
						arrayCopy.SetValue(DeepCopy(array.GetValue(i), copies), i);
				return arrayCopy;
			}
			var copy = MemberwiseCloneMethod.Invoke(source, null);
			if (!type.IsValueType)
				copies[source] = copy;
			for (var t = type; t != null; t = t.BaseType)
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!field.FieldType.IsPrimitive)
						field.SetValue(copy, DeepCopy(field.GetValue(source), copies));
			return copy;
		}

		/// <summary>
		/// One line per item of the public readable properties, less those marked [CSVIgnore] or
		/// named in ignoreColumns. A white-space quote character means no quoting. The result
		/// writers append rows under the header they write themselves, so no header by default.
		/// </summary>
		public static StringBuilder ToCSV<T>(this IEnumerable<T> items, char quote = '"', char separator = ',', bool withHeader = false, List<string> ignoreColumns = null)
		{
			var properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<CSVIgnoreAttribute>() == null
				            && (ignoreColumns == null || !ignoreColumns.Contains(p.Name)))
				.ToList();
			string Quote(object value)
			{
				var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
				return char.IsWhiteSpace(quote) ? text : quote + text.Replace(quote.ToString(), new string(quote, 2)) + quote;
			}

			var sb = new StringBuilder();
			if (withHeader)
				sb.AppendLine(string.Join(separator.ToString(), properties.Select(p => Quote(p.Name))));
			foreach (var item in items)
				sb.AppendLine(string.Join(separator.ToString(), properties.Select(p => Quote(p.GetValue(item)))));
			return sb;
		}

		/// <summary>
		/// Writes ToCSV to the file; the header is written only when the file is begun.
		/// </summary>
		public static void ToCSVFile<T>(this IEnumerable<T> items, char quote = '"', char separator = ',', string filePath = null, bool append = false)
		{
			var begun = append && File.Exists(filePath);
			var text = items.ToCSV(quote, separator, !begun).ToString();
			if (begun)
				File.AppendAllText(filePath, text);
			else
				File.WriteAllText(filePath, text);
		}
	}
}
