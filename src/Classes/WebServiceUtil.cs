/*
 * Loads one web service definition from ZWEB_SERVICES into the current instance, with its methods
 * and their parameters. GetServico and GetServicoByMetodo fill this object's own properties from
 * the row by matching upper-cased column names. They then call MetodoWs.GetMetodosWs, which in
 * turn calls ParametrosWs.GetParametrosWs, so one call builds the whole service, method and
 * parameter tree. GetServicoByMetodo differs only in narrowing the methods to one code. Both
 * return nothing and act on the instance they are called on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;


namespace Classes
{
    public class WebServiceUtil
    {
        /// <summary>
        /// Each field backs the upper-case property of the same name, which the reflection loops
        /// set. METODOS is filled by a separate query, not from a column.
        /// </summary>
        private int cod;
        private string nome;
        private string url;
        private string nameSpace;
        private string usuario;
        private string senha;
        private string descricao;
        private List<Classes.MetodoWs> metodos;



        #region propriedades
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public string NOME
        {
            get { return nome; }
            set { nome = value; }
        }

        public string URL
        {
            get { return url; }
            set { url = value; }
        }

        public string NAMESPACE
        {
            get { return nameSpace; }
            set { nameSpace = value; }
        }

        public string USUARIO
        {
            get { return usuario; }
            set { usuario = value; }
        }

        public string SENHA
        {
            get { return senha; }
            set { senha = value; }
        }

        public string DESCRICAO
        {
            get { return descricao; }
            set { descricao = value; }
        }

        public List<Classes.MetodoWs> METODOS
        {
            get { return metodos; }
            set { metodos = value; }
        }


        #endregion

        /// <summary>
        /// When no row has the code, nothing is assigned, so the properties and METODOS keep their
        /// earlier values (null on a fresh instance).
        /// </summary>
        public void GetServico(int cod,string conString="")
        {

            SqlDataReader retorno;

            Classes.Conexaobd database = new Classes.Conexaobd();
            SqlCommand comando = new SqlCommand();
            try
            {
                if(!string.IsNullOrEmpty(conString))
                database.ConnectionString = conString;
                comando.Connection = database.Conexao;
                // cod is formatted into the SQL text as an integer.
                comando.CommandText = string.Format("SELECT * FROM ZWEB_SERVICES WHERE COD = {0}",cod);
                database.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // Writes into this instance. Properties whose columns are NULL are not
                        // reset, so reusing one instance for another code can keep values from the
                        // previous load.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && this.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            this.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(this, retorno[i], null);
                        }
                    }
                    // Uses COD as just read from the row and passes conString on, so methods and
                    // parameters come from the same database as the service.
                    this.metodos = new Classes.MetodoWs().GetMetodosWs(this.COD, conString);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                database.Desconectar();
            }

        }

        /// <summary>
        /// Works like GetServico, except that METODOS holds at most the one method whose code is
        /// codMetodo within this service.
        /// </summary>
        public void GetServicoByMetodo(int cod,int codMetodo, string conString = "")
        {

            SqlDataReader retorno;

            Classes.Conexaobd database = new Classes.Conexaobd();
            SqlCommand comando = new SqlCommand();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                    database.ConnectionString = conString;
                comando.Connection = database.Conexao;
                comando.CommandText = string.Format("SELECT * FROM ZWEB_SERVICES WHERE COD = {0}", cod);
                database.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && this.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            this.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(this, retorno[i], null);
                        }
                    }
                    // For cod 3 and codMetodo 7, this runs SELECT * FROM ZWEB_SERVICES_METODOS
                    // WHERE WS = 3 AND COD = 7. A method code that belongs to another service
                    // gives an empty list.
                    this.metodos = new Classes.MetodoWs().GetMetodosWs(this.COD, conString,string.Format("COD = {0}",codMetodo));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                database.Desconectar();
            }

        }

    }
}
