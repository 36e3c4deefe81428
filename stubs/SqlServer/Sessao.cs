// Stand-in for Microsoft SQL Server (not SQL Server, not a T-SQL engine): one client connection. Reads TDS requests,
// runs their T-SQL on its own PostgreSQL connection and writes the replies. Routines written in T-SQL are kept as
// text and expanded where they are called; triggers are recorded (sys.triggers, OBJECT_ID) but their bodies never run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Npgsql;

namespace SqlServer
{
    public class Sessao : IDisposable
    {
        const int TamanhoPacote = 4096;
        readonly Servidor servidor;
        readonly Stream rede;
        readonly NpgsqlConnection pg;
        NpgsqlTransaction transacao;
        long idTransacao;
        public string UltimoErro;
        byte idPacote;

        public Sessao(Servidor servidor, Stream rede)
        {
            this.servidor = servidor;
            this.rede = rede;
            pg = new NpgsqlConnection(servidor.Postgres);
            pg.Open();
            using (var cmd = new NpgsqlCommand("SET search_path = public, sys; SET DateStyle = 'ISO, DMY'", pg)) cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            pg.Dispose();
            rede?.Dispose();
        }

        // ---------------------------------------------------------------- TDS

        public void Atender()
        {
            while (true)
            {
                var (tipo, status, dados) = LerMensagem();
                if (dados == null) return;
                // A reset-connection flag only rolls back an open transaction here. SQL Server
                // also resets the rest of the session's state, such as its SET options and
                // temporary tables.
                if ((status & 0x08) != 0 && transacao != null) { transacao.Rollback(); transacao = null; }
                var r = new Resposta();
                switch (tipo)
                {
                    case 0x12:
                        Enviar(Resposta.PreLogin());
                        continue;
                    case 0x10:
                        // The login is answered without checking the user name or password, and
                        // any database name is accepted. SQL Server authenticates the login and
                        // rejects a database that does not exist.
                        var login = new Leitor(dados, 68);
                        int posBanco = login.UShort(), tamBanco = login.UShort();
                        string banco = tamBanco > 0 ? Encoding.Unicode.GetString(dados, posBanco, tamBanco * 2) : "master";
                        // The reply always carries this fixed packet size, whatever size the
                        // client asked for in its login. SQL Server grants the size the client
                        // requested, within its limits.
                        r.Login(banco, TamanhoPacote);
                        break;
                    case 0x01:
                        {
                            var l = new Leitor(dados);
                            l.PularCabecalhos();
                            string sql = Encoding.Unicode.GetString(dados, l.Pos, dados.Length - l.Pos);
                            Lote(sql, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), r, 0xFD);
                        }
                        break;
                    case 0x03:
                        Rpc(dados, r);
                        break;
                    case 0x0E:
                        GerenciarTransacao(dados, r);
                        break;
                    case 0x06:
                        r.Done(0xFD, 0x20, 0, 0);
                        break;
                    default:
                        r.Erro("TDS message type 0x" + tipo.ToString("X2") + " is not handled by the stand-in");
                        r.Done(0xFD, 0x02, 0, 0);
                        break;
                }
                Enviar(r.Dados.ToArray());
            }
        }

        (int tipo, int status, byte[] dados) LerMensagem()
        {
            var ms = new MemoryStream();
            var cabecalho = new byte[8];
            int tipo = 0, status = 0, primeiroStatus = 0;
            bool primeiro = true;
            do
            {
                if (!LerTudo(cabecalho, 8)) return (0, 0, null);
                tipo = cabecalho[0];
                status = cabecalho[1];
                if (primeiro) { primeiroStatus = status; primeiro = false; }
                int tamanho = (cabecalho[2] << 8 | cabecalho[3]) - 8;
                var corpo = new byte[tamanho];
                if (!LerTudo(corpo, tamanho)) return (0, 0, null);
                ms.Write(corpo, 0, tamanho);
            } while ((status & 0x01) == 0);
            return (tipo, primeiroStatus, ms.ToArray());
        }

        bool LerTudo(byte[] b, int n)
        {
            int lidos = 0;
            while (lidos < n)
            {
                int k = rede.Read(b, lidos, n - lidos);
                if (k <= 0) return false;
                lidos += k;
            }
            return true;
        }

