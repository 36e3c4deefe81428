/*
 * Builds lookup lists for a related field. The table and column codes are resolved to names
 * through tabela and campo_tela, then COD and that column are read from every matching row, sorted
 * by the column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Web;

namespace Classes
{
    /// <summary>
    /// A lookup entry, with the row's COD as VALOR and the chosen column's text as TEXTO. The same
    /// class holds the query that builds these lists.
    /// </summary>
    public class valores_relacionamento
    {
        int valor;
        string texto;

        public string TEXTO
        {
            get { return texto; }
            set { texto = value; }
        }
        public int VALOR
        {
            get { return valor; }
            set { valor = value; }
        }

        /// <summary>
        /// Returns an empty list without querying when either the table or the column cannot be
        /// resolved. The table lookup runs before the try block, so its errors are not rewrapped.
        /// </summary>
        public List<valores_relacionamento> Get_Relacionamentos(int Codtabela, int Codcampo, string filtro = "", string conString = "")
        {
            Conexaobd c = new Conexaobd();
            SqlDataReader dr;
            SqlCommand cmd = new SqlCommand();
            List<valores_relacionamento> l = new List<valores_relacionamento>();
            tabela tab = new tabela().Get_tabelaByCod(Codtabela, conString);

            string nometabela = String.Empty;
            string nomecampo = String.Empty;

            try
            {
                if (tab != null)
                {
                    nometabela = tab.NOME;
                }
                campo_tela campotela = new campo_tela().Get_campoByCod(Codcampo, conString);
                if (campotela != null)
                {
                    nomecampo = campotela.NOME_CAMPO;
                }
                if (!String.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }
                if (!String.IsNullOrEmpty(nomecampo) && !String.IsNullOrEmpty(nometabela))
                {

                    string commandText = string.Format(@"SELECT {1}.COD,{1}.{0} FROM {1} ", tabela.Delimitar(nomecampo), tabela.Delimitar(nometabela));
                    if (!String.IsNullOrEmpty(filtro))
                    {
                        // A filter containing @ or $ is replaced by WHERE 1=1, so every row is
                        // returned. Any other filter is appended exactly as written.
                        if (filtro.Contains("@")|| filtro.Contains("$"))
                        {
                            commandText += " WHERE 1=1";
                        }
                        else
                        {
                            commandText += string.Format(" WHERE {0}", filtro);
                        }

                    }
                    commandText += string.Format(" ORDER BY {0}.{1}", tabela.Delimitar(nometabela), tabela.Delimitar(nomecampo));

                    cmd.Connection = c.Conexao;
                    cmd.CommandText = commandText;

                    c.Conectar();
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        valores_relacionamento val = new valores_relacionamento();
                        // The cast needs COD to be an int column. NULL display values become empty
                        // strings.
                        val.VALOR = (int)dr[0];
                        val.TEXTO = dr[1].ToString();

                        l.Add(val);
                    }
                }
                return l;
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
    }
}
