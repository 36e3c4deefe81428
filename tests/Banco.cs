using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using Npgsql;
using SqlServer;
using Xunit;

namespace Classes.Tests
{
    /// <summary>A fresh PostgreSQL database behind the SQL Server stand-in, with the schema script and the tests' data.
    /// The default connection of the library points at it through the test run's configuration file.</summary>
    public class Banco : IDisposable
    {
        public static readonly string Postgres = Environment.GetEnvironmentVariable("CLASSES_POSTGRES")
            ?? "Host=127.0.0.1;Port=5432;Username=classes;Password=classes";
        public string ConString { get; }
        readonly Servidor servidor;
        /// <summary>
        /// Each fixture gets its own database name, so separate runs on the same PostgreSQL server
        /// do not collide.
        /// </summary>
        readonly string nome = "classes_teste_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public Banco() : this("Classes.sql", "Dados.sql")
        {
            // Rewrites the run's configuration file so that the library's default connection, read
            // under this key, reaches this database. Removing the key first keeps Add from meeting
            // an existing entry.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            const string chave = "Classes.Properties.Settings.TESTEConnectionString";
            config.ConnectionStrings.ConnectionStrings.Remove(chave);
            config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(chave, ConString, "System.Data.SqlClient"));
            config.Save(ConfigurationSaveMode.Modified);
            // Without the refresh, ConfigurationManager keeps serving its cached section instead
            // of the saved file.
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        /// <summary>A database of its own with only the given scripts, as a new user starts one; the default connection stays.</summary>
        internal Banco(params string[] scripts)
        {
            // Setting pt-BR for every thread makes dates read and written as day/month and
            // decimals use a comma.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
            Executar("CREATE DATABASE " + nome);
            // Script names are resolved against the test output directory.
            servidor = Servidor.Iniciar(0, Postgres + ";Database=" + nome, scripts.Select(s => Path.Combine(AppContext.BaseDirectory, s)).ToArray());
            ConString = "Data Source=127.0.0.1," + servidor.Porta + ";Initial Catalog=GERADOR;User ID=gerador;Password=gerador;Encrypt=False";
        }

        /// <summary>A value read straight from the database, to check what a job wrote.</summary>
        public object Valor(string sql)
        {
            using (var c = new SqlConnection(ConString))
            using (var cmd = new SqlCommand(sql, c))
            {
                c.Open();
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // Pools are cleared and the server stopped before the drop, so no open connection
            // holds the database. FORCE ends any session still left.
            SqlConnection.ClearAllPools();
            servidor.Parar();
            NpgsqlConnection.ClearAllPools();
            Executar("DROP DATABASE IF EXISTS " + nome + " WITH (FORCE)");
        }

        static void Executar(string sql)
        {
            // The work runs in the postgres database, because a database cannot be created or
            // dropped from a connection to itself.
            using (var c = new NpgsqlConnection(Postgres + ";Database=postgres"))
            using (var cmd = new NpgsqlCommand(sql, c))
            {
                c.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }

    [CollectionDefinition("Banco")]
    public class BancoColecao : ICollectionFixture<Banco> { }
}