        void Enviar(byte[] dados)
        {
            int pos = 0;
            do
            {
                int n = Math.Min(TamanhoPacote - 8, dados.Length - pos);
                int total = n + 8;
                bool ultimo = pos + n >= dados.Length;
                var pacote = new byte[total];
                pacote[0] = 0x04; pacote[1] = (byte)(ultimo ? 1 : 0);
                pacote[2] = (byte)(total >> 8); pacote[3] = (byte)total;
                pacote[6] = ++idPacote;
                Array.Copy(dados, pos, pacote, 8, n);
                rede.Write(pacote, 0, total);
                pos += n;
            } while (pos < dados.Length);
            rede.Flush();
        }

        void Rpc(byte[] dados, Resposta r)
        {
            var l = new Leitor(dados);
            l.PularCabecalhos();
            int tamNome = l.UShort();
            // Of the procedures called by number, only sp_executesql (10) is known here. Any other
            // number becomes the name "?", where SQL Server runs its other numbered system
            // procedures such as sp_prepare.
            string procedimento = tamNome == 0xFFFF ? (l.UShort() == 10 ? "sp_executesql" : "?") : l.Unicode(tamNome);
            l.UShort();
            var valores = new List<(string nome, string literal)>();
            try
            {
                while (!l.Fim) valores.Add(l.Parametro());
            }
            catch (Exception e)
            {
                r.Erro(e.Message);
                r.Done(0xFE, 0x02, 0, 0);
                return;
            }
            string sql;
            var parametros = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (procedimento.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var texto = Lexico.Separar(valores[0].literal);
                sql = texto.Count == 1 ? texto[0].Texto : "";
                foreach (var v in valores.Skip(2)) parametros[v.nome] = v.literal;
            }
            else
                sql = "EXEC " + procedimento + " " + string.Join(", ", valores.Select(v => (v.nome.Length > 0 ? v.nome + " = " : "") + v.literal));
            bool ok = Lote(sql, parametros, r, 0xFF);
            // The return status token always carries 0, where SQL Server sends the value the
            // procedure returned.
            r.Byte(0x79); r.Int(0);
            r.Done(0xFE, ok ? 0 : 0x02, 0, 0);
        }

        void GerenciarTransacao(byte[] dados, Resposta r)
        {
            var l = new Leitor(dados);
            l.PularCabecalhos();
            int pedido = l.UShort();
            var antigo = BitConverter.GetBytes(idTransacao);
            // Only begin, commit and rollback requests change anything here. A save point or any
            // other transaction request just gets a DONE, where SQL Server acts on it.
            if (pedido == 5)
            {
                transacao?.Rollback();
                transacao = pg.BeginTransaction();
                idTransacao++;
                r.EnvChange(8, BitConverter.GetBytes(idTransacao), new byte[0], false);
            }
            else if (pedido == 7 || pedido == 8)
            {
                try
                {
                    if (pedido == 7) transacao?.Commit(); else transacao?.Rollback();
                }
                catch (Exception e)
                {
                    r.Erro(e.Message);
                }
                transacao = null;
                r.EnvChange(pedido == 7 ? 9 : 10, new byte[0], antigo, false);
            }
            r.Done(0xFD, 0, 0, 0);
        }

        // ---------------------------------------------------------------- T-SQL

        /// <summary>Runs a batch, writing its results; false when it stopped at an error.</summary>
        public bool Lote(string sql, Dictionary<string, string> parametros, Resposta r, int tokenDone)
        {
            bool ok = true;
            try
            {
                var tokens = Substituir(Lexico.Separar(sql), parametros);
                foreach (var instrucao in Traducao.Instrucoes(tokens))
                    Executar(instrucao, sql, r, tokenDone);
            }
            catch (Exception e)
            {
                // Errors carry PostgreSQL's message text, so clients see PostgreSQL wording rather
                // than SQL Server's messages.
                UltimoErro = e is PostgresException pe ? pe.MessageText : e.Message;
                r.Erro(UltimoErro);
                ok = false;
            }
            if (tokenDone == 0xFD) r.Done(0xFD, ok ? 0 : 0x02, 0, 0);
            return ok;
        }

        static List<Token> Substituir(List<Token> tokens, Dictionary<string, string> parametros)
        {
            return tokens.Select(t => t.Tipo == TipoToken.Parametro && parametros.TryGetValue(t.Texto, out var v)
                ? new Token(TipoToken.Literal, v, t.Inicio, t.Fim) : t).ToList();
        }

        void Executar(Instrucao instrucao, string fonte, Resposta r, int tokenDone)
        {
            switch (instrucao)
            {
                case Bloco b:
                    foreach (var i in b.Itens) Executar(i, fonte, r, tokenDone);
                    break;
                case Se se:
                    var cond = Expandir(se.Condicao);
                    object v = Escalar("SELECT CASE WHEN " + Traducao.ParaPostgres(cond) + " THEN 1 ELSE 0 END");
                    var ramo = Convert.ToInt32(v) == 1 ? se.Entao : se.Senao;
                    if (ramo != null) Executar(ramo, fonte, r, tokenDone);
                    break;
                case Simples s:
                    ExecutarSimples(s.Tokens, fonte, r, tokenDone);
                    break;
            }
        }

