// Stand-in for Microsoft SQL Server (not SQL Server, not a T-SQL engine): splits a T-SQL batch into statements and
// rewrites the T-SQL forms that the library Classes sends into PostgreSQL, each in its simplest mapping.
using System;
using System.Collections.Generic;

namespace SqlServer
{
    public abstract class Instrucao { }

    public class Simples : Instrucao
    {
        public List<Token> Tokens;
        public Simples(List<Token> tokens) { Tokens = tokens; }
    }

    public class Se : Instrucao
    {
        public List<Token> Condicao;
        public Instrucao Entao, Senao;
    }

    public class Bloco : Instrucao
    {
        public List<Instrucao> Itens = new List<Instrucao>();
    }

    public static class Traducao
    {
        static readonly HashSet<string> Inicios = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "ALTER", "CREATE", "DROP", "IF", "ELSE", "BEGIN", "END",
            "EXEC", "EXECUTE", "PRINT", "DECLARE", "SET", "RETURN", "TRUNCATE", "WHILE", "USE"
        };

        static readonly HashSet<string> Rotinas = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TRIGGER", "PROCEDURE", "PROC", "FUNCTION", "VIEW"
        };

        static readonly HashSet<string> Reservadas = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "WHERE", "ORDER", "GROUP", "HAVING", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "CROSS", "FULL", "ON",
            "UNION", "EXCEPT", "INTERSECT", "LIMIT", "AND", "OR"
        };

        public static bool Reservada(string palavra)
        {
            return Reservadas.Contains(palavra) || Inicios.Contains(palavra);
        }

        // ---------------------------------------------------------------- statements

        public static List<Instrucao> Instrucoes(List<Token> t)
        {
            var lista = new List<Instrucao>();
            int pos = 0;
            while (pos < t.Count)
            {
                if (t[pos].Simbolo(";")) { pos++; continue; }
                lista.Add(Ler(t, ref pos));
            }
            return lista;
        }

        static Instrucao Ler(List<Token> t, ref int pos)
        {
            while (pos < t.Count && t[pos].Simbolo(";")) pos++;
            if (pos >= t.Count) return new Bloco();
            Token primeiro = t[pos];
            if (primeiro.E("IF"))
            {
                pos++;
                var se = new Se { Condicao = AteInicio(t, ref pos, null) };
                se.Entao = Ler(t, ref pos);
                while (pos < t.Count && t[pos].Simbolo(";")) pos++;
                if (pos < t.Count && t[pos].E("ELSE"))
                {
                    pos++;
                    se.Senao = Ler(t, ref pos);
                }
                return se;
            }
            if (primeiro.E("BEGIN") && !(pos + 1 < t.Count && (t[pos + 1].E("TRAN") || t[pos + 1].E("TRANSACTION"))))
            {
                pos++;
                var bloco = new Bloco();
                while (pos < t.Count && !t[pos].E("END"))
                {
                    if (t[pos].Simbolo(";")) { pos++; continue; }
                    bloco.Itens.Add(Ler(t, ref pos));
                }
                pos++;
                return bloco;
            }
            if (primeiro.E("CREATE") && pos + 1 < t.Count && Rotinas.Contains(t[pos + 1].Texto))
            {
                var resto = t.GetRange(pos, t.Count - pos);
                pos = t.Count;
                return new Simples(resto);
            }
            pos++;
            var tokens = new List<Token> { primeiro };
            tokens.AddRange(AteInicio(t, ref pos, primeiro));
            return new Simples(tokens);
        }

        /// <summary>Tokens up to the next statement keyword outside parentheses and CASE ... END.</summary>
        static List<Token> AteInicio(List<Token> t, ref int pos, Token primeiro)
        {
            var tokens = new List<Token>();
            int nivel = 0, casos = 0;
            bool viuSet = false, viuValues = false;
            while (pos < t.Count)
            {
                Token x = t[pos];
                if (x.Simbolo("(")) nivel++;
                else if (x.Simbolo(")")) nivel--;
                else if (x.Simbolo(";") && nivel == 0) break;
                else if (x.E("CASE")) casos++;
                else if (x.E("END") && casos > 0) casos--;
                else if (nivel == 0 && x.Tipo == TipoToken.Palavra && Inicios.Contains(x.Texto))
                {
                    Token anterior = tokens.Count > 0 ? tokens[tokens.Count - 1] : null;
                    bool continua =
                        (x.E("SELECT") && anterior != null && (anterior.E("UNION") || anterior.E("ALL") || anterior.E("EXCEPT") || anterior.E("INTERSECT") || anterior.E("AS")))
                        || (x.E("SELECT") && primeiro != null && primeiro.E("INSERT") && !viuValues)
                        || (x.E("SET") && primeiro != null && primeiro.E("UPDATE") && !viuSet)
                        || (x.E("DROP") && primeiro != null && primeiro.E("ALTER"));
                    if (!continua) break;
                    if (x.E("SET")) viuSet = true;
                }
                if (x.E("VALUES")) viuValues = true;
                tokens.Add(x);
                pos++;
            }
            return tokens;
        }

        // ---------------------------------------------------------------- rewriting into PostgreSQL

        public static string ParaPostgres(List<Token> entrada)
        {
            var t = new List<Token>(entrada);
            Convert(t);
            Tipos(t);
            Top(t);
            Apelidos(t);
            if (t.Count > 1 && (t[0].E("CREATE") || t[0].E("ALTER")) && t[1].E("TABLE")) Ddl(t);
            for (int i = 0; i + 1 < t.Count; i++)
                if (t[i].E("INFORMATION_SCHEMA") && t[i + 1].Simbolo("."))
                    t[i] = new Token(TipoToken.Palavra, "ss_information_schema");
            return Lexico.Juntar(t);
        }

        /// <summary>Removes the dbo. prefixes.</summary>
        public static void SemDbo(List<Token> t)
        {
            for (int i = t.Count - 2; i >= 0; i--)
                if (t[i].E("dbo") && t[i + 1].Simbolo(".") && (i == 0 || !t[i - 1].Simbolo(".")))
                    t.RemoveRange(i, 2);
        }

        /// <summary>CONVERT(type, expr [, style]) becomes CAST(expr AS type).</summary>
        static void Convert(List<Token> t)
        {
            for (int i = t.Count - 2; i >= 0; i--)
            {
                if (!t[i].E("CONVERT") || !t[i + 1].Simbolo("(")) continue;
                int fecha = Lexico.Fecha(t, i + 1);
                var args = Lexico.Argumentos(t, i + 1, fecha);
                var novo = new List<Token> { new Token(TipoToken.Palavra, "CAST"), new Token(TipoToken.Simbolo, "(") };
                // Only the expression and the type are kept: a third style argument, which in SQL
                // Server chooses a date or number format, is dropped, so CONVERT(varchar, d, 103)
                // becomes CAST(d AS varchar) with PostgreSQL's default format.
                novo.AddRange(args[1]);
                novo.Add(new Token(TipoToken.Palavra, "AS"));
                novo.AddRange(args[0]);
                novo.Add(new Token(TipoToken.Simbolo, ")"));
                t.RemoveRange(i, fecha - i + 1);
                t.InsertRange(i, novo);
            }
        }

        /// <summary>SQL Server's type names in PostgreSQL's.</summary>
        static void Tipos(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Identificador || (i > 0 && t[i - 1].Simbolo("."))) continue;
                string nome = t[i].Texto.ToUpperInvariant();
                bool max = i + 3 < t.Count && t[i + 1].Simbolo("(") && t[i + 2].E("MAX") && t[i + 3].Simbolo(")");
                string novo = null;
                // datetime and smalldatetime become timestamp, which keeps microseconds instead of
                // rounding to 1/300 second or to the minute as SQL Server does.
                if (nome == "BIT") novo = "boolean";
                else if (nome == "DATETIME" || nome == "SMALLDATETIME" || nome == "DATETIME2") novo = "timestamp";
                else if (nome == "MONEY") novo = "numeric(19,4)";
                else if (nome == "NTEXT" || ((nome == "VARCHAR" || nome == "NVARCHAR") && max)) novo = "text";
                else if (nome == "NVARCHAR") novo = "varchar";
                else if (nome == "NCHAR") novo = "char";
                else if (nome == "IMAGE") novo = "bytea";
                else if (nome == "VARBINARY" || nome == "BINARY")
                {
                    novo = "bytea";
                    if (i + 1 < t.Count && t[i + 1].Simbolo("(")) t.RemoveRange(i + 1, Lexico.Fecha(t, i + 1) - i);
                }
                if (novo == null) continue;
                if (max && novo == "text") t.RemoveRange(i + 1, 3);
                t[i] = new Token(TipoToken.Literal, novo);
            }
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n, at the end of that SELECT.</summary>
        static void Top(List<Token> t)
        {
            for (int i = t.Count - 2; i >= 0; i--)
            {
                // Only SELECT TOP is rewritten: with TOP 10 PERCENT or WITH TIES the word PERCENT
                // or WITH stays in the text, and TOP in UPDATE, DELETE or INSERT is left as is,
                // though SQL Server accepts all of these.
                if (!t[i].E("SELECT") || !t[i + 1].E("TOP")) continue;
                var n = new List<Token>();
                int j = i + 2;
                if (t[j].Simbolo("("))
                {
                    int f = Lexico.Fecha(t, j);
                    n.AddRange(t.GetRange(j, f - j + 1));
                    j = f + 1;
                }
                else n.Add(t[j++]);
                t.RemoveRange(i + 1, j - i - 1);
                int fim = FimDoSelect(t, i);
                var limite = new List<Token> { new Token(TipoToken.Palavra, "LIMIT") };
                limite.AddRange(n);
                t.InsertRange(fim, limite);
            }
        }

        static int FimDoSelect(List<Token> t, int select)
        {
            int nivel = 0;
            for (int i = select + 1; i < t.Count; i++)
            {
                if (t[i].Simbolo("(")) nivel++;
                else if (t[i].Simbolo(")") && --nivel < 0) return i;
                else if (nivel == 0 && (t[i].E("UNION") || t[i].E("EXCEPT") || t[i].E("INTERSECT"))) return i;
            }
            return t.Count;
        }

        /// <summary>The select item NAME = expr becomes expr AS NAME.</summary>
        static void Apelidos(List<Token> t)
        {
            for (int s = t.Count - 1; s >= 0; s--)
            {
                if (!t[s].E("SELECT")) continue;
                var itens = new List<int> { s + 1 };
                int nivel = 0, fim = t.Count;
                for (int i = s + 1; i < t.Count; i++)
                {
                    if (t[i].Simbolo("(")) nivel++;
                    else if (t[i].Simbolo(")") && --nivel < 0) { fim = i; break; }
                    else if (nivel == 0 && t[i].Simbolo(",")) itens.Add(i + 1);
                    else if (nivel == 0 && (t[i].E("FROM") || t[i].E("WHERE") || t[i].E("INTO") || t[i].E("UNION") || t[i].E("ORDER") || t[i].E("LIMIT"))) { fim = i; break; }
                }
                for (int k = itens.Count - 1; k >= 0; k--)
                {
                    int a = itens[k];
                    int b = k + 1 < itens.Count ? itens[k + 1] - 1 : fim;
                    if (b - a < 3 || !t[a].Identificador || !t[a + 1].Simbolo("=")) continue;
                    Token nome = t[a];
                    t.Insert(b, new Token(TipoToken.Palavra, "AS"));
                    t.Insert(b + 1, nome);
                    t.RemoveRange(a, 2);
                }
            }
        }

        /// <summary>CREATE TABLE / ALTER TABLE: IDENTITY, CLUSTERED, ASC, WITH (...), WITH CHECK, ON [PRIMARY].</summary>
        static void Ddl(List<Token> t)
        {
            for (int i = t.Count - 1; i >= 0; i--)
            {
                // ASC and DESC are dropped anywhere in the table definition, so a key declared
                // descending loses that order, and dropping WITH NOCHECK means a constraint added
                // by ALTER TABLE is checked against the existing rows, which SQL Server skips.
                Token x = t[i];
                if (x.E("IDENTITY") && x.Tipo == TipoToken.Palavra)
                {
                    // IDENTITY becomes GENERATED BY DEFAULT, so explicit values can be inserted
                    // into the column at any time, where SQL Server refuses them unless
                    // IDENTITY_INSERT is on; IDENTITY(100, 5) gives START WITH 100 INCREMENT BY 5.
                    string texto = "GENERATED BY DEFAULT AS IDENTITY";
                    int fim = i;
                    if (i + 1 < t.Count && t[i + 1].Simbolo("("))
                    {
                        fim = Lexico.Fecha(t, i + 1);
                        var args = Lexico.Argumentos(t, i + 1, fim);
                        texto += " (START WITH " + Lexico.Juntar(args[0]) + (args.Count > 1 ? " INCREMENT BY " + Lexico.Juntar(args[1]) : "") + ")";
                    }
                    t.RemoveRange(i, fim - i + 1);
                    t.Insert(i, new Token(TipoToken.Literal, texto));
                }
                else if (x.E("CLUSTERED") || x.E("NONCLUSTERED") || x.E("ASC") || x.E("DESC"))
                    t.RemoveAt(i);
                else if (x.E("WITH") && i + 1 < t.Count && t[i + 1].Simbolo("("))
                    t.RemoveRange(i, Lexico.Fecha(t, i + 1) - i + 1);
                else if (x.E("WITH") && i + 1 < t.Count && (t[i + 1].E("CHECK") || t[i + 1].E("NOCHECK")))
                    t.RemoveRange(i, 2);
                else if ((x.E("ON") || x.E("TEXTIMAGE_ON")) && i + 1 < t.Count && t[i + 1].E("PRIMARY"))
                    t.RemoveRange(i, 2);
            }
        }
    }
}
