/*
 * Builds the recipient list of an automated mail from view or table-valued function text. Each
 * recipient gets its own copy of the replacement fields, with VALOR taken from the matching column
 * of its row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using System.Reflection;
using System.Linq;
using System.Net.Mail;

namespace Classes
{
    public class Destinatario
    {
        private string nome;

        public string NOME
        {
            get { return nome; }
            set { nome = value; }
        }
        private string email;

        public string EMAIL
        {
            get { return email; }
            set { email = value; }
        }

        private List<CamposReplace> camposR;

        public List<CamposReplace> CAMPOSR
        {
            get { return camposR; }
            set { camposR = value; }
        }
      
        

        /// <summary>
        /// visao is placed as is after FROM, so it may be a view name or a call such as a function
        /// with arguments, as EmailAuto builds it. Get_CamposReplace runs once per row, opening
        /// another query each time, so each recipient holds separate objects and setting VALOR on
        /// one does not touch another.
        /// </summary>
        public List<Destinatario> Get_Destinatarios(int mAuto, string visao, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();
            List<Destinatario> destinatarios = new List<Destinatario>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                sqlc.CommandText = string.Format("SELECT * FROM {0} ",visao);

                c.Conectar();
                retorno = sqlc.ExecuteReader();
                while (retorno.Read())
                {
                    Destinatario destinatario = new Destinatario();
                    destinatario.CAMPOSR = new CamposReplace().Get_CamposReplace(mAuto, conString);

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                        {
                            if (destinatario.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                destinatario.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(destinatario, retorno[i], null);

                            // A column fills the first replacement entry whose CAMPO matches its
                            // name ignoring case. Later duplicates, and entries with no non-empty
                            // column, keep VALOR unset. An entry with a null CAMPO makes this
                            // throw.
                            if (destinatario.CAMPOSR.ToList().Exists(cr => cr.CAMPO.ToUpper().Equals(retorno.GetName(i).ToUpper())))
                                destinatario.CAMPOSR.Find(cr => cr.CAMPO.ToUpper().Equals(retorno.GetName(i).ToUpper())).VALOR = retorno[i].ToString();

                        }
                    }
                    destinatarios.Add(destinatario);
                }
                return destinatarios;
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