        void ExecutarSimples(List<Token> t, string fonte, Resposta r, int tokenDone)
        {
            t = new List<Token>(t);
            Traducao.SemDbo(t);
            Token k = t[0];
            Token k1 = t.Count > 1 ? t[1] : new Token(TipoToken.Simbolo, "");
            // PRINT, SET and USE statements and ALTER ... CHECK/NOCHECK CONSTRAINT are skipped
            // without effect. SQL Server would send the printed message, change session options or
            // the database, and toggle the constraint.
            if (k.E("PRINT") || k.E("SET") || k.E("USE") || (k.E("ALTER") && t.Count > 4 && (t[3].E("CHECK") || t[3].E("NOCHECK")) && t[4].E("CONSTRAINT")))
                return;
            if (k.E("CREATE") && (k1.E("FUNCTION") || k1.E("PROCEDURE") || k1.E("PROC"))) { CriarRotina(t, fonte); return; }
            if (k.E("CREATE") && k1.E("TRIGGER")) { CriarGatilho(t); return; }
            if (k.E("DROP") && k1.E("TRIGGER"))
            {
                Comando("DELETE FROM sys.ss_gatilhos WHERE name = upper(@n)", ("n", NomeObjeto(t, 2))).ExecuteNonQuery();
                return;
            }
            if (k.E("EXEC") || k.E("EXECUTE")) { Exec(t, r, tokenDone); return; }
            if (k.E("ALTER") && t.Exists(x => x.E("IDENTITY")) && Convert.ToInt32(Comando("SELECT count(*) FROM sys.columns WHERE object_id = sys.object_id(@t) AND is_identity",
                ("t", NomeObjeto(t, 2))).ExecuteScalar()) > 0)
                throw new Exception("Multiple identity columns specified for table '" + NomeObjeto(t, 2) + "'. Only one identity column per table is allowed.");

            string sql = Traducao.ParaPostgres(Expandir(t));
            using (var cmd = new NpgsqlCommand(sql, pg, transacao))
            using (var leitor = cmd.ExecuteReader())
            {
                if (leitor.FieldCount > 0)
                {
                    var res = new Resultado();
                    var esquema = leitor.GetColumnSchema();
                    for (int c = 0; c < leitor.FieldCount; c++)
                    {
                        string nome = leitor.GetName(c);
                        // Column names are upper-cased, where SQL Server returns them as the query
                        // wrote them.
                        res.Nomes.Add(nome == "?column?" ? "" : nome.ToUpperInvariant());
                        Type tipo = leitor.GetFieldType(c);
                        res.Tipos.Add(tipo == typeof(DateOnly) ? typeof(DateTime) : tipo == typeof(TimeOnly) ? typeof(TimeSpan) : tipo);
                        res.TiposPg.Add(leitor.GetDataTypeName(c));
                        var col = esquema[c];
                        res.Decimais.Add(col.NumericPrecision > 0 && col.NumericScale != null ? (col.NumericPrecision.Value, col.NumericScale.Value) : null);
                    }
                    while (leitor.Read())
                    {
                        var linha = new object[leitor.FieldCount];
                        for (int c = 0; c < linha.Length; c++)
                        {
                            object v = leitor.IsDBNull(c) ? null : leitor.GetValue(c);
                            linha[c] = v is DateOnly d ? d.ToDateTime(TimeOnly.MinValue) : v is TimeOnly h ? h.ToTimeSpan() : v;
                        }
                        res.Linhas.Add(linha);
                    }
                    res.Escrever(r);
                    r.Done(tokenDone, 0x01 | 0x10, 0xC1, res.Linhas.Count);
                }
                else
                {
                    leitor.Close();
                    bool conta = k.E("INSERT") || k.E("UPDATE") || k.E("DELETE");
                    r.Done(tokenDone, 0x01 | (conta ? 0x10 : 0), 0, conta ? Math.Max(0, leitor.RecordsAffected) : 0);
                }
            }
        }

