/*
 * Stand-in for the SQL Server Compact provider services: hands queries and updates on to
 * System.Data.SQLite's EF6 provider, and adds what that provider lacks for this code: a database
 * that is a file (exists, create, delete), one fixed manifest token, and a manifest that also
 * knows the store types ntext and image which the entities name.
 */
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SqlServerCompact
{
    public class CompactProviderServices : DbProviderServices
    {
        /// <summary>
        /// GUIDs are bound as binary by System.Data.SQLite's connections, so the manifest says so.
        /// </summary>
        public const string ManifestToken = "BinaryGUID=True";

        // Made on first use: EF's configuration must be set before SQLite's provider is touched.
        private static readonly Lazy<DbProviderServices> Sqlite = new Lazy<DbProviderServices>(() =>
            (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices)));

        private static readonly Lazy<DbProviderManifest> SqliteManifest =
            new Lazy<DbProviderManifest>(() => Sqlite.Value.GetProviderManifest(ManifestToken));

        private static readonly Lazy<CompactProviderManifest> Manifest =
            new Lazy<CompactProviderManifest>(() => new CompactProviderManifest(SqliteManifest.Value));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            // SQLite's SQL generator works with its own manifest type.
            return Sqlite.Value.CreateCommandDefinition(SqliteManifest.Value, commandTree);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return Manifest.Value;
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return File.Exists(DatabaseFile(connection));
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLiteConnection.CreateFile(DatabaseFile(connection));
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            File.Delete(DatabaseFile(connection));
        }

        private static string DatabaseFile(DbConnection connection)
        {
            return new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;
        }
    }

    /// <summary>
    /// SQLite's own manifest with two more store types: ntext (unbounded Unicode text) and image
    /// (unbounded binary).
    /// </summary>
    public class CompactProviderManifest : DbXmlEnabledProviderManifest
    {
        private readonly DbProviderManifest sqlite;

        public CompactProviderManifest(DbProviderManifest sqlite)
            : base(ManifestXml())
        {
            this.sqlite = sqlite;
        }

        private static XmlReader ManifestXml()
        {
            var document = XDocument.Load(typeof(SQLiteProviderFactory).Assembly
                .GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"));
            var types = document.Root.Elements().First(e => e.Name.LocalName == "Types");
            foreach (var (name, like) in new[] { ("ntext", "nvarchar"), ("image", "blob") })
            {
                var type = new XElement(types.Elements().First(e => (string)e.Attribute("Name") == like));
                type.SetAttributeValue("Name", name);
                types.Add(type);
            }
            return document.CreateReader();
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            switch (storeType.EdmType.Name)
            {
                case "ntext":
                    return TypeUsage.CreateStringTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.String), true, false);
                case "image":
                    return TypeUsage.CreateBinaryTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Binary), false);
                default:
                    return sqlite.GetEdmType(storeType);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            // The same store type as SQLite's, but this manifest's own instance of it.
            var storeType = sqlite.GetStoreType(edmType);
            return TypeUsage.Create(GetStoreTypes().First(t => t.Name == storeType.EdmType.Name), storeType.Facets);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            return sqlite.GetInformation(informationType);
        }
    }
}
