/*
 * Loads the tabs (ZFICHA_TAB_CAMPOS rows) of one table in ORDEM order, each with its table name
 * from ZTABELAS. It then fills each tab's field list by calling campo_tela.Get_allcamposByFicha,
 * so a caller gets the whole tab-and-field tree in one call. It makes one query for the tabs plus
 * one per tab, each on its own Conexaobd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    [Serializable]
    public class ficha_tab_campos
    {
        #region Atritutos
        private int cod;
        private int cod_tabela;
        private string nome;
        private string nome_tabela;
        private int ordem;
        /// <summary>
        /// Null until Get_allfichas assigns it; after that call it is a list, which may be empty.
        /// </summary>
        private List<campo_tela> campos;
        #endregion
        #region Propriedades
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }
        public int COD_TABELA 
        {
            get { return cod_tabela; }
            set { cod_tabela = value; }
        }
        public string NOME_TABELA 
        {
            get { return nome_tabela; }
            set { nome_tabela = value; }
        }
        public string NOME 
        {
            get { return nome; }
            set { nome = value; }
        }
        public int ORDEM 
        {
            get { return ordem; }
            set { ordem = value; }
        }
        public List<campo_tela> CAMPOS 
        {
            get { return campos; }
            set { campos = value; }
        }
        #endregion
        #region Métodos        
        /// <summary>
        /// filtroCP is not used in this query; it is handed unchanged to every Get_allcamposByFicha
        /// call, so it must be a fragment that continues that method's WHERE clause.
        /// </summary>
        public List<ficha_tab_campos> Get_allfichas(int cod_tabela, string conString = "", string filtroCP = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            List<ficha_tab_campos> lista = new List<ficha_tab_campos>();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                cmd.CommandText = @"SELECT FICHA.*,TB.NOME AS NOME_TABELA FROM ZFICHA_TAB_CAMPOS AS FICHA
                                        LEFT JOIN ZTABELAS AS TB ON FICHA.COD_TABELA = TB.COD
                                        WHERE FICHA.COD_TABELA = @COD_TABELA ORDER BY FICHA.ORDEM";
                cmd.Parameters.AddWithValue("@COD_TABELA", cod_tabela);
                conn.Conectar();

                retorno = cmd.ExecuteReader();
                while (retorno.Read())
                {
                    ficha_tab_campos item = new ficha_tab_campos();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // NULL columns are skipped, so a tab without a matching ZTABELAS row keeps
                        // NOME_TABELA null. CAMPOS has no column of its own and is set separately
                        // below.
                        if (!String.IsNullOrEmpty(retorno[i].ToString()) && item.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            item.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(item, retorno[i], null);
                        }
                    }
                    
                    // Runs while this reader is still open. The nested call creates and closes its
                    // own connection and receives the same conString, so both reads use the same
                    // database. Its COD comes from the row just mapped; if COD were NULL it would
                    // stay 0 and the nested query would look for tab 0.
                    item.CAMPOS = new campo_tela().Get_allcamposByFicha(cod_tabela,item.COD,conString,filtroCP) ;
                    lista.Add(item);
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