        /// <summary>EXEC sp_executesql @statement = N'...' runs the string as a batch; EXEC p args runs a procedure.</summary>
        void Exec(List<Token> t, Resposta r, int tokenDone)
        {
            int i = 1;
            string nome = NomeObjeto(t, i);
            i = DepoisDoNome(t, i);
            var argumentos = Lexico.Argumentos(t, i - 1, t.Count);
            if (nome == "SP_EXECUTESQL")
            {
                var texto = argumentos[0].First(x => x.Tipo == TipoToken.Texto || x.Tipo == TipoToken.Literal);
                string sql = texto.Tipo == TipoToken.Texto ? texto.Texto : Lexico.Separar(texto.Texto)[0].Texto;
                // The embedded text runs without the parameter definitions and values that follow
                // it in the call, which SQL Server would bind.
                foreach (var instrucao in Traducao.Instrucoes(Lexico.Separar(sql))) Executar(instrucao, sql, r, tokenDone);
                return;
            }
            var rotina = servidor.Rotina(nome);
            if (rotina == null || rotina.Tipo != "P") throw new Exception("Could not find stored procedure '" + nome + "'.");
            var valores = new Dictionary<string, List<Token>>(StringComparer.OrdinalIgnoreCase);
            for (int a = 0; a < argumentos.Count; a++)
            {
                var arg = argumentos[a];
                if (arg.Count > 2 && arg[0].Tipo == TipoToken.Parametro && arg[1].Simbolo("=")) valores[arg[0].Texto] = arg.Skip(2).ToList();
                else if (a < rotina.Parametros.Count) valores[rotina.Parametros[a].nome] = arg;
            }
            var corpo = rotina.Corpo(valores);
            foreach (var instrucao in Traducao.Instrucoes(corpo)) Executar(instrucao, rotina.Fonte, r, tokenDone);
        }

        /// <summary>Expands the calls of T-SQL functions: table functions become subqueries, scalar ones expressions.</summary>
        List<Token> Expandir(List<Token> entrada)
        {
            var t = new List<Token>(entrada);
            Traducao.SemDbo(t);
            // Function calls are inlined as text, and calls still left after ten rounds stay
            // unexpanded, where SQL Server calls the function at run time.
            for (int volta = 0; volta < 10; volta++)
            {
                bool mudou = false;
                for (int i = t.Count - 2; i >= 0; i--)
                {
                    if (!t[i].Identificador || !t[i + 1].Simbolo("(") || (i > 0 && t[i - 1].Simbolo("."))) continue;
                    var rotina = servidor.Rotina(t[i].Texto.ToUpperInvariant());
                    if (rotina == null || rotina.Tipo == "P") continue;
                    int fecha = Lexico.Fecha(t, i + 1);
                    var args = Lexico.Argumentos(t, i + 1, fecha);
                    var valores = new Dictionary<string, List<Token>>(StringComparer.OrdinalIgnoreCase);
                    for (int a = 0; a < args.Count && a < rotina.Parametros.Count; a++) valores[rotina.Parametros[a].nome] = args[a];
                    var novo = new List<Token> { new Token(TipoToken.Simbolo, "(") };
                    novo.AddRange(rotina.Corpo(valores));
                    novo.Add(new Token(TipoToken.Simbolo, ")"));
                    Traducao.SemDbo(novo);
                    Token seguinte = fecha + 1 < t.Count ? t[fecha + 1] : null;
                    bool temApelido = seguinte != null && (seguinte.E("AS") || (seguinte.Identificador && !Traducao.Reservada(seguinte.Texto)));
                    if (rotina.Tipo == "IF" && !temApelido) { novo.Add(new Token(TipoToken.Palavra, "AS")); novo.Add(new Token(TipoToken.Palavra, t[i].Texto)); }
                    t.RemoveRange(i, fecha - i + 1);
                    t.InsertRange(i, novo);
                    mudou = true;
                }
                if (!mudou) break;
            }
            return t;
        }

