/*
 * Represents a service attached to a screen or a table, loads such records from ZWEBSERVICE_TELA,
 * and runs the database routine a record names. The Get methods build a command on a fresh
 * Conexaobd and read each row. They copy every non-empty column into the property, if any, whose
 * name equals the upper-cased column name. They then load the matching WsTelaParametros and
 * WsTelaRetornos lists through separate queries keyed by the record's COD. ExecutaView and
 * ExecutaFuncao act on an already filled instance, building call text through Conexaobd.Chamada
 * from NOME_FUNCAO/PARAM_FUNCAO or NOME_FUNCAO_RET/PARAM_FUNC_RET. Each method opens its own
 * connection, closes it in finally, and rethrows any failure as a plain Exception carrying only
 * the original message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using Classes;

namespace Classes
{
    /// <summary>
    /// Property names must equal the upper-cased column names for the Get methods' reflection
    /// mapping to fill them. Columns from the joined ZVIEWS rows land in TP_FUNCAO, TIPO_RETORNO,
    /// NOME_FUNCAO and NOME_FUNCAO_RET.
    /// </summary>
    public class WsTela
    {

        int cod;
        int tela;
        int ws;
        int servico;
        string nome;
        acao_evento evento;
        bool exec_abrir_tela;
        bool exec_inserir_registro;
        bool exec_editar_registro;
        bool exec_salvar_registro;
        bool exec_excluir_registro;
        int tabela;
        int exec_campo;
        bool processo;
        int funcao_bd;
        string nome_funcao;
        tipo_funcao tp_funcao;
        string param_funcao;
        string tipo_retorno;
        int funcao_bd_ret;
        string nome_funcao_ret;
        string nome_list_ret;
        string param_func_ret;
        /// <summary>
        /// Both lists are filled right after a record's columns are mapped, with one extra query
        /// each per record.
        /// </summary>
        List<WsTelaParametros> parametros;
        List<WsTelaRetornos> retornos;
        /// <summary>
        /// Set only by ExecutaView; it stays null until that method reads at least one row.
        /// </summary>
        List<ValoresView> valoresView;


        /*
         * 
         * Variaveis de preenchimento.
         *  
         */

        public int COD { get => cod; set => cod = value; }
        public int TELA { get => tela; set => tela = value; }
        public int WS { get => ws; set => ws = value; }
        public int SERVICO { get => servico; set => servico = value; }
        public acao_evento EVENTO { get => evento; set => evento = value; }
        public bool PROCESSO { get => processo; set => processo = value; }
        public int FUNCAO_BD { get => funcao_bd; set => funcao_bd = value; }

        public string NOME { get => nome; set => nome = value; }
        public tipo_funcao TP_FUNCAO { get => tp_funcao; set => tp_funcao = value; }
        public string TIPO_RETORNO { get => tipo_retorno; set => tipo_retorno = value; }
        public string NOME_FUNCAO { get => nome_funcao; set => nome_funcao = value; }
        public string PARAM_FUNCAO { get => param_funcao; set => param_funcao = value; }
        public List<WsTelaParametros> PARAMETROS { get => parametros; set => parametros = value; }
        public List<WsTelaRetornos> RETORNOS { get => retornos; set => retornos = value; }

        public int FUNCAO_BD_RET { get => funcao_bd_ret; set => funcao_bd_ret = value; }
        public string NOME_FUNCAO_RET { get => nome_funcao_ret; set => nome_funcao_ret = value; }
        public string PARAM_FUNC_RET { get => param_func_ret; set => param_func_ret = value; }
        public string NOME_LIST_RET { get => nome_list_ret; set => nome_list_ret = value; }
        public bool EXEC_ABRIR_TELA { get => exec_abrir_tela; set => exec_abrir_tela = value; }
        public bool EXEC_INSERIR_REGISTRO { get => exec_inserir_registro; set => exec_inserir_registro = value; }
        public bool EXEC_EDITAR_REGISTRO { get => exec_editar_registro; set => exec_editar_registro = value; }
        public bool EXEC_SALVAR_REGISTRO { get => exec_salvar_registro; set => exec_salvar_registro = value; }
        public bool EXEC_EXCLUIR_REGISTRO { get => exec_excluir_registro; set => exec_excluir_registro = value; }
        public int EXEC_CAMPO { get => exec_campo; set => exec_campo = value; }

        public List<ValoresView> VALORESVIEW { get => valoresView; set => valoresView = value; }
        public int TABELA { get => tabela; set => tabela = value; }


        /*
         * 
         * Verbos
         * 
         */


        /// <summary>
        /// Popula lista de serviços
        /// </summary>
        public List<WsTela> GetServicosTela(string conString = "", string codTela = "")
        {
            // Returns the services of screen codTela ordered by NOME. When conString is empty, the
            // connection string Conexaobd was constructed with is left unchanged.
            SqlDataReader dr;
            Conexaobd con = new Conexaobd();
            SqlCommand cmdSQL = new SqlCommand();
            List<WsTela> list = new List<WsTela>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    con.ConnectionString = conString;
                }
                cmdSQL.Connection = con.Conexao;
                // Under the IF EXISTS guard, a missing ZWEBSERVICE_TELA only prints a message, so
                // the reader yields no rows and an empty list comes back. Both ZVIEWS joins are
                // LEFT, so a service without a function still appears, with the joined columns
                // null.
                cmdSQL.CommandText = @"IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE   TABLE_NAME = 'ZWEBSERVICE_TELA'))
                                                        BEGIN
	                                                        SELECT WS.*,V.TP_FUNCAO,V.TIPO_RETORNO ,V.DESCRICAO AS NOME_FUNCAO,
                                                            VR.DESCRICAO AS NOME_FUNCAO_RET FROM ZWEBSERVICE_TELA WS
                                                            LEFT JOIN ZVIEWS V ON V.COD = WS.FUNCAO_BD 
                                                            LEFT JOIN ZVIEWS VR ON VR.COD = WS.FUNCAO_BD_RET 
                                                            WHERE WS.TELA=@codTela 
                                                            ORDER BY NOME
                                                        END
                                                        ELSE
                                                        PRINT'NÃO EXISTE ZWEBSERVICE_TELA' ";
                cmdSQL.Parameters.AddWithValue("@codTela", codTela);
                con.Conectar();
                dr = cmdSQL.ExecuteReader();

                while (dr.Read())
                {
                    WsTela p = new WsTela();

                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // DBNull and empty strings both give an empty ToString, so such columns
                        // are skipped and the property keeps its default. For example, a null
                        // FUNCAO_BD_RET leaves 0.
                        if (!string.IsNullOrEmpty(dr[i].ToString()))
                        {
                            // Matching is an exact, case-sensitive comparison against the
                            // upper-cased column name: a column named funcao_bd fills FUNCAO_BD,
                            // and a column with no such property is ignored.
                            if (p.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(dr.GetName(i).ToUpper())))
                            {
                                // The raw reader value is assigned without conversion, so its
                                // runtime type must fit the property type, or SetValue throws and
                                // the whole call fails.
                                p.GetType().GetProperty(dr.GetName(i).ToUpper()).SetValue(p, dr[i], null);
                            }
                        }
                    }


                    // p.cod was set through COD in the loop above. Each record triggers two more
                    // queries, on their own Conexaobd instances, while this reader is still open.
                    p.PARAMETROS = new WsTelaParametros().GetParametrosServicoTela(conString, p.cod.ToString());
                    p.RETORNOS = new WsTelaRetornos().GetRetornosServicoTela(conString, p.cod.ToString());
                    list.Add(p);
                }

            }
            catch (System.Exception e)
            {
                // Callers get a plain Exception holding only the original message; the original
                // exception type is not carried along.
                throw new System.Exception(e.Message);
            }
            finally
            {
                // Runs whether the query succeeded or failed.
                con.Desconectar();
            }
            return list;
        }


        /// <summary>
        /// Popula lista de serviços
        /// </summary>
        public List<WsTela> GetServicosTabela(string conString = "", string codTabela = "")
        {
            // Works like GetServicosTela but filters on WS.TABELA, so it returns services bound to
            // a table code instead of a screen code.
            SqlDataReader dr;
            Conexaobd con = new Conexaobd();
            SqlCommand cmdSQL = new SqlCommand();
            List<WsTela> list = new List<WsTela>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    con.ConnectionString = conString;
                }
                cmdSQL.Connection = con.Conexao;
                // Uses the same guard, joins and ordering as GetServicosTela; only the WHERE
                // column differs.
                cmdSQL.CommandText = @"IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE   TABLE_NAME = 'ZWEBSERVICE_TELA'))
                                                        BEGIN
	                                                        SELECT WS.*,V.TP_FUNCAO,V.TIPO_RETORNO ,V.DESCRICAO AS NOME_FUNCAO,
                                                            VR.DESCRICAO AS NOME_FUNCAO_RET FROM ZWEBSERVICE_TELA WS
                                                            LEFT JOIN ZVIEWS V ON V.COD = WS.FUNCAO_BD 
                                                            LEFT JOIN ZVIEWS VR ON VR.COD = WS.FUNCAO_BD_RET 
                                                            WHERE WS.TABELA=@codTabela 
                                                            ORDER BY NOME
                                                        END
                                                        ELSE
                                                        PRINT'NÃO EXISTE ZWEBSERVICE_TELA' ";
                cmdSQL.Parameters.AddWithValue("@codTabela", codTabela);
                con.Conectar();
                dr = cmdSQL.ExecuteReader();
                while (dr.Read())
                {
                    WsTela p = new WsTela();

                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(dr[i].ToString()))
                        {
                            if (p.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(dr.GetName(i).ToUpper())))
                            {
                                p.GetType().GetProperty(dr.GetName(i).ToUpper()).SetValue(p, dr[i], null);
                            }
                        }
                    }

                    // As in GetServicosTela, the child lists are keyed by the COD just mapped from
                    // this row.
                    p.PARAMETROS = new WsTelaParametros().GetParametrosServicoTela(conString, p.cod.ToString());
                    p.RETORNOS = new WsTelaRetornos().GetRetornosServicoTela(conString, p.cod.ToString());
                    list.Add(p);
                }

            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }
            finally
            {
                con.Desconectar();
            }
            return list;
        }






        /// <summary>
        /// Pega Ws
        /// </summary>
        public WsTela GetServicoTela(string cod, string conString = "")
        {
            // Loads one service by COD. If no row matches, it returns a blank WsTela whose
            // parameter and return lists are still queried for cod.
            SqlDataReader dr;
            Conexaobd con = new Conexaobd();
            SqlCommand cmdSQL = new SqlCommand();
            WsTela wsTela = new WsTela();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    con.ConnectionString = conString;
                }
                cmdSQL.Connection = con.Conexao;
                // This query has no IF EXISTS guard and no join on FUNCAO_BD_RET, so a missing
                // table raises an error and NOME_FUNCAO_RET stays null.
                cmdSQL.CommandText = @"SELECT WS.*,V.TP_FUNCAO,V.TIPO_RETORNO ,V.DESCRICAO AS NOME_FUNCAO FROM ZWEBSERVICE_TELA WS
                                        LEFT JOIN ZVIEWS V ON V.COD = WS.FUNCAO_BD WHERE WS.COD=@cod";
                cmdSQL.Parameters.AddWithValue("@cod", cod);
                con.Conectar();
                dr = cmdSQL.ExecuteReader();
                // Every row is written into the same object, so if several rows came back, the
                // last row's non-empty columns would win.
                while (dr.Read())
                {
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(dr[i].ToString()))
                        {
                            if (wsTela.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(dr.GetName(i).ToUpper())))
                            {
                                wsTela.GetType().GetProperty(dr.GetName(i).ToUpper()).SetValue(wsTela, dr[i], null);
                            }
                        }
                    }
                }
                // Uses the cod argument rather than wsTela.COD, so these lists load even when no
                // service row was found.
                wsTela.PARAMETROS = new WsTelaParametros().GetParametrosServicoTela(conString, cod);

                wsTela.RETORNOS = new WsTelaRetornos().GetRetornosServicoTela(conString, cod);

            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }
            finally
            {
                con.Desconectar();
            }
            return wsTela;
        }


        /// <summary>
        /// Needs NOME_FUNCAO and PARAM_FUNCAO to be set already, as the Get methods do from the
        /// joined ZVIEWS row and the service row.
        /// </summary>
        public void ExecutaView(string conString = "")
        {
            Conexaobd con = new Conexaobd();
            SqlDataReader dr;
            SqlCommand cmdSQL = new SqlCommand();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    con.ConnectionString = conString;
                }
                cmdSQL.Connection = con.Conexao;
                // When NOME_FUNCAO is fn and PARAM_FUNCAO is 1,2, Chamada receives the command and
                // the text fn(1,2). Whatever it returns is placed after SELECT * FROM.
                cmdSQL.CommandText = string.Format(@"SELECT * FROM {0} ", Conexaobd.Chamada(cmdSQL, NOME_FUNCAO + "(" + PARAM_FUNCAO + ")"));
                con.Conectar();
                dr = cmdSQL.ExecuteReader();
                while (dr.Read())
                {
                    
                    // The list is recreated for every row, so after the loop VALORESVIEW holds
                    // only the last row's columns. If there are no rows, it keeps its earlier
                    // value.
                    VALORESVIEW = new List<ValoresView>();

                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(dr[i].ToString()))
                        {

                            // Null and empty columns are left out, so the list can be shorter than
                            // FieldCount, and its positions don't line up with column indexes.
                            VALORESVIEW.Add(new ValoresView(dr.GetName(i).ToUpper(),dr[i].ToString()));
                        }
                    }
                }


            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }
            finally
            {
                con.Desconectar();
            }
          
        }


        /// <summary>
        /// Runs the routine named by NOME_FUNCAO_RET with PARAM_FUNC_RET and returns nothing to the
        /// caller; the affected-row count is discarded.
        /// </summary>
        public void ExecutaFuncao(string conString = "")
        {
            Conexaobd con = new Conexaobd();
            SqlCommand cmdSQL = new SqlCommand();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    con.ConnectionString = conString;
                }
                cmdSQL.Connection = con.Conexao;
                // Builds the same name(params) text as ExecutaView, but prefixes it with EXEC and
                // passes true as Chamada's third argument.
                cmdSQL.CommandText = string.Format(@"EXEC {0} ", Conexaobd.Chamada(cmdSQL, NOME_FUNCAO_RET + "(" + PARAM_FUNC_RET + ")", true));
                con.Conectar();
                cmdSQL.ExecuteNonQuery();

            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }
            finally
            {
                con.Desconectar();
            }

        }


        /// <summary>
        /// Evento and Parametros are concatenated as they are, with no parentheses added as
        /// ExecutaView and ExecutaFuncao add them. For example, fn and (1) give fn(1).
        /// </summary>
        void ExecutaEvento(string Evento, string Parametros, string conString = "")
        {
            Conexaobd con = new Conexaobd();
            SqlCommand cmdSQL = new SqlCommand();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    con.ConnectionString = conString;

                }
                cmdSQL.Connection = con.Conexao;
                // TP_FUNCAO picks the statement form: Consulta gives a SELECT, and any other
                // value, including Procedure and the unset 0, gives EXEC.
                if (TP_FUNCAO == tipo_funcao.Consulta)
                {

                    // TIPO_RETORNO must be non-null on this path, since Equals is called on it.
                    // Only the exact text TABLE selects the table form.
                    if (TIPO_RETORNO.Equals("TABLE"))
                    {
                        // A table-valued result is queried with SELECT TOP 1 * FROM the call text.
                        cmdSQL.CommandText = string.Format(@"SELECT TOP 1 * FROM {0}", Conexaobd.Chamada(cmdSQL, Evento + Parametros));
                    }
                    else
                    {
                        // Any other return type is treated as a scalar function called through the
                        // dbo schema.
                        cmdSQL.CommandText = string.Format(@"SELECT dbo.{0}", Conexaobd.Chamada(cmdSQL, Evento + Parametros));
                    }

                }
                else
                {

                    cmdSQL.CommandText = string.Format(@"EXEC {0} ", Conexaobd.Chamada(cmdSQL, Evento + Parametros, true));

                }
                con.Conectar();

                // The statement runs, but nothing from the reader is read or returned.
                cmdSQL.ExecuteReader();

            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }
            finally
            {
                con.Desconectar();
            }
        }

    }
}
