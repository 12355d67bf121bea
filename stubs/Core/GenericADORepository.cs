// Stand-in for the maker's Core library, which no registry serves: the generic ADO.NET
// repository that codOutlayCodeRepository extends, with only the members the project calls.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace Core.Repository
{
    /// <summary>
    /// Runs the SQL that the derived class builds on a connection from DbProviderFactories. Each
    /// @Name in the SQL is bound from the model's property of that name (null as DBNull), and rows
    /// are read back into T by column name.
    /// </summary>
    public abstract class GenericADORepository<T> : IDisposable where T : class, new()
    {
        private readonly string _connectionString;
        private readonly DbProviderFactory _factory;

        protected GenericADORepository(string pConnectionString, string pProviderName)
        {
            _connectionString = pConnectionString;
            _factory = DbProviderFactories.GetFactory(pProviderName);
        }

        protected abstract string SelectSQL();
        protected abstract string SelectAnySQL(string pSELECT, string pWHERE, string pORDER);
        protected abstract string InsertSQL();
        protected abstract string DeleteSQL(string pWHERE);
        protected abstract string UpdateSQL(string pSET, string pWHERE);

        public IEnumerable<T> SelectData(T pDataModel)
        {
            return Query(SelectSQL(), pDataModel);
        }

        public IEnumerable<T> SelectAnyData(string pSELECT, string pWHERE, string pORDER, T pDataModel)
        {
            return Query(SelectAnySQL(pSELECT, pWHERE, pORDER), pDataModel);
        }

        public int InsertData(T pDataModel)
        {
            return Execute(InsertSQL(), pDataModel);
        }

        public int UpdateData(T pDataModel)
        {
            return Execute(UpdateSQL("", ""), pDataModel);
        }

        public int DeleteData(T pDataModel)
        {
            return Execute(DeleteSQL(""), pDataModel);
        }

        /// <summary>
        /// Each call opens and closes its own connection, so there is nothing left to release.
        /// </summary>
        public void Dispose()
        {
        }

        private int Execute(string pSQL, T pDataModel)
        {
            using (DbConnection conn = Open())
            using (DbCommand cmd = Command(conn, pSQL, pDataModel))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        private List<T> Query(string pSQL, T pDataModel)
        {
            var result = new List<T>();
            using (DbConnection conn = Open())
            using (DbCommand cmd = Command(conn, pSQL, pDataModel))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var prop = typeof(T).GetProperty(reader.GetName(i));
                        if (prop != null && !reader.IsDBNull(i))
                        {
                            Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                            prop.SetValue(item, Convert.ChangeType(reader.GetValue(i), type));
                        }
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        private DbConnection Open()
        {
            DbConnection conn = _factory.CreateConnection();
            conn.ConnectionString = _connectionString;
            conn.Open();
            return conn;
        }

        private static DbCommand Command(DbConnection pConn, string pSQL, T pDataModel)
        {
            DbCommand cmd = pConn.CreateCommand();
            cmd.CommandText = pSQL;
            if (pDataModel == null)
            {
                return cmd;
            }
            foreach (string name in Regex.Matches(pSQL, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct())
            {
                var prop = typeof(T).GetProperty(name);
                if (prop != null)
                {
                    DbParameter param = cmd.CreateParameter();
                    param.ParameterName = "@" + name;
                    param.Value = prop.GetValue(pDataModel) ?? DBNull.Value;
                    cmd.Parameters.Add(param);
                }
            }
            return cmd;
        }
    }
}
