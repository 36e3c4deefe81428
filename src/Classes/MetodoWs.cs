/*
 * Loads the methods of one web service from ZWEB_SERVICES_METODOS, each with its parameter list.
 * GetMetodosWs filters by service code and can be narrowed further by an extra SQL predicate. It
 * maps each row onto a new MetodoWs by matching upper-cased column names to properties. It then
 * calls ParametrosWs.GetParametrosWs for that method's COD with the same connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;


namespace Classes
{
    public class MetodoWs
    {
        private int cod;
        private int ws;
        private string nome;
        private string descricao;
        private List<Classes.ParametrosWs> parametros;


        #region propriedades
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public int WS
        {
            get { return ws; }
            set { ws = value; }
        }

        public string NOME
        {
            get { return nome; }
            set { nome = value; }
        }

        public string DESCRICAO
        {
            get { return descricao; }
            set { descricao = value; }
        }

        public List<ParametrosWs> PARAMETROS
        {
            get { return parametros; }
            set { parametros = value; }
        }

        #endregion

        public List<Classes.MetodoWs> GetMetodosWs(int codWs,string conString="", string condicao="")
        {

            SqlDataReader retorno;

            Classes.Conexaobd database = new Classes.Conexaobd();
            SqlCommand comando = new SqlCommand();
            List<Classes.MetodoWs> metodos = new List<MetodoWs>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                    database.ConnectionString = conString;

                comando.Connection = database.Conexao;
                // codWs goes into the text as a number. condicao, when given, is appended verbatim
                // after AND; for example, 3 and "COD = 7" give "... WHERE WS = 3 AND COD = 7".
                comando.CommandText = string.Format("SELECT * FROM ZWEB_SERVICES_METODOS WHERE WS = {0}",codWs);
                comando.CommandText += !string.IsNullOrEmpty(condicao)?string.Format(" AND {0}",condicao):"";
                database.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    Classes.MetodoWs metodo = new MetodoWs();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // NULL columns print as empty and are skipped, which leaves the property
                        // at its default.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && metodo.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            metodo.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(metodo, retorno[i], null);
                        }
                    }

                    // Runs one extra query per method row through a separate Conexaobd while this
                    // reader is still open. As a result, every returned method has a PARAMETROS
                    // list, possibly empty.
                    metodo.PARAMETROS = new Classes.ParametrosWs().GetParametrosWs(metodo.COD, conString);

                    metodos.Add(metodo);
                }
                // When no rows match, the result is an empty list, not null.
                return metodos;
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
