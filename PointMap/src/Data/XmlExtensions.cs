using System;
using System.IO;
using System.Xml.Serialization;

namespace PointMap.Data
{
	public static class XmlExtensions
	{
		/// <summary>
		/// File.Create overwrites an existing file. The type is passed in, so it may differ from
		/// obj's runtime type.
		/// </summary>
		public static void SaveAsXML(this object obj, Type type, string path)
		{
			using (var stream = File.Create(path))
				new XmlSerializer(type).Serialize(stream, obj);
		}
	}
}
