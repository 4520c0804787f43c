// Stand-in for protobuf-net-data's DataSerializer (ProtoBuf.Data), which no registry serves here.
// It writes every result set of a data reader to a stream and reads them back as a data reader, in
// a compact binary layout of its own (not the protobuf-net-data wire format).
using System;
using System.Data;
using System.IO;
using System.Text;

namespace ProtoBuf.Data
{
    public static class DataSerializer
    {
        public static void Serialize(Stream stream, IDataReader reader)
        {
            using var writer = new BinaryWriter(stream, Encoding.UTF8, true);
            do
            {
                writer.Write(true);
                var codes = new TypeCode[reader.FieldCount];
                writer.Write(codes.Length);
                for (var i = 0; i < codes.Length; i++)
                {
                    // Guid, TimeSpan and byte[] columns come back as string columns;
                    // protobuf-net-data restores those types.
                    codes[i] = Type.GetTypeCode(reader.GetFieldType(i));
                    // Types without a fixed layout of their own travel as text.
                    if (codes[i] == TypeCode.Object || codes[i] == TypeCode.DBNull || codes[i] == TypeCode.Empty)
                        codes[i] = TypeCode.String;
                    writer.Write(reader.GetName(i));
                    writer.Write((int)codes[i]);
                }
                while (reader.Read())
                {
                    writer.Write(true);
                    for (var i = 0; i < codes.Length; i++)
                    {
                        var isNull = reader.IsDBNull(i);
                        writer.Write(!isNull);
                        if (!isNull) Write(writer, codes[i], reader.GetValue(i));
                    }
                }
                writer.Write(false);
            } while (reader.NextResult());
            writer.Write(false);
        }

        public static IDataReader Deserialize(Stream stream)
        {
            // The whole stream is read into memory before the reader is returned;
            // protobuf-net-data's reader reads the stream as rows are asked for.
            var set = new DataSet();
            using var reader = new BinaryReader(stream, Encoding.UTF8, true);
            while (reader.ReadBoolean())
            {
                var table = set.Tables.Add();
                var codes = new TypeCode[reader.ReadInt32()];
                for (var i = 0; i < codes.Length; i++)
                {
                    var name = reader.ReadString();
                    codes[i] = (TypeCode)reader.ReadInt32();
                    table.Columns.Add(name, Type.GetType("System." + codes[i]));
                }
                while (reader.ReadBoolean())
                {
                    var values = new object[codes.Length];
                    for (var i = 0; i < codes.Length; i++)
                        values[i] = reader.ReadBoolean() ? Read(reader, codes[i]) : DBNull.Value;
                    table.Rows.Add(values);
                }
            }
            return set.CreateDataReader();
        }

        private static void Write(BinaryWriter writer, TypeCode code, object value)
        {
            switch (code)
            {
                case TypeCode.Boolean: writer.Write(Convert.ToBoolean(value)); break;
                case TypeCode.Char: writer.Write(Convert.ToChar(value)); break;
                case TypeCode.SByte: writer.Write(Convert.ToSByte(value)); break;
                case TypeCode.Byte: writer.Write(Convert.ToByte(value)); break;
                case TypeCode.Int16: writer.Write(Convert.ToInt16(value)); break;
                case TypeCode.UInt16: writer.Write(Convert.ToUInt16(value)); break;
                case TypeCode.Int32: writer.Write(Convert.ToInt32(value)); break;
                case TypeCode.UInt32: writer.Write(Convert.ToUInt32(value)); break;
                case TypeCode.Int64: writer.Write(Convert.ToInt64(value)); break;
                case TypeCode.UInt64: writer.Write(Convert.ToUInt64(value)); break;
                case TypeCode.Single: writer.Write(Convert.ToSingle(value)); break;
                case TypeCode.Double: writer.Write(Convert.ToDouble(value)); break;
                case TypeCode.Decimal: writer.Write(Convert.ToDecimal(value)); break;
                case TypeCode.DateTime: writer.Write(Convert.ToDateTime(value).ToBinary()); break;
                default: writer.Write(Convert.ToString(value)); break;
            }
        }

        private static object Read(BinaryReader reader, TypeCode code)
        {
            switch (code)
            {
                case TypeCode.Boolean: return reader.ReadBoolean();
                case TypeCode.Char: return reader.ReadChar();
                case TypeCode.SByte: return reader.ReadSByte();
                case TypeCode.Byte: return reader.ReadByte();
                case TypeCode.Int16: return reader.ReadInt16();
                case TypeCode.UInt16: return reader.ReadUInt16();
                case TypeCode.Int32: return reader.ReadInt32();
                case TypeCode.UInt32: return reader.ReadUInt32();
                case TypeCode.Int64: return reader.ReadInt64();
                case TypeCode.UInt64: return reader.ReadUInt64();
                case TypeCode.Single: return reader.ReadSingle();
                case TypeCode.Double: return reader.ReadDouble();
                case TypeCode.Decimal: return reader.ReadDecimal();
                case TypeCode.DateTime: return DateTime.FromBinary(reader.ReadInt64());
                default: return reader.ReadString();
            }
        }
    }
}
