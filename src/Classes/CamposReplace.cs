/*
 * Reads the rows of ZCAMPO_REPLACE that belong to one mail-auto code and turns each into a
 * CamposReplace object. Columns are copied into properties by matching names through reflection.
 * Destinatario later fills VALOR per recipient from these entries.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using System.Reflection;
using System.Linq;

namespace Classes
{
    public class CamposReplace
    {
        private int cod_MailAuto;

        public int COD_MAILAUTO
        {
            get { return cod_MailAuto; }
            set { cod_MailAuto = value; }
        }

        private string campoTag;

        public string CAMPOTAG
        {
            get { return campoTag; }
            set { campoTag = value; }
        }

        private string valor;

        public string VALOR
        {
            get { return valor; }
            set { valor = value; }
        }

        private string campo;

        public string CAMPO
        {
            get { return campo; }
            set { campo = value; }
        }

        /// <summary>
        /// Each row gets a fresh instance. A column is copied only when its value's ToString is
        /// non-empty, which skips DBNull, and only when its upper-cased name equals a property name
        /// exactly, so extra columns are ignored. The raw value is assigned as is, so a column
        /// whose type doesn't fit the property type throws. An empty conString keeps the Conexaobd
        /// default connection.
        /// </summary>
        public List<CamposReplace> Get_CamposReplace(int mailAuto, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();
            List<CamposReplace> retVar = new List<CamposReplace>();
            
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                sqlc.CommandText = string.Format("SELECT * FROM ZCAMPO_REPLACE WHERE COD_MAILAUTO = {0} ", mailAuto);

                c.Conectar();
                retorno = sqlc.ExecuteReader();
                while (retorno.Read())
                {
                    CamposReplace campoR = new CamposReplace();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (campoR.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                campoR.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(campoR, retorno[i], null);
                    }
                    retVar.Add(campoR);
                }
                return retVar;
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
            finally
            {
                c.Desconectar();
            }
        }
        
    }
}
