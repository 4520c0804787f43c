/*
 * Buffers objects of T as rows of a DataTable and writes them to a SQL Server table with
 * SqlBulkCopy inside a transaction. The constructor derives a sort key for each property not
 * marked BulkCopyIgnore and builds the table's columns in key-then-name order. AddToDataTable
 * places property values in that same order, so each value falls under its own column. The buffer
 * persists across calls, and a save empties it afterwards unless told not to.
 */
using PointMap.Attributes.BulkCopier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace PointMap.Service.BulkCopier
{
    public class BulkCopyHelper<T> where T : new()
    {
        #region feilds

        private readonly string _connectionString;
        private readonly DataTable _dataTable;
        private readonly Dictionary<string, int> _propertiesOrder;
        private readonly IEnumerable<PropertyInfo> _lookAtPropertiesOrder;
        /// <summary>
        /// Only its runtime type is used, for reflection over T's properties; the new() constraint
        /// is what allows creating it.
        /// </summary>
        private readonly T _t = new T();

        #endregion feilds

        #region ctor

        public BulkCopyHelper(string tablename, string connectionString)
        {
            _propertiesOrder = GetPropertiesOrder();
            _lookAtPropertiesOrder = _t.GetType().GetProperties().Where(prop => !prop.GetCustomAttributes(true).Any(a => a is BulkCopyIgnore));
            _dataTable = InitiateDataTable(tablename);
            // Only this exact substring is removed, so the connection string no longer disables
            // pooling; other spellings stay unchanged.
            _connectionString = connectionString.Replace("Pooling=False;", string.Empty);
        }

        #endregion ctor

        #region Api

        /// <summary>
        /// With the default count of 0 the check always passes, so even an empty buffer is sent;
        /// count 500 with 499 buffered rows does nothing.
        /// </summary>
        public void SaveToDataBaseIfNumberOfRowsIsMoreThan(int count = 0, bool withDataTableClearing = true)
        {
            if (_dataTable.Rows.Count >= count)
                SaveToDataBase(withDataTableClearing);
        }

        public void SaveToDataBase(bool withDataTableClearing = true)
        {
            SaveToDataBase(_dataTable, withDataTableClearing);
        }

        public Dictionary<string, int> GetPropertiesOrder()
        {
            var propertiesOrder = new Dictionary<string, int>();
            // Explicit ordering applies to all properties as soon as any non-ignored property
            // carries BulkCopyOrder.
            var isUsingPropertiesOrderAttribute = _t.GetType().GetProperties().Where(p => p.GetCustomAttributes(true).All(a => !(a is BulkCopyIgnore))).Any(p => p.GetCustomAttributes(true).Any(a => a is BulkCopyOrder));
            int i = 1;
            foreach (var p in _t.GetType().GetProperties().Where(prop => !prop.GetCustomAttributes(true).Any(a => a is BulkCopyIgnore)))
            {
                if (isUsingPropertiesOrderAttribute)
                {
                    foreach (BulkCopyOrder a in p.GetCustomAttributes(true).Where(a => a is BulkCopyOrder))
                    {
                        propertiesOrder.Add(p.Name, a.Order);
                    }
                    if (!propertiesOrder.ContainsKey(p.Name))
                    {
                       // In ordered mode, properties without BulkCopyOrder get int.MaxValue, so
                       // they follow every ordered one and sort among themselves by name; A(Order
                       // 2), B(none), C(Order 1) gives columns C, A, B.
                       propertiesOrder.Add(p.Name, int.MaxValue);
                    }
                }
                else
                {
                    // Without the attribute the key is the position in the GetProperties result,
                    // starting at 1.
                    propertiesOrder.Add(p.Name, i);
                }

                i++;
            }
            return propertiesOrder;
        }

        public void AddToDataTable(T t)
        {
            // Values are read by name through the argument's runtime type.
            Dictionary<string, object> propertiesValue = _lookAtPropertiesOrder.ToDictionary(p => p.Name, p => t.GetType().GetProperty(p.Name).GetValue(t, null));
            List<object> rowValues = _propertiesOrder.OrderBy(c => c.Value).ThenBy(c => c.Key).Select(prop => propertiesValue[prop.Key]).ToList();
            _dataTable.Rows.Add(rowValues.ToArray());
        }

        #endregion Api

        #region privates

        private void SaveToDataBase(DataTable dt, bool withDataTableClearing)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        SaveToDataBase(dt, transaction, connection);
                        transaction.Commit();
                        // The buffer is cleared only after Commit succeeds.
                        if (withDataTableClearing)
                            dt.Rows.Clear();
                    }
                    catch (TimeoutException)
                    {
                        // On a timeout the rows are resent in chunks of a tenth of the count, each
                        // through its own connection and transaction. With 1,000 rows, chunkSize
                        // is 100, and passes at 0, 100, ..., 1000 send rows 1-100, 101-200, and so
                        // on, with the last pass sending none.
                        DataTable dt2 = dt.Clone();

                        int totalRows = dt.Rows.Count;
                        int intUpperbound = 0;
                        int chunkSize = totalRows / 10;

                        while (intUpperbound <= totalRows)
                        {
                            int a = 0;
                            dt2.Rows.Clear();

                            foreach (DataRow row in dt.Rows)
                            {
                                a++;
                                if (a <= intUpperbound)
                                    continue;
                                if (a > intUpperbound + chunkSize)
                                    break;

                                dt2.Rows.Add(row.ItemArray);
                            }

                            // dt2 shares dt's columns and is emptied at the start of each pass, so
                            // each pass sends only its own chunk.
                            SaveToDataBase(dt2, withDataTableClearing);
                            intUpperbound = intUpperbound + chunkSize;
                        }
                        if (withDataTableClearing)
                            dt.Rows.Clear();
                    }
                    catch (Exception)
                    {
                        // Any other failure rolls back the batch and rethrows, leaving the buffer
                        // unchanged.
                        transaction.Rollback();
                        throw;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        private DataTable InitiateDataTable(string tablename)
        {
            var dt = new DataTable { TableName = string.Format("[{0}]", tablename) };
            Dictionary<string, Type> tempPropertyInfo = _lookAtPropertiesOrder.ToDictionary(p => p.Name, p => p.PropertyType);

            foreach (KeyValuePair<string, int> prop in _propertiesOrder.OrderBy(c => c.Value).ThenBy(c => c.Key))
            {
                // DataTable columns cannot be Nullable<T>, so the column takes the underlying type
                // and AllowDBNull carries the nullability.
                DataColumn col = dt.Columns.Add(prop.Key, GetGenericType(tempPropertyInfo[prop.Key]));

                if (tempPropertyInfo[prop.Key].ToString().Contains("System.Nullable"))
                    col.AllowDBNull = true;
            }
            return dt;
        }

        private static void SaveToDataBase(DataTable dt, SqlTransaction transaction, SqlConnection connection)
        {
            // Mapping each column to a same-named destination column matches columns by name, not
            // by position.
            var bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, transaction) { DestinationTableName = dt.TableName };
            foreach (DataColumn col in dt.Columns)
                bulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);

            bulkCopy.WriteToServer(dt);
        }

        private static Type GetGenericType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                return Nullable.GetUnderlyingType(type);
            return type;
        }

        #endregion privates

        /// <summary>
        /// Returns the live buffer, so changes made through it affect the next save.
        /// </summary>
        public DataTable GetData()
        {
            return _dataTable;
        }
    }
}
