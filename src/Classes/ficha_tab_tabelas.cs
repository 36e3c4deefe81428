/*
 * Reads the related-table tabs of one table from ZFICHA_TAB_TABELAS, ordered by ORDEM. Each tab
 * carries the name of the owning table and the name of the related table, both from ZTABELAS. The
 * query is parameterised and the columns are mapped by reflection onto same-named upper-case
 * properties. The connection is closed in a finally block. No child lists are loaded, so each item
 * is flat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    [Serializable]
    public class ficha_tab_tabelas
    {
        #region Atritutos
        private int cod;
        private int cod_tabela;
        private string nome;
        private string nome_tabela;
        private int ordem;
        /// <summary>
        /// Code of the related table in ZTABELAS; its name is loaded into nome_tb_relacao by the
        /// second join.
        /// </summary>
        private int tab_relacao;
        /// <summary>
        /// Null when TAB_RELACAO is NULL or matches no ZTABELAS row, because the left join then
        /// yields NULL and the mapper skips it.
        /// </summary>
        private string nome_tb_relacao;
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
        public int TAB_RELACAO
        {
            get { return tab_relacao; }
            set { tab_relacao = value; }
        }
        public string NOME_TB_RELACAO
        {
            get { return nome_tb_relacao; }
            set { nome_tb_relacao = value; }
        }
        #endregion
        #region Métodos        
        /// <summary>
        /// An empty conString keeps the Conexaobd instance's own connection string. A table with no
        /// tabs returns an empty list, not null.
        /// </summary>
        public List<ficha_tab_tabelas> Get_allfichas(int cod_tabela, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            List<ficha_tab_tabelas> lista = new List<ficha_tab_tabelas>();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                // ZTABELAS is joined twice under different aliases. TB supplies the owner's name
                // and TBR the related table's name, so both can be returned in one row under
                // distinct column names.
                cmd.CommandText = @"SELECT FICHA.*,TB.NOME AS NOME_TABELA, TBR.NOME AS NOME_TB_RELACAO FROM ZFICHA_TAB_TABELAS AS FICHA
                                        LEFT JOIN ZTABELAS AS TB ON FICHA.COD_TABELA = TB.COD 
                                        LEFT JOIN ZTABELAS AS TBR ON FICHA.TAB_RELACAO = TBR.COD 
                                        WHERE FICHA.COD_TABELA = @COD_TABELA ORDER BY FICHA.ORDEM";
                cmd.Parameters.AddWithValue("@COD_TABELA", cod_tabela);
                conn.Conectar();

                retorno = cmd.ExecuteReader();
                while (retorno.Read())
                {
                    ficha_tab_tabelas item = new ficha_tab_tabelas();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // SetValue needs the column's CLR type to equal the property type. An
                        // unmatched column is ignored, and a NULL keeps the property default.
                        if (!String.IsNullOrEmpty(retorno[i].ToString()) && item.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            item.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(item, retorno[i], null);
                        }
                    }
                    lista.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the message only, dropping the original type and stack trace.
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