        void CriarRotina(List<Token> t, string fonte)
        {
            string tipo;
            int i = 2;
            string nome = NomeObjeto(t, i);
            i = DepoisDoNome(t, i);
            int inicioParam = i, fimParam;
            bool funcao = t[1].E("FUNCTION");
            if (funcao)
            {
                fimParam = Lexico.Fecha(t, i);
                inicioParam++;
                i = fimParam + 1;
            }
            else
            {
                if (t[i].Simbolo("(")) { fimParam = Lexico.Fecha(t, i); inicioParam++; }
                else { fimParam = i; while (fimParam < t.Count && !t[fimParam].E("AS")) fimParam++; }
                i = fimParam;
            }
            var parametros = new List<string>();
            foreach (var p in Lexico.Argumentos(t, inicioParam - 1, fimParam).Where(a => a.Count > 1))
            {
                var tipoP = new List<Token>(p.Skip(1).Where(x => !x.E("AS") && !x.E("OUTPUT") && !x.E("OUT")));
                int igual = tipoP.FindIndex(x => x.Simbolo("="));
                if (igual >= 0) tipoP.RemoveRange(igual, tipoP.Count - igual);
                parametros.Add(p[0].Texto + " " + Traducao.ParaPostgres(tipoP));
            }
            while (i < t.Count && !t[i].E("AS")) i++;
            int inicioCorpo = i + 1, fimCorpo = t.Count - 1;
            if (funcao && t[i - 1].E("TABLE"))
            {
                tipo = "IF";
                while (inicioCorpo < t.Count && t[inicioCorpo].E("RETURN")) inicioCorpo++;
                if (t[inicioCorpo].Simbolo("(")) { fimCorpo = Lexico.Fecha(t, inicioCorpo) - 1; inicioCorpo++; }
            }
            else if (funcao)
            {
                tipo = "FN";
                while (inicioCorpo < t.Count && (t[inicioCorpo].E("BEGIN") || t[inicioCorpo].E("RETURN"))) inicioCorpo++;
                if (t[fimCorpo].E("END")) fimCorpo--;
            }
            else tipo = "P";
            string corpo = fonte.Substring(t[inicioCorpo].Inicio, t[fimCorpo].Fim - t[inicioCorpo].Inicio);
            Comando("DELETE FROM sys.ss_rotinas WHERE name = @n; INSERT INTO sys.ss_rotinas (name, type, parametros, corpo) VALUES (@n, @t, @p, @c)",
                ("n", nome), ("t", tipo), ("p", string.Join(";", parametros)), ("c", corpo)).ExecuteNonQuery();
            servidor.RecarregarRotinas(pg, transacao);
        }

        void CriarGatilho(List<Token> t)
        {
            string nome = NomeObjeto(t, 2);
            int on = t.FindIndex(x => x.E("ON"));
            string tabela = NomeObjeto(t, on + 1);
            Comando("DELETE FROM sys.ss_gatilhos WHERE name = @n; INSERT INTO sys.ss_gatilhos (name, parent_object_id) VALUES (@n, object_id(@t))",
                ("n", nome), ("t", tabela)).ExecuteNonQuery();
        }

        /// <summary>The name at t[i] (schema prefixes left out), in upper case.</summary>
        static string NomeObjeto(List<Token> t, int i)
        {
            string nome = "";
            for (; i < t.Count && t[i].Identificador; i += 2)
            {
                nome = t[i].Texto;
                if (i + 1 >= t.Count || !t[i + 1].Simbolo(".")) break;
            }
            return nome.ToUpperInvariant();
        }

        static int DepoisDoNome(List<Token> t, int i)
        {
            while (i + 2 < t.Count && t[i + 1].Simbolo(".")) i += 2;
            return i + 1;
        }

        NpgsqlCommand Comando(string sql, params (string nome, object valor)[] parametros)
        {
            var cmd = new NpgsqlCommand(sql, pg, transacao);
            foreach (var p in parametros) cmd.Parameters.AddWithValue(p.nome, p.valor);
            return cmd;
        }

        object Escalar(string sql)
        {
            using (var cmd = new NpgsqlCommand(sql, pg, transacao)) return cmd.ExecuteScalar();
        }
    }

    /// <summary>A T-SQL function or procedure kept as text.</summary>
    public class Rotina
    {
        public string Tipo, Fonte;
        public List<(string nome, string tipo)> Parametros = new List<(string, string)>();

        /// <summary>The body's tokens with each parameter replaced by CAST(argument AS type).</summary>
        public List<Token> Corpo(Dictionary<string, List<Token>> valores)
        {
            var saida = new List<Token>();
            foreach (var t in Lexico.Separar(Fonte))
            {
                int p = t.Tipo == TipoToken.Parametro ? Parametros.FindIndex(x => x.nome.Equals(t.Texto, StringComparison.OrdinalIgnoreCase)) : -1;
                if (p < 0) { saida.Add(t); continue; }
                saida.Add(new Token(TipoToken.Palavra, "CAST"));
                saida.Add(new Token(TipoToken.Simbolo, "("));
                if (valores.TryGetValue(t.Texto, out var v) && v.Count > 0) saida.AddRange(v);
                else saida.Add(new Token(TipoToken.Palavra, "NULL"));
                saida.Add(new Token(TipoToken.Palavra, "AS"));
                saida.Add(new Token(TipoToken.Literal, Parametros[p].tipo));
                saida.Add(new Token(TipoToken.Simbolo, ")"));
            }
            return saida;
        }
    }
}
