// Stand-in for Microsoft SQL Server (not SQL Server, not a T-SQL engine): splits T-SQL text into tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServer
{
    public enum TipoToken { Palavra, Nome, Texto, Numero, Parametro, Simbolo, Literal }

    public class Token
    {
        public TipoToken Tipo;
        public string Texto;   // Palavra/Numero/Simbolo/Literal: as written; Nome: without brackets; Texto: the string's value; Parametro: with @
        public int Inicio, Fim; // place in the source text

        public Token(TipoToken tipo, string texto, int inicio = 0, int fim = 0)
        {
            Tipo = tipo; Texto = texto; Inicio = inicio; Fim = fim;
        }

        public bool E(string palavra)
        {
            return (Tipo == TipoToken.Palavra || Tipo == TipoToken.Nome) && string.Equals(Texto, palavra, StringComparison.OrdinalIgnoreCase);
        }

        public bool Simbolo(string s)
        {
            return Tipo == TipoToken.Simbolo && Texto == s;
        }

        public bool Identificador
        {
            get { return Tipo == TipoToken.Palavra || Tipo == TipoToken.Nome; }
        }

        public override string ToString()
        {
            switch (Tipo)
            {
                case TipoToken.Texto: return "'" + Texto.Replace("'", "''") + "'";
                case TipoToken.Nome:
                    bool simples = Texto.Length > 0 && (char.IsLetter(Texto[0]) || Texto[0] == '_') && Texto.All(c => char.IsLetterOrDigit(c) || c == '_');
                    return simples ? Texto : "\"" + Texto.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
                default: return Texto;
            }
        }
    }

    public static class Lexico
    {
        public static List<Token> Separar(string sql)
        {
            var tokens = new List<Token>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int inicio = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int fim = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = fim < 0 ? n : fim + 2;
                    continue;
                }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    i += c == '\'' ? 1 : 2;
                    var sb = new StringBuilder();
                    // A string with no closing quote runs to the end of the text and becomes a
                    // token with no error, where SQL Server rejects the batch for an unclosed
                    // quotation mark.
                    while (i < n)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    tokens.Add(new Token(TipoToken.Texto, sb.ToString(), inicio, i));
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    char fecha = c == '[' ? ']' : '"';
                    i++;
                    var sb = new StringBuilder();
                    while (i < n)
                    {
                        if (sql[i] == fecha)
                        {
                            if (i + 1 < n && sql[i + 1] == fecha) { sb.Append(fecha); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    tokens.Add(new Token(TipoToken.Nome, sb.ToString(), inicio, i));
                    continue;
                }
                // Numbers take only digits and dots, so a T-SQL float literal such as 1E5 comes
                // out as the number 1 followed by the word E5, and 1.2.3 is read as one token.
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    tokens.Add(new Token(TipoToken.Numero, sql.Substring(inicio, i - inicio), inicio, i));
                    continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    string palavra = sql.Substring(inicio, i - inicio);
                    tokens.Add(new Token(c == '@' ? TipoToken.Parametro : TipoToken.Palavra, palavra, inicio, i));
                    continue;
                }
                string dois = i + 1 < n ? sql.Substring(i, 2) : "";
                if (dois == "<>" || dois == "<=" || dois == ">=" || dois == "!=" || dois == "||" || dois == "::")
                {
                    tokens.Add(new Token(TipoToken.Simbolo, dois, inicio, i + 2));
                    i += 2;
                    continue;
                }
                tokens.Add(new Token(TipoToken.Simbolo, c.ToString(), inicio, i + 1));
                i++;
            }
            return tokens;
        }

        public static string Juntar(IEnumerable<Token> tokens)
        {
            var sb = new StringBuilder();
            foreach (var t in tokens)
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(t.ToString());
            }
            return sb.ToString();
        }

        /// <summary>Index of the parenthesis that closes the one at <paramref name="abre"/>.</summary>
        public static int Fecha(List<Token> t, int abre)
        {
            int nivel = 0;
            for (int i = abre; i < t.Count; i++)
            {
                if (t[i].Simbolo("(")) nivel++;
                else if (t[i].Simbolo(")") && --nivel == 0) return i;
            }
            return t.Count - 1;
        }

        /// <summary>The tokens after <paramref name="abre"/> and before <paramref name="fecha"/>, split at the commas outside parentheses.</summary>
        public static List<List<Token>> Argumentos(List<Token> t, int abre, int fecha)
        {
            var args = new List<List<Token>>();
            var atual = new List<Token>();
            int nivel = 0;
            for (int i = abre + 1; i < fecha; i++)
            {
                if (t[i].Simbolo("(")) nivel++;
                if (t[i].Simbolo(")")) nivel--;
                if (nivel == 0 && t[i].Simbolo(",")) { args.Add(atual); atual = new List<Token>(); continue; }
                atual.Add(t[i]);
            }
            if (atual.Count > 0 || args.Count > 0) args.Add(atual);
            return args;
        }
    }
}
