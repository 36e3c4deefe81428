/*
 * Represents a holiday by day and month and builds a holiday list: three movable holidays derived
 * from the current year's Easter, followed by the rows of TB_FERIADOS. GetPascoa picks a base date
 * from a 19-entry table indexed by the year modulo 19, then steps forward to the next Sunday.
 * Get_allFeriados calls it with DateTime.Now.Year, so the movable dates always belong to the year
 * the call runs in, and no object carries a year. Table access goes through a fresh Conexaobd that
 * is closed in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Globalization;

namespace Classes
{
    public class Feriados
    {
        #region properties e atributos
        
        int cod;
        int dia;
        int mes;
        string descricao;
        string tipo;

            public string TIPO
            {
                get { return tipo; }
                set { tipo = value; }
            }
            public string DESCRICAO
            {
                get { return descricao; }
                set { descricao = value; }
            }
            public int MES
            {
                get { return mes; }
                set { mes = value; }
            }
            public int DIA
            {
                get { return dia; }
                set { dia = value; }
            }
            public int COD
            {
                get { return cod; }
                set { cod = value; }
            }

        #endregion
            /// <summary>
            /// Because of the defaults of 0 and empty strings, rows read from the table start with
            /// DESCRICAO and TIPO as empty strings, not null, and NULL columns leave them that way.
            /// </summary>
            public Feriados(int dia = 0, int mes = 0, string descricao = "",string tipo = "")
            {
                DIA = dia;
                MES = mes;
                DESCRICAO = descricao;
                TIPO = tipo;
            }
            public List<Feriados> Get_allFeriados(string conString = "",string condicao="")
            {
                SqlDataReader retorno;
                Conexaobd c = new Conexaobd();
                SqlCommand comando = new SqlCommand();
                List<Feriados> L = new List<Feriados>();

                Feriados f;
                // Easter is computed for the current year on each call. Carnaval is 47 days before
                // it and Corpus Christi 60 days after, e.g. an Easter on April 20 gives March 4
                // and June 19.
                DateTime d = GetPascoa(DateTime.Now.Year);
                DateTime Carnaval = d.AddDays(-47);
                DateTime corpusChristi = d.AddDays(60);
                // The three movable holidays go in first, with COD 0, and condicao does not filter
                // them. ORDER BY MES,DIA sorts only the table rows that follow, and the list is
                // not re-sorted.
                L.Add(new Feriados(Carnaval.Day, Carnaval.Month, "Carnaval","NACIONAL"));
                L.Add(new Feriados(d.Day, d.Month, "Páscoa","NACIONAL"));
                L.Add(new Feriados(corpusChristi.Day, corpusChristi.Month, "Corpus Christi", "NACIONAL"));


                try
                {   
                    if (!string.IsNullOrEmpty(conString))
                        c.ConnectionString = conString;

                    comando.Connection = c.Conexao;
                    comando.CommandText = "SELECT * FROM TB_FERIADOS ";
                    // condicao is inserted as raw SQL after WHERE, e.g. MES = 12 gives SELECT *
                    // FROM TB_FERIADOS  WHERE MES = 12 ORDER BY MES,DIA.
                    if (!string.IsNullOrEmpty(condicao))
                        comando.CommandText += string.Format(" WHERE {0}", condicao);
                    comando.CommandText += " ORDER BY MES,DIA";
                    c.Conectar();
                    retorno = comando.ExecuteReader();
                    while (retorno.Read())
                    {
                        f = new Feriados();
                        for (int i = 0; i < retorno.FieldCount; i++)
                        {
                            // Columns whose upper-cased names match COD, DIA, MES, DESCRICAO or
                            // TIPO overwrite the constructor defaults; NULL or empty ones are
                            // skipped.
                            if (!string.IsNullOrEmpty(retorno[i].ToString()))
                                if (f.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                    f.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(f, retorno[i], null);
                        }
                        L.Add(f);
                    }


                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    c.Desconectar();
                }
                return L;
            }

            #region FERIADOS MOVEIS
            public DateTime GetPascoa(Int32 nAno)
            {
                // Day names come from a fixed pt-BR culture, so the Sunday test below does not
                // depend on the thread's culture.
                DateTimeFormatInfo dtfi = new CultureInfo("pt-BR", false).DateTimeFormat;
                // For a non-negative nAno, a runs from 1 to 19, so one case always matches and
                // sets the base date; e.g. nAno % 19 of 0 gives a = 1 and a base of April 14.
                int a = nAno % 19 + 1;
                DateTime dtPascoa = new DateTime();
                switch (a)
                {
                    case 1:
                        {
                            dtPascoa = new DateTime(nAno, 4, 14, 0, 0, 0, 0);
                            break;
                        }
                    case 2:
                        {
                            dtPascoa = new DateTime(nAno, 4, 03, 0, 0, 0, 0);
                            break;
                        }
                    case 3:
                        {
                            dtPascoa = new DateTime(nAno, 3, 23, 0, 0, 0, 0);
                            break;
                        }
                    case 4:
                        {
                            dtPascoa = new DateTime(nAno, 4, 11, 0, 0, 0, 0);
                            break;
                        }
                    case 5:
                        {
                            dtPascoa = new DateTime(nAno, 3, 31, 0, 0, 0, 0);
                            break;
                        }
                    case 6:
                        {
                            dtPascoa = new DateTime(nAno, 4, 18, 0, 0, 0, 0);
                            break;
                        }
                    case 7:
                        {
                            dtPascoa = new DateTime(nAno, 4, 8, 0, 0, 0, 0);
                            break;
                        }
                    case 8:
                        {
                            dtPascoa = new DateTime(nAno, 3, 28, 0, 0, 0, 0);
                            break;
                        }
                    case 9:
                        {
                            dtPascoa = new DateTime(nAno, 4, 16, 0, 0, 0, 0);
                            break;
                        }
                    case 10:
                        {
                            dtPascoa = new DateTime(nAno, 4, 5, 0, 0, 0, 0);
                            break;
                        }
                    case 11:
                        {
                            dtPascoa = new DateTime(nAno, 3, 25, 0, 0, 0, 0);
                            break;
                        }
                    case 12:
                        {
                            dtPascoa = new DateTime(nAno, 4, 13, 0, 0, 0, 0);
                            break;
                        }
                    case 13:
                        {
                            dtPascoa = new DateTime(nAno, 4, 2, 0, 0, 0, 0);
                            break;
                        }
                    case 14:
                        {
                            dtPascoa = new DateTime(nAno, 3, 22, 0, 0, 0, 0);
                            break;
                        }
                    case 15:
                        {
                            dtPascoa = new DateTime(nAno, 4, 10, 0, 0, 0, 0);
                            break;
                        }
                    case 16:
                        {
                            dtPascoa = new DateTime(nAno, 3, 30, 0, 0, 0, 0);
                            break;
                        }
                    case 17:
                        {
                            dtPascoa = new DateTime(nAno, 4, 17, 0, 0, 0, 0);
                            break;
                        }
                    case 18:
                        {
                            dtPascoa = new DateTime(nAno, 4, 7, 0, 0, 0, 0);
                            break;
                        }
                    case 19:
                        {
                            dtPascoa = new DateTime(nAno, 3, 27, 0, 0, 0, 0);
                            break;
                        }
                }
                // The day is advanced before each test, so a base that is already a Sunday moves a
                // full week ahead. DOMINGO, Sunday in pt-BR, always comes within seven steps, so
                // the loop returns before its thirteenth pass and the return after it is not
                // reached.
                for (int i = 1; i <= 13; i++)
                {
                    dtPascoa = dtPascoa.AddDays(1);
                    if (dtfi.GetDayName(dtPascoa.DayOfWeek).ToUpper().Equals("DOMINGO"))
                        return dtPascoa;
                }
                return dtPascoa;
            }
            #endregion

    }
}
