/*
 * Holds one return-handling row of a screen service and loads every ZWEBSERVICE_TELA_RETORNO row
 * for a given WSTELA code. Columns are copied onto the upper-case properties by matching names
 * through reflection. WsTela calls this loader once for each service it loads and stores the
 * result in RETORNOS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    /// <summary>
    /// A property is filled only when a column with exactly its name, after upper-casing, comes
    /// back non-empty; otherwise it keeps its default.
    /// </summary>
    public class WsTelaRetornos
    {
        int cod;
        int wstela;
        string param_retorno;
        string atu_param_tela;
        bool exibir_msg_ret;
        bool islista;
        string separador_lista;
        string campos_lista;
        string atu_block_tela;

        

        public int COD { get => cod; set => cod = value; }
        public int WSTELA { get => wstela; set => wstela = value; }
        public string PARAM_RETORNO { get => param_retorno; set => param_retorno = value; }
        public string ATU_PARAM_TELA { get => atu_param_tela; set => atu_param_tela = value; }
        public bool EXIBIR_MSG_RET { get => exibir_msg_ret; set => exibir_msg_ret = value; }
        public bool ISLISTA { get => islista; set => islista = value; }
        public string CAMPOS_LISTA { get => campos_lista; set => campos_lista = value; }
        public string ATU_BLOCK_TELA { get => atu_block_tela; set => atu_block_tela = value; }
        public string SEPARADOR_LISTA { get => separador_lista; set => separador_lista = value; }

        /*
         * 
         * Verbos
         * 
         */


        /// <summary>
        /// Popula lista
        /// </summary>
        public List<WsTelaRetornos> GetRetornosServicoTela(string conString = "", string codWsTela = "")
        {
            SqlDataReader dr;
            Conexaobd con = new Conexaobd();
            SqlCommand cmdSQL = new SqlCommand();
            List<WsTelaRetornos> list = new List<WsTelaRetornos>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    con.ConnectionString = conString;
                }
                cmdSQL.Connection = con.Conexao;
                // Unlike WsTela.GetServicosTela, this query has no table-existence guard, so a
                // missing table makes it throw.
                cmdSQL.CommandText = @"SELECT * FROM ZWEBSERVICE_TELA_RETORNO WHERE WSTELA=@codWsTela ";
                cmdSQL.Parameters.AddWithValue("@codWsTela", codWsTela);
                con.Conectar();
                dr = cmdSQL.ExecuteReader();

                while (dr.Read())
                {
                    WsTelaRetornos p = new WsTelaRetornos();

                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // DBNull and empty strings give an empty ToString, so, for example, a null
                        // ISLISTA leaves false and a null SEPARADOR_LISTA leaves null.
                        if (!string.IsNullOrEmpty(dr[i].ToString()))
                        {
                            if (p.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(dr.GetName(i).ToUpper())))
                            {
                                // The reader value is assigned as is, so a column whose runtime
                                // type doesn't fit the property makes SetValue throw.
                                p.GetType().GetProperty(dr.GetName(i).ToUpper()).SetValue(p, dr[i], null);
                            }
                        }
                    }
                    // Each row becomes a new object. With no rows, the caller gets an empty list
                    // rather than null.
                    list.Add(p);
                }

            }
            catch (System.Exception e)
            {
                // The caller sees a plain Exception with only the original message, after the
                // finally block has disconnected.
                throw new System.Exception(e.Message);
            }
            finally
            {
                con.Desconectar();
            }
            return list;
        }
    }
}
