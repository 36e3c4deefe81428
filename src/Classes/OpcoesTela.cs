/*
 * Holds one configured option of a screen, read from ZOPCOES_TELAS joined with ZVIEWS, and runs
 * the database function that option points to. Get_allOpcoesTela and Get_OpcaoTela read rows
 * through a Conexaobd connection. They copy each non-empty column onto the public property whose
 * name equals the upper-cased column name, so columns with no matching property are ignored.
 * ExecutaEvento relies on TP_FUNCAO and TIPO_RETORNO already being set on the instance, as the
 * loaders do. It picks the SQL form from them and fills DADOSRETORNO from the returned rows. Every
 * method opens its own connection and closes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Classes
{
    public class OpcoesTela
    {
       private int cod;
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }
	    
        private string nome;
        public string NOME
        {
            get { return nome; }
            set { nome = value; }
        }
	    
        private int tela;
        public int TELA
        {
            get { return tela; }
            set { tela = value; }
        }
	    
        private int funcao_bd;
        public int FUNCAO_BD
        {
            get { return funcao_bd; }
            set { funcao_bd = value; }
        }
	    
        /// <summary>
        /// NOME_FUNCAO is not a column of ZOPCOES_TELAS; the loaders fill it from ZVIEWS.DESCRICAO
        /// through the NOME_FUNCAO alias in their SELECT.
        /// </summary>
        private string nome_funcao;//campo extra
        public string NOME_FUNCAO
        {
            get { return nome_funcao; }
            set { nome_funcao = value; }
        }
        
        private string param_fun_bd;
        public string PARAM_FUN_BD
        {
            get { return param_fun_bd; }
            set { param_fun_bd = value; }
        }

        private int processo_sequencia;
        public int PROCESSO_SEQUENCIA
        {
            get { return processo_sequencia; }
            set { processo_sequencia = value; }
        }
              

        private bool confirma_processo2;
        public bool CONFIRMA_PROCESSO2
        {
            get { return confirma_processo2; }
            set { confirma_processo2 = value; }
        }
	    private string campos_atu_retorno;

        public string CAMPOS_ATU_RETORNO
        {
            get { return campos_atu_retorno; }
            set { campos_atu_retorno = value; }
        }

        /// <summary>
        /// ExecutaEvento replaces this with a new list on every call, so the results of an earlier
        /// event are discarded.
        /// </summary>
        private List<campos_dados> dadosRetorno;
        public List<campos_dados> DADOSRETORNO
        {
            get { return dadosRetorno; }
            set { dadosRetorno = value; }
        }

                private List<ItensRetorno> itensRetorno;
        public List<ItensRetorno> ITENSRETORNO
        {
            get { return itensRetorno; }
            set { itensRetorno = value; }
        }
        private string msg_sucesso;
        /// <summary>
        /// Read by ExecutaEvento to choose between a SELECT on a function and an EXEC; the loaders
        /// fill it from ZVIEWS.TP_FUNCAO.
        /// </summary>
        private tipo_funcao tp_funcao;
	    /// <summary>
	    /// Only the exact, case-sensitive value "TABLE" selects the table-valued form in
	    /// ExecutaEvento; any other value for a Consulta is run as a scalar function.
	    /// </summary>
	    private string tipo_retorno;
	    private string url_redirect;
	    private string param_url;
	    private bool salvar_antes;
	    private bool salvar_depois;

        public string MSG_SUCESSO
        {
            get { return msg_sucesso; }
            set { msg_sucesso = value; }
        }
        public tipo_funcao TP_FUNCAO
        {
            get { return tp_funcao; }
            set { tp_funcao = value; }
        }

        public string TIPO_RETORNO
        {
            get { return tipo_retorno; }
            set { tipo_retorno = value; }
        }

        public string URL_REDIRECT
        {
            get { return url_redirect; }
            set { url_redirect = value; }
        }

        public string PARAM_URL
        {
            get { return param_url; }
            set { param_url = value; }
        }

        public bool SALVAR_ANTES
        {
            get { return salvar_antes; }
            set { salvar_antes = value; }
        }
        public bool SALVAR_DEPOIS
        {
            get { return salvar_depois; }
            set { salvar_depois = value; }
        }


        /// <summary>
        /// Returns every option of screen codTela ordered by NOME. If ZOPCOES_TELAS does not exist,
        /// the batch only prints a message and produces no result rows, so the list comes back
        /// empty instead of the query failing.
        /// </summary>
        public List<OpcoesTela> Get_allOpcoesTela(string conString = "", string codTela = "")
        {
            System.Data.SqlClient.SqlDataReader retorno;
            Classes.Conexaobd conFunc = new Conexaobd();
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            var Lista = new List<OpcoesTela>();
            
            try
            {
                // An empty conString leaves the connection string of the new Conexaobd untouched.
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }

                comando.Connection = conFunc.Conexao;
                
                comando.CommandText = @"IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE   TABLE_NAME = 'ZOPCOES_TELAS'))
                                                        BEGIN
	                                                        SELECT OP.*,V.TP_FUNCAO,V.TIPO_RETORNO ,V.DESCRICAO AS NOME_FUNCAO FROM ZOPCOES_TELAS OP
                                                            LEFT JOIN ZVIEWS V ON V.COD = OP.FUNCAO_BD WHERE OP.TELA=@codTela 
                                                            ORDER BY NOME
                                                        END
                                                        ELSE
                                                        PRINT'NÃO EXISTE ZOPCOES_TELAS' ";
                // A null codTela is sent as an empty string so the parameter always has a value.
                comando.Parameters.AddWithValue("@codTela", codTela ?? string.Empty);
                conFunc.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    // A fresh instance per row; every row read adds one entry, even if all of its
                    // columns were skipped.
                    OpcoesTela newOpcoesTela = new OpcoesTela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // DBNull converts to empty text, so null columns are skipped and the
                        // property keeps its default (0, false or null). For example, a row with
                        // FUNCAO_BD = 7 and PARAM_FUN_BD NULL sets FUNCAO_BD to 7 and leaves
                        // PARAM_FUN_BD null. Property names are compared case-sensitively, which
                        // is why the column name is upper-cased first.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && newOpcoesTela.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))//a Classe Contem o campo trazido na consulta
                        {
                            // SetValue receives the raw reader value, so the column's runtime type
                            // must be assignable to the property's type, or reflection throws.
                            newOpcoesTela.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(newOpcoesTela, retorno[i], null);//Coloca o valor no Campo correspondente                             
                        }
                    }
                    Lista.Add(newOpcoesTela);
                }
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the original exception type and stack trace are
                // not kept.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs after success and after failure, so the connection is released either way.
                conFunc.Desconectar();
            }
            return Lista;
        }
        /// <summary>
        /// Loads the option whose COD equals cod. Unlike Get_allOpcoesTela, it does not check that
        /// the table exists. When no row matches, it returns a new instance with default values
        /// rather than null. If several rows came back, later rows would overwrite earlier ones
        /// column by column.
        /// </summary>
        public OpcoesTela Get_OpcaoTela(string cod, string conString= "")
        {

            System.Data.SqlClient.SqlDataReader retorno;
            Classes.Conexaobd conFunc = new Conexaobd();
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            OpcoesTela newOpcoesTela = new OpcoesTela();
            
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }

                comando.Connection = conFunc.Conexao;
                
                comando.CommandText = @"SELECT OP.*,V.TP_FUNCAO,V.TIPO_RETORNO ,V.DESCRICAO AS NOME_FUNCAO FROM ZOPCOES_TELAS OP
                                        LEFT JOIN ZVIEWS V ON V.COD = OP.FUNCAO_BD WHERE OP.COD=@cod";
                comando.Parameters.AddWithValue("@cod", cod ?? string.Empty);
                
                conFunc.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && newOpcoesTela.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))//a Classe Contem o campo trazido na consulta
                        {
                            newOpcoesTela.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(newOpcoesTela, retorno[i], null);//Coloca o valor no Campo correspondente                             
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                conFunc.Desconectar();
            }
            return newOpcoesTela;
        }

        /// <summary>
        /// Runs the database function configured on this option. Evento is passed to
        /// Conexaobd.Chamada, whose result is inserted into the SQL text. Every non-empty value of
        /// every returned row is stored in DADOSRETORNO.
        /// </summary>
        public void ExecutaEvento(string Evento,string conString = "")
        {
            Classes.Conexaobd conFunc = new Conexaobd();
            System.Data.SqlClient.SqlDataReader retorno;
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }
                comando.Connection = conFunc.Conexao;
                
                // There are three forms. A Consulta with TIPO_RETORNO "TABLE" becomes SELECT TOP 1
                // * FROM the call, so at most one row comes back. Any other Consulta becomes
                // SELECT dbo.<call>, for a scalar function. Every other TP_FUNCAO becomes EXEC,
                // with true passed to Chamada as its third argument.
                if (TP_FUNCAO ==  tipo_funcao.Consulta)
                {
                    if (TIPO_RETORNO.Equals("TABLE"))
                    {
                         comando.CommandText = string.Format("SELECT TOP 1 * FROM {0}",Conexaobd.Chamada(comando, Evento));

                    }
                    else//consulta escalar tem return
                    {
                        comando.CommandText = string.Format("SELECT dbo.{0}", Conexaobd.Chamada(comando, Evento));
                    }
                }
                else
                {
                    comando.CommandText = string.Format("EXEC {0} ", Conexaobd.Chamada(comando, Evento, true));
                }
                    
                
                // The list is reset before the query runs, so if the query fails, DADOSRETORNO is
                // left empty rather than holding the previous results.
                DADOSRETORNO = new List<campos_dados>();

                conFunc.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    campos_dados dado;
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))//Não coloca null na lista
                        {
                            // Each entry keeps the upper-cased column name, the value as text and
                            // the CLR type name of the value. For example, an int column gives
                            // DBTIPO "System.Int32" and VALOR "42".
                            dado = new campos_dados();
                            dado.NOME_CAMPO = retorno.GetName(i).ToUpper();
                            dado.VALOR = retorno[i].ToString();
                            dado.DBTIPO = retorno[i].GetType().ToString();
                            DADOSRETORNO.Add(dado);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                conFunc.Desconectar();
            }
        }
  }
}
