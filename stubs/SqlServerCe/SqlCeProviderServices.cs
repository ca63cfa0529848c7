// Stand-in for the SQL Server Compact 4.0 provider (SQL Server Compact has no Linux build). Registered
// under the invariant name System.Data.SqlServerCe.4.0 in the program's App.config, it hands the work on
// to System.Data.SQLite and its EF6 provider, and bridges what they lack on this platform: the connection
// string that SqlCeConnectionFactory builds, the provider manifest, last_rows_affected(), and the database
// operations that DropCreateDatabaseIfModelChanges calls.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace SqlServerCe
{
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        static readonly DbProviderServices sqlite = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

        static SqlCeProviderServices()
        {
            SQLiteConnection.Changed += OnChanged;
        }

        /// <summary>
        /// SqlCeConnectionFactory gives "Data Source={context}.sdf; Data Source={folder}\{name}.sdf": the
        /// last value is the file meant, and SQLite takes the backslash literally.
        /// </summary>
        static void OnChanged(object sender, ConnectionEventArgs e)
        {
            if (e.EventType == SQLiteConnectionEventType.ConnectionStringPreview)
            {
                e.Result = "Data Source=" + DataSource(e.Result);
            }
            else if (e.EventType == SQLiteConnectionEventType.SqlStringPreview && e.Result != null)
            {
                // last_rows_affected() exists only in the Windows interop build.
                e.Result = e.Result.Replace("last_rows_affected()", "changes()");
            }
        }

        static string DataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return ((string)builder["Data Source"]).Replace('\\', '/');
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "ISO8601";
        }

        /// <summary>
        /// The SQLite manifest's constructor calls a method that this System.Data.SQLite lacks, so the
        /// manifest is built from its own XML with the defaults that constructor would set.
        /// </summary>
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            var type = typeof(SQLiteProviderFactory).Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
            var manifest = FormatterServices.GetUninitializedObject(type);
            var xml = type.GetMethod("GetProviderManifest", flags).Invoke(null, null);
            typeof(DbXmlEnabledProviderManifest).GetConstructor(flags, null, new[] { typeof(XmlReader) }, null).Invoke(manifest, new[] { xml });
            type.GetMethod("SetFromOptions", flags).Invoke(manifest, new object[] { null });
            return (DbProviderManifest)manifest;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return sqlite.CreateCommandDefinition(providerManifest, commandTree);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return File.Exists(DataSource(connection.ConnectionString));
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            connection.Open();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = DbCreateDatabaseScript(null, storeItemCollection);
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                connection.Close();
            }
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(DataSource(connection.ConnectionString));
        }

        /// <summary>
        /// CREATE TABLE for every entity set of the store model; an identity key counts up as
        /// INTEGER PRIMARY KEY AUTOINCREMENT.
        /// </summary>
        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            var script = new List<string>();
            foreach (var set in storeItemCollection.GetItems<EntityContainer>().SelectMany(c => c.BaseEntitySets.OfType<EntitySet>()))
            {
                var keys = set.ElementType.KeyMembers;
                var columns = set.ElementType.Properties.Select(p =>
                    keys.Count == 1 && keys.Contains(p) && p.IsStoreGeneratedIdentity
                        ? Quote(p.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT"
                        : Quote(p.Name) + " " + p.TypeUsage.EdmType.Name + (p.Nullable ? "" : " NOT NULL")).ToList();
                if (!columns.Any(c => c.EndsWith("AUTOINCREMENT")))
                {
                    columns.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(k => Quote(k.Name))) + ")");
                }
                script.Add("CREATE TABLE " + Quote(set.Table ?? set.Name) + " (" + string.Join(", ", columns) + ");");
            }
            return string.Join("\n", script);
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
