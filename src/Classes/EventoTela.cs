/*
 * Describes an event configured for a screen and loads such events from ZEVENTOS_TELA, joined to
 * ZITENS_TAB_GENERICA for the event's description. Both query methods ignore their own instance's
 * fields. Each one opens a fresh Conexaobd, optionally with a caller-supplied connection string,
 * runs a parameterized query and maps each row onto a new EventoTela by reflection. The connection
 * is closed in finally, and any failure reaches the caller as a plain Exception with the original
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    public class EventoTela
    {
        #region properties and attributes
        int cod;
        int tela;
        string descricao;
        /// <summary>
        /// Holds the event code; the queries alias T.EVENTO as ENVENTO so that this column lands
        /// here by name.
        /// </summary>
        int envento;
        /// <summary>
        /// Filled from DESCRICAO of the joined ZITENS_TAB_GENERICA row.
        /// </summary>
        string nome_evento;
        string parametros;
        int acao;
        string nome_acao;
        bool usareg;
        string mensagem;

            public int COD
            {
                get { return cod; }
                set { cod = value; }
            }
            public int TELA
            {
                get { return tela; }
                set { tela = value; }
            }
            public string DESCRICAO
            {
                get { return descricao; }
                set { descricao = value; }
            }
            public int ENVENTO
            {
                get { return envento; }
                set { envento = value; }
            }
            public string NOME_EVENTO
            {
                get { return nome_evento; }
                set { nome_evento = value; }
            }
            public string PARAMETROS
            {
                get { return parametros; }
                set { parametros = value; }
            }
            public int ACAO
            {
                get { return acao; }
                set { acao = value; }
            }
            public string NOME_ACAO
            {
                get { return nome_acao; }
                set { nome_acao = value; }
            }
            public bool USAREG
            {
                get { return usareg; }
                set { usareg = value; }
            }
            public string MENSAGEM
            {
                get { return mensagem; }
                set { mensagem = value; }
            }
        #endregion

        public List<EventoTela> Get_allEventos(int codTela,string conString="")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand comando = new SqlCommand();
            List<EventoTela> L = new List<EventoTela>();
            try
            {
                // An empty conString leaves Conexaobd to fall back to its application setting when
                // Conectar runs.
                if (!string.IsNullOrEmpty(conString))
                    c.ConnectionString = conString;
                comando.Connection = c.Conexao;
                // The inner join drops events whose EVENTO has no COD in ZITENS_TAB_GENERICA; the
                // aliases exist so the reflection below finds properties with those names.
                comando.CommandText = @"SELECT T.*,T.EVENTO AS ENVENTO,TB.DESCRICAO NOME_EVENTO FROM ZEVENTOS_TELA T
                                        JOIN ZITENS_TAB_GENERICA TB ON T.EVENTO = TB.COD
                                        WHERE T.TELA = @CODTELA";
                comando.Parameters.AddWithValue("@CODTELA", codTela);
                c.Conectar();
                retorno = comando.ExecuteReader();                
                while(retorno.Read())
                {
                    EventoTela r = new EventoTela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // A column is copied only when its upper-cased name is a property name and
                        // its value is neither NULL nor empty. So the raw EVENTO column from T.*
                        // is skipped, and missing values keep defaults such as 0 or false.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (r.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                r.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(r, retorno[i], null);
                    }
                    // The list is empty rather than null when the screen has no events.
                    L.Add(r);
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

        public List<EventoTela> Get_EventosByAcao(int codTela,int acao, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand comando = new SqlCommand();
            List<EventoTela> L = new List<EventoTela>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                    c.ConnectionString = conString;
                comando.Connection = c.Conexao;
                // Same query as Get_allEventos plus an ACAO filter, so the result is the subset of
                // that screen's events tied to the given action.
                comando.CommandText = @"SELECT T.*,T.EVENTO AS ENVENTO,TB.DESCRICAO NOME_EVENTO FROM ZEVENTOS_TELA T
                                        JOIN ZITENS_TAB_GENERICA TB ON T.EVENTO = TB.COD
                                        WHERE T.TELA = @CODTELA AND ACAO =@ACAO";
                comando.Parameters.AddWithValue("@CODTELA", codTela);
                comando.Parameters.AddWithValue("@ACAO", acao);
                c.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    EventoTela r = new EventoTela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (r.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                r.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(r, retorno[i], null);
                    }
                    L.Add(r);
                }


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Closing in finally also runs when the reader throws partway through, so no
                // connection is left open.
                c.Desconectar();
            }
            return L;
        }

    }
}
