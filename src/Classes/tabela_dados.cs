/*
 * Returns the rows of a business table, named at run time and optionally filtered by a WHERE
 * condition, as a DataTable. Unlike the metadata readers, it does no mapping to objects. It builds
 * the SQL text from its arguments, opens the connection, and fills a DataSet with a
 * SqlDataAdapter. It then disconnects in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Classes
{
    public class tabela_dados 
    {
        #region Atributos
        private int cod;
        private string nome;
        /// <summary>
        /// Not read or filled by Get_DadosTabela; it is only carried by the property below.
        /// </summary>
        private List<campos_dados> campos;
        #endregion
        #region Propriedades
        public int COD 
        {
            get { return cod;}
            set { cod = value;}
        }
        public string NOME 
        {
            get { return nome;}
            set { nome = value;}
        }
        public List<campos_dados> CAMPOS 
        {
            get { return campos;}
            set { campos = value;}
        }
        #endregion
        #region Metodos
        /// <summary>
        /// Pega as linhas dos dados das tabelas de negócio
        /// </summary>
        /// <param name="nome"></param>
        /// <param name="filtro"></param>
        /// <returns></returns>
        public DataTable Get_DadosTabela(string nome, string conString = "", string filtro = "")
        {
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            DataSet dados = new DataSet();
           
            try
            {
                 if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                
                // The trailing space keeps the table name and the optional WHERE apart. Table "TB"
                // with filter "COD = 5" becomes "SELECT * FROM TB WHERE COD = 5".
                String sql = String.Format("SELECT * FROM {0} ", nome);              
                if (!String.IsNullOrEmpty(filtro))
                {
                    sql += String.Format("WHERE {0}", filtro);
                }
                cmd.CommandText = sql;
                conn.Conectar();
                
                // The connection is already open, so SqlDataAdapter.Fill leaves it open; the
                // Desconectar in the finally block closes it.
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dados, nome);                       
            }
            catch (Exception ex)
            {
                
                throw new Exception(ex.Message);
            }
            finally
            {
                conn.Desconectar();
            }
            
            // Fill gives the first result table the name passed in, and since the DataSet was new
            // and the query returns one result set, Tables[0] is that table. A table with no
            // matching rows still yields a DataTable with its columns and zero rows.
            return dados.Tables[0];
        }
        #endregion
    }
}
