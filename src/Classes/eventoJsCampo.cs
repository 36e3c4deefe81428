/*
 * Loads the JavaScript event settings linked to one screen field from ZEVENTOS_JS_CAMPOS. It
 * returns one eventoJsCampo per row, each with its table, field, event code, attribute and
 * parameters. The method opens its own connection, copies the columns into same-named upper-case
 * properties by reflection and always disconnects in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    public class eventoJsCampo
    {
        #region Atributos
        private int cod;
        private int tabela;
        private int campo;
        private int evento_js;
        private string atributo;
        private string parametros;
        #endregion
        #region Propriedades
        public int COD
        {
            get { return cod;}
            set { cod = value;}
        }
        public int TABELA
        {
            get { return tabela;}
            set { tabela = value;}
        }
        public int CAMPO
        {
            get { return campo;}
            set { campo = value;}
        }
        public int EVENTO_JS
        {
            get { return evento_js;}
            set { evento_js = value;}
        }
        public string ATRIBUTO
        {
            get { return atributo;}
            set { atributo = value;}
        }
        public string PARAMETROS
        {
            get { return parametros;}
            set { parametros = value;}
        }
        #endregion
        #region Metodos
        /// <summary>
        /// Pega dados dos eventos js dos campos
        /// </summary>
        /// <param name="codCampo">filtrar por campo específico</param>
        /// <returns></returns>
        public List<eventoJsCampo> GetEventosJs(int codCampo, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conn = new Conexaobd();
            SqlCommand cmd = new SqlCommand();
            List<eventoJsCampo> lista = new List<eventoJsCampo>();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    conn.ConnectionString = conString;
                }
                cmd.Connection = conn.Conexao;
                // codCampo is an int, so it is formatted as plain digits: 42 becomes CAMPO=42. No
                // SQL parameter is used. A field with no events yields an empty list.
                cmd.CommandText = String.Format(@"SELECT * FROM ZEVENTOS_JS_CAMPOS WHERE CAMPO={0}", codCampo);
               
                conn.Conectar();

                retorno = cmd.ExecuteReader();
                while (retorno.Read())
                {
                    eventoJsCampo evJS = new eventoJsCampo();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // NULL or empty columns are skipped, and columns without a matching
                        // upper-case property are ignored. Matched values must already have the
                        // property's exact type, or SetValue throws.
                        if (!String.IsNullOrEmpty(retorno[i].ToString()) && evJS.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            evJS.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(evJS, retorno[i], null);
                        }
                    }
                    lista.Add(evJS);
                }
            }
            catch (Exception ex)
            {
                // Only the message survives; the original exception type and stack trace are
                // dropped.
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
