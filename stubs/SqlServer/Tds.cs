// Stand-in for Microsoft SQL Server (not SQL Server): the parts of the TDS protocol (MS-TDS) that
// System.Data.SqlClient uses - packets, PRELOGIN/LOGIN7 answers, RPC parameters and the reply tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace SqlServer
{
    /// <summary>A reply being written: tokens in little-endian order, sent as packets of type 0x04.</summary>
    public class Resposta
    {
        public readonly MemoryStream Dados = new MemoryStream();
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public void Byte(int b) { Dados.WriteByte((byte)b); }
        public void Bytes(byte[] b) { Dados.Write(b, 0, b.Length); }
        public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void BVarchar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(int tipo, byte[] novo, byte[] antigo, bool texto)
        {
            Byte(0xE3);
            UShort(1 + 2 + novo.Length + antigo.Length);
            Byte(tipo);
            Byte(texto ? novo.Length / 2 : novo.Length); Bytes(novo);
            Byte(texto ? antigo.Length / 2 : antigo.Length); Bytes(antigo);
        }

        public void Done(int token, int status, int comando, long linhas)
        {
            Byte(token); UShort(status); UShort(comando); Long(linhas);
        }

        public void Erro(string mensagem)
        {
            if (mensagem.Length > 4000) mensagem = mensagem.Substring(0, 4000);
            var corpo = new Resposta();
            // Every failure is reported with the same error number, state, severity and reported
            // line, and an empty procedure name, while SQL Server sends the number and details of
            // the actual error.
            corpo.Int(50000); corpo.Byte(1); corpo.Byte(16);
            corpo.UsVarchar(mensagem); corpo.BVarchar("SqlServerStandIn"); corpo.BVarchar(""); corpo.Int(1);
            Byte(0xAA); UShort((int)corpo.Dados.Length); Bytes(corpo.Dados.ToArray());
        }

        /// <summary>PRELOGIN answer: VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS = 0.</summary>
        public static byte[] PreLogin()
        {
            var opcoes = new (int tipo, byte[] valor)[]
            {
                (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
                (0x01, new byte[] { 0x02 }),
                (0x02, new byte[] { 0x00 }),
                (0x03, new byte[] { 0, 0, 0, 0 }),
                (0x04, new byte[] { 0x00 }),
            };
            var r = new MemoryStream();
            int deslocamento = opcoes.Length * 5 + 1;
            foreach (var o in opcoes)
            {
                r.WriteByte((byte)o.tipo);
                r.WriteByte((byte)(deslocamento >> 8)); r.WriteByte((byte)deslocamento);
                r.WriteByte((byte)(o.valor.Length >> 8)); r.WriteByte((byte)o.valor.Length);
                deslocamento += o.valor.Length;
            }
            r.WriteByte(0xFF);
            foreach (var o in opcoes) r.Write(o.valor, 0, o.valor.Length);
            return r.ToArray();
        }

        /// <summary>LOGIN7 answer: ENVCHANGE database, collation and packet size, LOGINACK (TDS 7.4), DONE.</summary>
        public void Login(string banco, int tamanhoPacote)
        {
            EnvChange(1, Encoding.Unicode.GetBytes(banco), Encoding.Unicode.GetBytes("master"), true);
            EnvChange(7, Collation, new byte[0], false);
            string tamanho = tamanhoPacote.ToString(CultureInfo.InvariantCulture);
            EnvChange(4, Encoding.Unicode.GetBytes(tamanho), Encoding.Unicode.GetBytes(tamanho), true);
            var ack = new Resposta();
            ack.Byte(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarchar("Microsoft SQL Server"); ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            Byte(0xAD); UShort((int)ack.Dados.Length); Bytes(ack.Dados.ToArray());
            Done(0xFD, 0, 0, 0);
        }
    }

    /// <summary>Reads the values of a request.</summary>
    public class Leitor
    {
        readonly byte[] d;
        public int Pos;
        public Leitor(byte[] dados, int pos = 0) { d = dados; Pos = pos; }
        public bool Fim { get { return Pos >= d.Length; } }
        public int Byte() { return d[Pos++]; }
        public int UShort() { int v = BitConverter.ToUInt16(d, Pos); Pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(d, Pos); Pos += 4; return v; }
        public ulong ULong() { ulong v = BitConverter.ToUInt64(d, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(d, Pos, b, 0, n); Pos += n; return b; }
        public string Unicode(int caracteres) { string s = Encoding.Unicode.GetString(d, Pos, caracteres * 2); Pos += caracteres * 2; return s; }
        public void PularCabecalhos() { Pos += BitConverter.ToInt32(d, Pos); }

        /// <summary>An RPC parameter's name and its value written as a literal.</summary>
        public (string nome, string literal) Parametro()
        {
            string nome = Unicode(Byte());
            Byte();
            int tipo = Byte();
            switch (tipo)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    {
                        Byte();
                        int n = Byte();
                        if (n == 0) return (nome, "NULL");
                        byte[] v = Bytes(n);
                        if (tipo == 0x26) return (nome, n == 1 ? v[0].ToString() : n == 2 ? BitConverter.ToInt16(v, 0).ToString() : n == 4 ? BitConverter.ToInt32(v, 0).ToString(CultureInfo.InvariantCulture) : BitConverter.ToInt64(v, 0).ToString(CultureInfo.InvariantCulture));
                        if (tipo == 0x68) return (nome, v[0] != 0 ? "1" : "0");
                        if (tipo == 0x6D) return (nome, "CAST(" + (n == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0)).ToString("R", CultureInfo.InvariantCulture) + " AS float8)");
                        if (tipo == 0x24) return (nome, "'" + new Guid(v) + "'");
                        DateTime data = n == 4
                            ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0));
                        return (nome, "CAST('" + data.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "' AS timestamp)");
                    }
                case 0x6A: case 0x6C:
                    {
                        Byte(); Byte(); int escala = Byte();
                        int n = Byte();
                        if (n == 0) return (nome, "NULL");
                        int sinal = Byte();
                        var magnitude = new BigInteger(Bytes(n - 1), isUnsigned: true);
                        string digitos = magnitude.ToString(CultureInfo.InvariantCulture).PadLeft(escala + 1, '0');
                        string texto = escala > 0 ? digitos.Substring(0, digitos.Length - escala) + "." + digitos.Substring(digitos.Length - escala) : digitos;
                        return (nome, (sinal == 0 ? "-" : "") + texto);
                    }
                case 0x28:
                    {
                        int n = Byte();
                        if (n == 0) return (nome, "NULL");
                        var b = Bytes(3);
                        return (nome, "CAST('" + new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "' AS date)");
                    }
                case 0x29: case 0x2A:
                    {
                        int escala = Byte();
                        int n = Byte();
                        if (n == 0) return (nome, "NULL");
                        var b = Bytes(n);
                        int nHora = tipo == 0x2A ? n - 3 : n;
                        long unidades = 0;
                        for (int i = nHora - 1; i >= 0; i--) unidades = unidades << 8 | b[i];
                        var hora = TimeSpan.FromTicks(unidades * (long)Math.Pow(10, 7 - escala));
                        string texto = hora.ToString(@"hh\:mm\:ss\.fffffff", CultureInfo.InvariantCulture);
                        if (tipo == 0x2A)
                            texto = new DateTime(1, 1, 1).AddDays(b[nHora] | b[nHora + 1] << 8 | b[nHora + 2] << 16).ToString("yyyy-MM-dd ", CultureInfo.InvariantCulture) + texto;
                        return (nome, "CAST('" + texto + (tipo == 0x2A ? "' AS timestamp)" : "' AS time)"));
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int tamanho = UShort();
                        bool texto = tipo != 0xA5 && tipo != 0xAD;
                        bool unicode = tipo == 0xE7 || tipo == 0xEF;
                        if (texto) Bytes(5);
                        byte[] v;
                        if (tamanho == 0xFFFF)
                        {
                            ulong total = ULong();
                            if (total == ulong.MaxValue) return (nome, "NULL");
                            var ms = new MemoryStream();
                            for (int pedaco = Int(); pedaco != 0; pedaco = Int()) ms.Write(Bytes(pedaco), 0, pedaco);
                            v = ms.ToArray();
                        }
                        else
                        {
                            int n = UShort();
                            if (n == 0xFFFF) return (nome, "NULL");
                            v = Bytes(n);
                        }
                        if (!texto) return (nome, "'\\x" + Convert.ToHexString(v) + "'::bytea");
                        // Non-Unicode text is always decoded as Latin-1 and the collation bytes
                        // sent with the parameter are skipped unread, while SQL Server decodes
                        // with that collation's code page.
                        string s = unicode ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                        return (nome, "'" + s.Replace("'", "''") + "'");
                    }
                // Parameter types outside the listed ones, such as sql_variant, xml or
                // table-valued parameters, are refused here, while SQL Server accepts them.
                default:
                    throw new NotSupportedException("RPC parameter type 0x" + tipo.ToString("X2") + " is not handled by the stand-in");
            }
        }
    }

    /// <summary>One result set read from PostgreSQL, written as COLMETADATA and ROW tokens.</summary>
    public class Resultado
    {
        public List<string> Nomes = new List<string>();
        public List<string> TiposPg = new List<string>();
        public List<Type> Tipos = new List<Type>();
        public List<(int precisao, int escala)?> Decimais = new List<(int, int)?>();
        public List<object[]> Linhas = new List<object[]>();

        public void Escrever(Resposta r)
        {
            int n = Nomes.Count;
            var tipos = new int[n];
            var escalas = new int[n];
            var longo = new bool[n];
            r.Byte(0x81); r.UShort(n);
            for (int c = 0; c < n; c++)
            {
                // Every column goes out with user type 0 and flagged as nullable, whatever the
                // PostgreSQL column allows, where SQL Server marks nullability per column.
                r.Int(0); r.UShort(0x0001);
                Type t = Tipos[c];
                string pg = TiposPg[c];
                // Byte and short values go out as a 4-byte int column and float values as an
                // 8-byte float column, where SQL Server would describe them as tinyint, smallint
                // or real.
                if (t == typeof(int) || t == typeof(short) || t == typeof(byte)) { tipos[c] = 4; r.Byte(0x26); r.Byte(4); }
                else if (t == typeof(long)) { tipos[c] = 8; r.Byte(0x26); r.Byte(8); }
                else if (t == typeof(bool)) { tipos[c] = 1; r.Byte(0x68); r.Byte(1); }
                else if (t == typeof(double) || t == typeof(float)) { tipos[c] = 2; r.Byte(0x6D); r.Byte(8); }
                else if (t == typeof(decimal))
                {
                    tipos[c] = 3;
                    // With no precision known, the column is declared with precision 38 and the
                    // largest scale found in the rows; for values 1.5 and 2.25 the scale is 2, and
                    // Valor then sends 1.5 as the integer 150.
                    int precisao = 38, escala = 0;
                    if (Decimais[c] != null) (precisao, escala) = Decimais[c].Value;
                    else foreach (var l in Linhas) if (l[c] is decimal d) escala = Math.Max(escala, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                    escalas[c] = escala;
                    r.Byte(0x6A); r.Byte(17); r.Byte(precisao); r.Byte(escala);
                }
                else if (t == typeof(DateTime) && pg == "date") { tipos[c] = 5; r.Byte(0x28); }
                else if (t == typeof(DateTime)) { tipos[c] = 6; r.Byte(0x6F); r.Byte(8); }
                else if (t == typeof(TimeSpan)) { tipos[c] = 7; r.Byte(0x29); r.Byte(7); }
                else if (t == typeof(byte[])) { tipos[c] = 9; r.Byte(0xA5); r.UShort(0xFFFF); }
                else
                {
                    tipos[c] = 0;
                    // Any other value, strings included, is described as nvarchar with the fixed
                    // collation rather than by its own type: nvarchar(4000), or nvarchar(max) as
                    // soon as one row's text passes 4000 characters.
                    longo[c] = Linhas.Any(l => l[c] != null && Texto(l[c]).Length > 4000);
                    r.Byte(0xE7); r.UShort(longo[c] ? 0xFFFF : 8000); r.Bytes(Resposta.Collation);
                }
                r.BVarchar(Nomes[c]);
            }
            foreach (var linha in Linhas)
            {
                r.Byte(0xD1);
                for (int c = 0; c < n; c++) Valor(r, tipos[c], escalas[c], longo[c], linha[c]);
            }
        }

        static string Texto(object v)
        {
            return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
        }

        static void Valor(Resposta r, int tipo, int escala, bool longo, object v)
        {
            bool nulo = v == null;
            switch (tipo)
            {
                case 4: if (nulo) r.Byte(0); else { r.Byte(4); r.Int(System.Convert.ToInt32(v)); } break;
                case 8: if (nulo) r.Byte(0); else { r.Byte(8); r.Long((long)v); } break;
                case 1: if (nulo) r.Byte(0); else { r.Byte(1); r.Byte((bool)v ? 1 : 0); } break;
                case 2: if (nulo) r.Byte(0); else { r.Byte(8); r.Bytes(BitConverter.GetBytes(System.Convert.ToDouble(v))); } break;
                case 3:
                    if (nulo) { r.Byte(0); break; }
                    {
                        decimal d = (decimal)v;
                        int[] bits = decimal.GetBits(d);
                        var m = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | new BigInteger((uint)bits[0]);
                        int atual = (bits[3] >> 16) & 0xFF;
                        if (escala > atual) m *= BigInteger.Pow(10, escala - atual);
                        else if (escala < atual) m /= BigInteger.Pow(10, atual - escala);
                        var mag = new byte[16];
                        byte[] b = m.ToByteArray(isUnsigned: true);
                        Array.Copy(b, mag, Math.Min(16, b.Length));
                        r.Byte(17); r.Byte(d < 0 ? 0 : 1); r.Bytes(mag);
                    }
                    break;
                case 5:
                    if (nulo) { r.Byte(0); break; }
                    {
                        int dias = (int)(((DateTime)v).Date - new DateTime(1, 1, 1)).TotalDays;
                        r.Byte(3); r.Byte(dias & 0xFF); r.Byte(dias >> 8 & 0xFF); r.Byte(dias >> 16 & 0xFF);
                    }
                    break;
                case 6:
                    if (nulo) { r.Byte(0); break; }
                    {
                        DateTime dt = (DateTime)v;
                        int dias = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
                        // Every timestamp goes out as datetime, counted in 1/300 second, so
                        // fractions finer than about 3 ms are rounded, unlike a datetime2 column
                        // of SQL Server, which keeps them.
                        long tiques = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (tiques >= 300L * 86400) { dias++; tiques = 0; }
                        r.Byte(8); r.Int(dias); r.Int((int)tiques);
                    }
                    break;
                case 7:
                    if (nulo) { r.Byte(0); break; }
                    {
                        long t = ((TimeSpan)v).Ticks;
                        r.Byte(5);
                        for (int i = 0; i < 5; i++) r.Byte((int)(t >> (8 * i) & 0xFF));
                    }
                    break;
                case 9:
                    Plp(r, nulo ? null : (byte[])v);
                    break;
                default:
                    byte[] s = nulo ? null : Encoding.Unicode.GetBytes(Texto(v));
                    if (longo) Plp(r, s);
                    else if (nulo) r.UShort(0xFFFF);
                    else { r.UShort(s.Length); r.Bytes(s); }
                    break;
            }
        }

        static void Plp(Resposta r, byte[] v)
        {
            if (v == null) { r.Long(-1); return; }
            r.Long(v.Length);
            if (v.Length > 0) { r.Int(v.Length); r.Bytes(v); }
            r.Int(0);
        }
    }
}
