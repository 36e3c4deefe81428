// Stand-in for Microsoft SQL Server (not SQL Server, not a T-SQL engine): listens on 127.0.0.1 for the TDS protocol
// of System.Data.SqlClient and hands every statement on to PostgreSQL through Npgsql. Any login is accepted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace SqlServer
{
    public class Servidor
    {
        public string Postgres { get; }
        public int Porta { get; private set; }
        TcpListener ouvinte;
        Dictionary<string, Rotina> rotinas = new Dictionary<string, Rotina>();

        Servidor(string postgres)
        {
            Postgres = postgres;
        }

        /// <summary>Creates the helper objects in PostgreSQL, runs the T-SQL scripts (split at GO lines) and starts
        /// listening on 127.0.0.1:<paramref name="porta"/> (0: a free port).</summary>
        public static Servidor Iniciar(int porta, string postgres, IEnumerable<string> scripts)
        {
            var s = new Servidor(postgres);
            using (var pg = new NpgsqlConnection(postgres))
            {
                pg.Open();
                using (var leitor = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Catalogo.sql")))
                using (var cmd = new NpgsqlCommand(leitor.ReadToEnd(), pg))
                    cmd.ExecuteNonQuery();
                s.RecarregarRotinas(pg, null);
            }
            using (var sessao = new Sessao(s, null))
            {
                foreach (string arquivo in scripts)
                {
                    // Only a line holding GO alone splits batches; a line such as GO 5, which
                    // sqlcmd reads as a repeat count, stays inside the batch text.
                    foreach (string lote in Regex.Split(File.ReadAllText(arquivo), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (string.IsNullOrWhiteSpace(lote)) continue;
                        var r = new Resposta();
                        // The first failing batch stops start-up with an exception, while sqlcmd
                        // by default reports the error and goes on with the next batch.
                        if (!sessao.Lote(lote, new Dictionary<string, string>(), r, 0xFD))
                            throw new Exception(arquivo + ": " + sessao.UltimoErro + "\n" + lote);
                    }
                }
            }
            // The listener binds to the loopback address only, so no other machine can connect,
            // unlike a SQL Server instance set up for TCP.
            s.ouvinte = new TcpListener(IPAddress.Loopback, porta);
            s.ouvinte.Start();
            s.Porta = ((IPEndPoint)s.ouvinte.LocalEndpoint).Port;
            new Thread(s.Aceitar) { IsBackground = true }.Start();
            return s;
        }

        void Aceitar()
        {
            while (true)
            {
                TcpClient cliente;
                try { cliente = ouvinte.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() =>
                {
                    try
                    {
                        cliente.NoDelay = true;
                        using (var sessao = new Sessao(this, cliente.GetStream())) sessao.Atender();
                    }
                    catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
                    catch (Exception e) { Console.Error.WriteLine(e); }
                    finally { cliente.Dispose(); }
                }) { IsBackground = true }.Start();
            }
        }

        public void Parar()
        {
            ouvinte.Stop();
        }

        public Rotina Rotina(string nome)
        {
            lock (rotinas) return rotinas.TryGetValue(nome.ToUpperInvariant(), out var r) ? r : null;
        }

        public void RecarregarRotinas(NpgsqlConnection pg, NpgsqlTransaction transacao)
        {
            var novas = new Dictionary<string, Rotina>();
            using (var cmd = new NpgsqlCommand("SELECT name, type, parametros, corpo FROM sys.ss_rotinas", pg, transacao))
            using (var leitor = cmd.ExecuteReader())
            {
                while (leitor.Read())
                {
                    var r = new Rotina { Tipo = leitor.GetString(1), Fonte = leitor.GetString(3) };
                    foreach (string p in leitor.GetString(2).Split(';', StringSplitOptions.RemoveEmptyEntries))
                    {
                        int espaco = p.IndexOf(' ');
                        r.Parametros.Add((p.Substring(0, espaco), p.Substring(espaco + 1)));
                    }
                    novas[leitor.GetString(0)] = r;
                }
            }
            lock (rotinas) rotinas = novas;
        }
    }

    public static class Program
    {
        /// <summary>SqlServer [port] [postgres-connection-string] [script.sql ...]; or the environment variables
        /// SQLSERVER_PORTA and SQLSERVER_POSTGRES.</summary>
        public static int Main(string[] args)
        {
            // With no argument and no environment variable the port is 14330, not SQL Server's
            // usual 1433.
            int porta = args.Length > 0 ? int.Parse(args[0]) : int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_PORTA") ?? "14330");
            string postgres = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_POSTGRES")
                ?? "Host=127.0.0.1;Port=5432;Username=classes;Password=classes;Database=classes";
            try
            {
                var s = Servidor.Iniciar(porta, postgres, args.Skip(2));
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + s.Porta + ", handing on to PostgreSQL");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
