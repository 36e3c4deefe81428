/*
 * Loads the parameter rows of one web service method from ZWEB_SERVICES_METODOS_PARAM.
 * GetParametrosWs runs on a throwaway instance and opens its own Conexaobd. It turns each row into
 * a new ParametrosWs by copying every non-null column into the property whose name equals the
 * column name in upper case. MetodoWs.GetMetodosWs calls it to fill PARAMETROS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;

namespace Classes
{
    public class ParametrosWs
    {
        /// <summary>
        /// Each private field backs the upper-case property of the same name. vrParametro is
        /// reached only through VRPARAMETRO, so the column must be named VRPARAMETRO, in any letter
        /// case, to be loaded.
        /// </summary>
        private int cod;
        private int metodo;
        private string parametro;
        private string vrParametro;
        private int tipo;
        private int webservice;

        #region Propriedades
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public int METODO
        {
            get { return metodo; }
            set { metodo = value; }
        }

        public string PARAMETRO
        {
            get { return parametro; }
            set { parametro = value; }
        }

        public int TIPO
        {
            get { return tipo; }
            set { tipo = value; }
        }

        public int WEBSERVICE
        {
            get { return webservice; }
            set { webservice = value; }
        }

        public string VRPARAMETRO { get => vrParametro; set => vrParametro = value; }
        #endregion

        public List<ParametrosWs> GetParametrosWs(int codMetodo, string conString = "")
        {

            SqlDataReader retorno;

            Classes.Conexaobd database = new Classes.Conexaobd();
            SqlCommand comando = new SqlCommand();
            List<Classes.ParametrosWs> parametros = new List<ParametrosWs>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                    database.ConnectionString = conString;

                comando.Connection = database.Conexao;
                // codMetodo is formatted into the text as an integer. There is no ORDER BY, so
                // rows come back in whatever order the database returns them.
                comando.CommandText = string.Format("SELECT * FROM ZWEB_SERVICES_METODOS_PARAM WHERE METODO = {0}", codMetodo);
                database.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    Classes.ParametrosWs parametro = new ParametrosWs();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && parametro.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            // The value is set exactly as the reader returns it, so a column such
                            // as TIPO must come back as an int to fit the int property.
                            parametro.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(parametro, retorno[i], null);
                        }
                    }
                    parametros.Add(parametro);
                }
                // A method with no parameter rows gives an empty list.
                return parametros;
            }
            catch (Exception ex)
            {
                // Callers see only a plain Exception with the original message, not the
                // SqlException.
                throw new Exception(ex.Message);
            }
            finally
            {
                database.Desconectar();
            }

        }
    }
}
