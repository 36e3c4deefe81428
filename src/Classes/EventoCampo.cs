/*
 * Loads the events attached to a field code and runs them. Get_allEventos reads ZEVENTOS_CAMPOS
 * joined with the view, field and table registries, so each EventoCampo also carries names,
 * function kind and return kind, and then loads its return items through ItensRetorno.
 * ExecutaEvento, called on such a loaded object, builds a query or EXEC from the event's call text
 * via Conexaobd.Chamada. It collects each non-empty value of the result as name, value and type
 * entries in DADOSRETORNO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Classes
{
    public class EventoCampo
    {
        private int cod;

        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }
        private int tabela;

        public int TABELA
        {
            get { return tabela; }
            set { tabela = value; }
        }

        private string nome_tabela;

        public string NOME_TABELA
        {
            get { return nome_tabela; }
            set { nome_tabela = value; }
        }

        private int campo;

        public int CAMPO
        {
            get { return campo; }
            set { campo = value; }
        }

        private string nome_campo;

        public string NOME_CAMPO
        {
            get { return nome_campo; }
            set { nome_campo = value; }
        }

        private int tipo_evento;

        public int TIPO_EVENTO
        {
            get { return tipo_evento; }
            set { tipo_evento = value; }
        }
        private int view_consulta;

        public int VIEW_CONSULTA
        {
            get { return view_consulta; }
            set { view_consulta = value; }
        }
        private string nomeView;

        public string NOMEVIEW
        {
            get { return nomeView; }
            set { nomeView = value; }
        }
        

        private string param_consulta;

        public string PARAM_CONSULTA
        {
            get { return param_consulta; }
            set { param_consulta = value; }
        }

        private string tipo_retorno;

        public string TIPO_RETORNO
        {
            get { return tipo_retorno; }
            set { tipo_retorno = value; }
        }

        private List<ItensRetorno> itensRetorno;

        public List<ItensRetorno> ITENSRETORNO
        {
            get { return itensRetorno; }
            set { itensRetorno = value; }
        }

        private string var_retorno;

        public string VAR_RETORNO
        {
            get { return var_retorno; }
            set { var_retorno = value; }
        }
        
        private List<campos_dados> dadosRetorno;

        public List<campos_dados> DADOSRETORNO
        {
            get { return dadosRetorno; }
            set { dadosRetorno = value; }
        }

        /// <summary>
        /// Decides in ExecutaEvento whether the event is queried with SELECT or run with EXEC; it
        /// is filled from the TP_FUNCAO column of ZVIEWS.
        /// </summary>
        private tipo_funcao tp_funcao;

        public tipo_funcao TP_FUNCAO
        {
            get { return tp_funcao; }
            set { tp_funcao = value; }
        }
        
        /// <summary>
        /// The aliases in the query, such as NOME_TABELA and NOMEVIEW, match property names so the
        /// reflective copy fills them. Inner joins drop events whose view, field or table row is
        /// missing.
        /// </summary>
        public List<EventoCampo> Get_allEventos(string codCampo, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();
            List<EventoCampo> retVar = new List<EventoCampo>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                sqlc.CommandText = @"SELECT EVENTO.*,V.TP_FUNCAO,TB.NOME AS NOME_TABELA,C.NOME_CAMPO,V.DESCRICAO AS NOMEVIEW, V.VAR_RETORNO, V.TIPO_RETORNO 
                                        FROM ZEVENTOS_CAMPOS AS EVENTO
                                        JOIN ZVIEWS V ON EVENTO.VIEW_CONSULTA= V.COD
                                        JOIN ZCAMPOS C ON C.COD = EVENTO.CAMPO
                                        JOIN ZTABELAS TB ON TB.COD =  EVENTO.TABELA
                                        WHERE EVENTO.CAMPO = @COD";
                sqlc.Parameters.AddWithValue("@COD",codCampo);

                c.Conectar();
                retorno = sqlc.ExecuteReader();
                while (retorno.Read())
                {
                    EventoCampo evento = new EventoCampo();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (evento.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                evento.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(evento, retorno[i], null);
                    }

                    // One further query per event, keyed by the event's COD as text.
                    evento.ITENSRETORNO = new ItensRetorno().Get_allItens(evento.COD.ToString(), conString);

                    retVar.Add(evento);
                }
                return retVar;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                c.Desconectar();
            }
        }
        /// <summary>
        /// Requires TP_FUNCAO and TIPO_RETORNO to be loaded; a Consulta event with a null
        /// TIPO_RETORNO throws. Chamada receives the command along with Evento, and its result is
        /// placed in the command text.
        /// </summary>
        public void ExecutaEvento(string Evento, string conString = "")
        {

            Conexaobd c = new Conexaobd();
            SqlDataReader retorno;
            SqlCommand sqlc = new SqlCommand();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                if (TP_FUNCAO == tipo_funcao.Consulta)
                {
                    // TABLE returns read only the first row through SELECT TOP 1 * FROM the call,
                    // and any other return kind is selected as a scalar expression. Non-Consulta
                    // functions run through EXEC, with the third Chamada argument set to true.
                    if (TIPO_RETORNO.Equals("TABLE"))
                        sqlc.CommandText = string.Format("SELECT TOP 1 * FROM {0}", Conexaobd.Chamada(sqlc, Evento));
                    else
                        sqlc.CommandText = string.Format("SELECT {0}", Conexaobd.Chamada(sqlc, Evento));
                }
                else
                {
                    sqlc.CommandText = string.Format("EXEC {0} ",Conexaobd.Chamada(sqlc, Evento, true));
                }

                
                // Reset before running, so after a failed call the list is empty rather than
                // holding the previous event's values.
                DADOSRETORNO = new List<campos_dados>();

                c.Conectar();

                retorno = sqlc.ExecuteReader();

                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // Null and empty values are skipped, so the list can hold fewer entries
                        // than columns. When an EXEC returns several rows, their entries are
                        // appended one after another.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                        {
                            campos_dados dados = new campos_dados();
                            // Names are upper-cased, and DBTIPO is the .NET type name of the
                            // value, e.g. System.Int32 or System.DateTime.
                            dados.NOME_CAMPO = retorno.GetName(i).ToUpper();
                            dados.VALOR = retorno[i].ToString();
                            dados.DBTIPO = retorno[i].GetType().ToString();
                            DADOSRETORNO.Add(dados);
                        }
                           
                    }
                }
             }
            catch (Exception ex)
            {
                // Errors reach the caller as a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Closes the connection whether the event ran or failed.
                c.Desconectar();
            }
        }
    }

}
