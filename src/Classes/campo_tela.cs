/*
 * Reads the screen-field metadata stored in ZCAMPOS and turns each row into a campo_tela. One
 * method looks a field up by code, one by field and table name, and three return ordered lists:
 * all fields of a table, the fields of one tab, or the fields flagged for grid, search or export.
 * Every method opens its own Conexaobd, runs one parameterised query and maps columns onto
 * properties by reflection. It closes the connection in a finally block. Callers must pass the
 * connection string explicitly if it should differ from the one Conexaobd starts with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    /// <summary>
    /// The methods below create and return new instances; none of them reads or changes the fields
    /// of the instance they are called on, so a throwaway new campo_tela() is enough to call them.
    /// </summary>
    [Serializable]
    public class campo_tela
    {
        #region Atributos
        private int cod;
        private string nome_campo;
        private int cod_tabela;
        private string nome_caption;
        private int tipo_campo;
        private int tamanho_campo;
        private int ordem;
        private string estilo;
        private bool editavel;
        private bool visivel;
        private bool obrigatorio;
        private int tabela_rel;
        /// <summary>
        /// Filled only from the T.Nome alias in the list queries. The two single-field lookups
        /// select plain ZCAMPOS columns, so there it stays null unless ZCAMPOS has a column with
        /// this name.
        /// </summary>
        private string nome_tabela_rel;
        private int campo_rel;
        private string nome_campo_rel;
        private string filtro_relacao;
        private string parametro_filtro;
        private int campo_atualizar;
        private int id_enum;
        private int mascara;
        private int dbtipo;
        private string dbtamanho;
        private bool chave_unica;
        private bool exibir_filtro;
        private bool pesquisavel;
        private bool exportar;
        private int ficha;
        /// <summary>
        /// Only Get_allcamposByFicha selects a NOME_FICHA column, so every other reader leaves this
        /// null unless ZCAMPOS has a column with this name.
        /// </summary>
        private string nome_ficha;
        private string help;
        /// <summary>
        /// Set only when the list queries compute POSSUIEVENTO and the value is not NULL; otherwise
        /// it keeps the default false.
        /// </summary>
        private bool possuiEvento;
        #endregion
        #region Propriedades
        /// <summary>
        /// The readers match each column name, upper-cased, against these property names. Renaming
        /// a property or changing its type therefore changes which columns load, or makes loading
        /// throw.
        /// </summary>
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }
        public string NOME_CAMPO
        {
            get { return nome_campo; }
            set { nome_campo = value; }
        }
        public int COD_TABELA
        {
            get { return cod_tabela; }
            set { cod_tabela = value; }
        }
        public string NOME_CAPTION
        {
            get { return nome_caption; }
            set { nome_caption = value; }
        }
        public int TIPO_CAMPO
        {
            get { return this.tipo_campo; }
            set { this.tipo_campo = value; }
        }
        public int TAMANHO_CAMPO
        {
            get { return tamanho_campo; }
            set { tamanho_campo = value; }
        }
        public int ORDEM
        {
            get { return ordem; }
            set { ordem = value; }
        }
        public string ESTILO
        {
            get { return estilo; }
            set { estilo = value; }
        }
        public bool EDITAVEL
        {
            get { return editavel; }
            set { editavel = value; }
        }
        public bool VISIVEL
        {
            get { return visivel; }
            set { visivel = value; }
        }
        public bool OBRIGATORIO
        {
            get { return obrigatorio; }
            set { obrigatorio = value; }
        }
        public int TABELA_REL
        {
            get { return tabela_rel; }
            set { tabela_rel = value; }
        }
        public string NOME_TABELA_REL
        {
            get { return nome_tabela_rel; }
            set { nome_tabela_rel = value; }
        }
        public int CAMPO_REL
        {
            get { return campo_rel; }
            set { campo_rel = value; }
        }
        public string NOME_CAMPO_REL
        {
            get { return nome_campo_rel; }
            set { nome_campo_rel = value; }
        }
        public string FILTRO_RELACAO
        {
            get { return filtro_relacao; }
            set { filtro_relacao = value; }
        }
        public int CAMPO_ATUALIZAR
        {
            get { return campo_atualizar; }
            set { campo_atualizar = value; }
        }
        public int ID_ENUM 
        {
            get { return id_enum;}
            set { id_enum = value; }
        }
        public int MASCARA
        {
            get { return mascara;}
            set { mascara = value; }
        }
        public int DBTIPO 
        {
            get { return dbtipo;}
            set { dbtipo = value; }
        }
        public string DBTAMANHO 
        {
            get { return dbtamanho;}
            set { dbtamanho = value; }
        }
        public bool CHAVE_UNICA 
        {
            get { return chave_unica;}
            set { chave_unica = value; }
        }
        public bool EXIBIR_FILTRO
        {
            get { return exibir_filtro;}
            set { exibir_filtro = value; }
        }
        
        public bool EXPORTAR 
        {
            get { return exportar;}
            set { exportar = value; }
        }
        public bool PESQUISAVEL 
        {
            get { return pesquisavel;}
            set { pesquisavel = value; }
        }
        public string NOME_FICHA 
        {
            get { return nome_ficha;}
            set { nome_ficha = value; }
        }
        public int FICHA 
        {
            get { return ficha;}
            set { ficha = value; }
        }
        public string HELP 
        {
            get { return help;}
            set { help = value; }
        }
        public bool POSSUIEVENTO
        {
            get { return possuiEvento;}
            set { possuiEvento= value; }
        }
        public string PARAMETRO_FILTRO
        {
            get { return parametro_filtro; }
            set { parametro_filtro = value; }
        }
	    #endregion
        #region Metodos 
        /// <summary>
        /// Busca um Campo pelo código vindo do Banco de dados
        /// </summary>
        /// <param name="cod_campo"></param>
        /// <returns></returns>
        public campo_tela Get_campoByCod(int cod_campo, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            campo_tela campo = new campo_tela();
            try
            {
                // An empty conString leaves the Conexaobd instance with the connection string it
                // was created with; only a non-empty value replaces it.
                if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                cmd.CommandText = "SELECT * FROM ZCAMPOS WHERE COD = @COD";
                cmd.Parameters.AddWithValue("@COD", cod_campo);
                conn.Conectar();

                retorno = cmd.ExecuteReader();
                // If no row matches, the loop never runs and the caller gets an instance with COD
                // 0 and null strings rather than null. If several rows came back, later rows would
                // overwrite the same object.
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // A NULL column gives DBNull, whose ToString() is empty, so it is skipped
                        // and the property keeps its default. Empty strings are skipped the same
                        // way. Example: column nome_campo holding "CPF" upper-cases to NOME_CAMPO,
                        // which exists, so it is set. A bit holding false prints as "False" and is
                        // still set. Columns without a matching property are ignored.
                        if (!String.IsNullOrEmpty(retorno[i].ToString()) && campo.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            // PropertyInfo.SetValue does no conversion, so the column's CLR type
                            // must equal the property type, for example int for int and bool for
                            // bit. A mismatch throws ArgumentException, which ends up in the catch
                            // below.
                            campo.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(campo, retorno[i], null);
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the message text; the original
                // exception type, inner exception and stack trace are not passed on.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the connection is released even when the
                // query or the reflection mapping throws.
                conn.Desconectar();
            }
            return campo;
        }

        /// <summary>
        /// Finds a field by its NOME_CAMPO inside the table whose ZTABELAS.NOME equals Tabela. Both
        /// comparisons are done by the server's collation. With no match it returns an empty
        /// instance, as Get_campoByCod does.
        /// </summary>
        public campo_tela Get_campoByNome(string nomeCampo,string Tabela ,string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            campo_tela campo = new campo_tela();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                cmd.CommandText = @"SELECT CP.* FROM ZCAMPOS CP
                                        JOIN ZTABELAS TB ON CP.COD_TABELA = TB.COD
                                        WHERE CP.NOME_CAMPO = @CAMPO AND  TB.NOME = @TABELA";
                cmd.Parameters.AddWithValue("@CAMPO", nomeCampo);
                cmd.Parameters.AddWithValue("@TABELA", Tabela);
                conn.Conectar();

                retorno = cmd.ExecuteReader();
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!String.IsNullOrEmpty(retorno[i].ToString()) && campo.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            campo.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(campo, retorno[i], null);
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
                conn.Desconectar();
            }
            return campo;
        }
        /// <summary>
        /// Returns every field of table cod_tabela ordered by ORDEM, with the related table name
        /// and related field name taken from left joins. When TABELA_REL or CAMPO_REL has no match,
        /// those names stay null.
        /// </summary>
        public List<campo_tela> Get_allcampos(int cod_tabela, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            List<campo_tela> lista = new List<campo_tela>();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                // The IF EXISTS picks between two queries at run time. POSSUIEVENTO is added only
                // when ZEVENTOS_CAMPOS exists. The UNION collapses the hits from ZEVENTOS_CAMPOS
                // and ZWEBSERVICE_TELA to at most one row of 1. A field with any event or
                // web-service link gets bit 1, which sets POSSUIEVENTO true. A field with none
                // gets NULL, which the mapper skips, leaving it false.
                cmd.CommandText = @"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[ZEVENTOS_CAMPOS]') AND type in (N'U'))
                                    SELECT C.*, T.Nome AS NOME_TABELA_REL, CR.NOME_CAMPO AS NOME_CAMPO_REL,
                                    CONVERT(BIT, (SELECT 1 FROM ZEVENTOS_CAMPOS AS EV WHERE C.COD= EV.CAMPO UNION SELECT 1 FROM ZWEBSERVICE_TELA AS WS WHERE WS.EXEC_CAMPO = C.COD))AS POSSUIEVENTO
                                    FROM ZCAMPOS AS C 
                                    LEFT JOIN ZTABELAS AS T ON C.TABELA_REL = T.Cod
                                    LEFT JOIN ZCAMPOS AS CR ON C.CAMPO_REL = CR.COD
                                    WHERE C.COD_TABELA = @COD_TABELA ORDER BY C.ORDEM
                                ELSE
	                                SELECT C.*, T.Nome AS NOME_TABELA_REL, CR.NOME_CAMPO AS NOME_CAMPO_REL
	                                FROM ZCAMPOS AS C 
	                                LEFT JOIN ZTABELAS AS T ON C.TABELA_REL = T.Cod
	                                LEFT JOIN ZCAMPOS AS CR ON C.CAMPO_REL = CR.COD
                                WHERE C.COD_TABELA = @COD_TABELA ORDER BY C.ORDEM";
                cmd.Parameters.AddWithValue("@COD_TABELA", cod_tabela);
                conn.Conectar();

                retorno = cmd.ExecuteReader();
                while (retorno.Read())
                {
                    // A fresh instance per row keeps list entries independent. Columns the row has
                    // as NULL keep their defaults instead of inheriting values from the previous
                    // row.
                    campo_tela campo = new campo_tela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!String.IsNullOrEmpty(retorno[i].ToString()) && campo.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            campo.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(campo, retorno[i], null);
                        }
                    }                    
                    lista.Add(campo);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                conn.Desconectar();
            }
            return lista;
        }
        /// <summary>
        /// Like Get_allcampos, but limited to the fields whose FICHA is cod_ficha, and also returns
        /// the tab's name as NOME_FICHA. Results are ordered by ORDEM.
        /// </summary>
        public List<campo_tela> Get_allcamposByFicha(int cod_tabela, int cod_ficha, string conString = "", string filtro = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            List<campo_tela> lista = new List<campo_tela>();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                // filtro is pasted right after F.COD=@COD_FICHA in both branches. It must
                // therefore continue the WHERE clause, for example " AND C.VISIVEL = 1", and an
                // empty string leaves the query as is. Because the WHERE tests F.COD, fields whose
                // FICHA matches no ZFICHA_TAB_CAMPOS row never appear, despite the LEFT JOIN.
                cmd.CommandText = String.Format(@"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[ZEVENTOS_CAMPOS]') AND type in (N'U'))
                                        SELECT C.*,F.NOME AS NOME_FICHA, T.NOME AS NOME_TABELA_REL, CR.NOME_CAMPO AS NOME_CAMPO_REL,
                                        CONVERT(BIT, (SELECT 1 FROM ZEVENTOS_CAMPOS AS EV WHERE C.COD= EV.CAMPO UNION SELECT 1 FROM ZWEBSERVICE_TELA AS WS WHERE WS.EXEC_CAMPO = C.COD))AS POSSUIEVENTO
	                                    FROM ZCAMPOS AS C 
	                                    LEFT JOIN ZTABELAS AS T ON C.TABELA_REL = T.Cod
	                                    LEFT JOIN ZCAMPOS AS CR ON C.CAMPO_REL = CR.COD
	                                    LEFT JOIN ZFICHA_TAB_CAMPOS AS F ON C.FICHA = F.COD
	                                    WHERE C.COD_TABELA = @COD_TABELA AND F.COD=@COD_FICHA {0} ORDER BY  C.ORDEM
                                    ELSE
                                        SELECT C.*,F.NOME AS NOME_FICHA, T.NOME AS NOME_TABELA_REL, CR.NOME_CAMPO AS NOME_CAMPO_REL                                        
	                                    FROM ZCAMPOS AS C 
	                                    LEFT JOIN ZTABELAS AS T ON C.TABELA_REL = T.Cod
	                                    LEFT JOIN ZCAMPOS AS CR ON C.CAMPO_REL = CR.COD
	                                    LEFT JOIN ZFICHA_TAB_CAMPOS AS F ON C.FICHA = F.COD
	                                    WHERE C.COD_TABELA = @COD_TABELA AND F.COD=@COD_FICHA {0} ORDER BY  C.ORDEM", filtro);
                cmd.Parameters.AddWithValue("@COD_TABELA", cod_tabela);
                cmd.Parameters.AddWithValue("@COD_FICHA", cod_ficha);
                conn.Conectar();

                retorno = cmd.ExecuteReader();
                while (retorno.Read())
                {
                    campo_tela campo = new campo_tela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!String.IsNullOrEmpty(retorno[i].ToString()) && campo.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            campo.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(campo, retorno[i], null);
                        }
                    }                   
                    lista.Add(campo);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                conn.Desconectar();
            }
            return lista;
        }
        /// <summary>
        /// Returns the fields of the table named nome_tabela that carry one flag chosen by
        /// criterio, ordered by ORDEM, with the same related-name joins as Get_allcampos.
        /// POSSUIEVENTO is not selected here, so it stays false.
        /// </summary>
        public List<campo_tela> Get_allcamposFiltro(string nome_tabela, string criterio, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            List<campo_tela> lista = new List<campo_tela>();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                string sql = @"SELECT C.*, T.Nome AS NOME_TABELA_REL, CR.NOME_CAMPO AS NOME_CAMPO_REL
                                    FROM ZCAMPOS AS C 
                                    LEFT JOIN ZTABELAS AS T ON C.TABELA_REL = T.Cod
                                    LEFT JOIN ZCAMPOS AS CR ON C.CAMPO_REL = CR.COD
                                    JOIN ZTABELAS AS TB ON C.COD_TABELA = TB.Cod
                                    WHERE  TB.Nome = @TABELA
                                    AND {0}    
                                    ORDER BY C.ORDEM";
                // The match is exact and case-sensitive: GRID selects EXIBIR_FILTRO = 1, PESQUISA
                // selects PESQUISAVEL = 1, and EXPORT selects EXPORTAR = 1. Any other value leaves
                // CommandText unset, so ExecuteReader throws and the caller gets an Exception. A
                // null criterio throws at the first Equals.
                if (criterio.Equals("GRID"))
                {
                    cmd.CommandText = string.Format(sql, "C.EXIBIR_FILTRO = 1 ");
                }
                else if (criterio.Equals("PESQUISA"))
                {
                    cmd.CommandText = string.Format(sql, "C.PESQUISAVEL = 1");
                }
                else if (criterio.Equals("EXPORT"))
                {
                    cmd.CommandText = string.Format(sql, "C.EXPORTAR = 1");
                }
                // Only the table name goes in as a parameter; the flag condition is fixed text
                // chosen above.
                cmd.Parameters.AddWithValue("@TABELA", nome_tabela);
                conn.Conectar();

                retorno = cmd.ExecuteReader();
                while (retorno.Read())
                {
                    campo_tela campo = new campo_tela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!String.IsNullOrEmpty(retorno[i].ToString()) && campo.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            campo.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(campo, retorno[i], null);
                        }
                    }
                        
                    lista.Add(campo);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                conn.Desconectar();
            }
            return lista;
        }
               
        #endregion
    }
}
