/*
 * Describes automated mail jobs stored in ZMAIL_AUTO: sender account code, recipient source text
 * VISAO, an optional procedure, subject, copy addresses, body and HTML flag. Get_allMailAuto
 * returns one object per job, while Get_MailAuto loads matching rows into the current object. Both
 * then resolve recipients by running VISAO through Destinatario, which in turn loads the
 * replacement fields of that job. ExecProcedure runs the job's procedure, and GravaLogErro records
 * a failure text in ZLOGERROMAIL. Each method opens its own Conexaobd, and nested loads open more
 * while the outer reader is still being read.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using System.Reflection;
using System.Linq;

namespace Classes
{
    public class EmailAuto
    {
        private int cod;

        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }
        private string descricao;

        public string DESCRICAO
        {
            get { return descricao; }
            set { descricao = value; }
        }
        private int remetente;

        public int REMETENTE
        {
            get { return remetente; }
            set { remetente = value; }
        }
        private string visao;

        public string VISAO
        {
            get { return visao; }
            set { visao = value; }
        }
        private string exec_procedure;

        public string EXEC_PROCEDURE
        {
            get { return exec_procedure; }
            set { exec_procedure = value; }
        }
        private string assunto;

        public string ASSUNTO
        {
            get { return assunto; }
            set { assunto = value; }
        }
        private string copia_destino;

        public string COPIA_DESTINO
        {
            get { return copia_destino; }
            set { copia_destino = value; }
        }
        private string texto;

        public string TEXTO
        {
            get { return texto; }
            set { texto = value; }
        }
        private bool html;

        public bool HTML
        {
            get { return html; }
            set { html = value; }
        }
       
        private List<Destinatario> destinatarios;

        public List<Destinatario> DESTINATARIOS
        {
            get { return destinatarios; }
            set { destinatarios = value; }
        }
        

        /// <summary>
        /// condicao is the raw body of a WHERE clause on ZMAIL_AUTO. When codReg is given, it turns
        /// each job's VISAO into a one-argument call before recipients are loaded.
        /// </summary>
        public List<EmailAuto> Get_allMailAuto(string conString = "", string condicao = "", string codReg = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();
            List<EmailAuto> retVar = new List<EmailAuto>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                sqlc.CommandText = "SELECT * FROM ZMAIL_AUTO ";

                if (!string.IsNullOrEmpty(condicao))
                {
                    sqlc.CommandText += string.Format(" WHERE {0}", condicao);
                }

                sqlc.CommandText += " ORDER BY COD";

                c.Conectar();
                retorno = sqlc.ExecuteReader();
                while (retorno.Read())
                {
                    EmailAuto mailAuto = new EmailAuto();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (mailAuto.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                mailAuto.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(mailAuto, retorno[i], null);
                    }

                    if (!string.IsNullOrEmpty(codReg))
                    {
                        // VISAO "FN_DEST" with codReg "A'1" becomes FN_DEST('A''1'): single quotes
                        // are doubled to keep the T-SQL string literal whole. The result is used
                        // as the FROM target, so VISAO must then name a table-valued function.
                        mailAuto.VISAO += string.Format("('{0}')", codReg.Replace("'", "''"));
                    }

                    // Passes the job's COD so recipients receive this job's replacement fields.
                    mailAuto.DESTINATARIOS = new Destinatario().Get_Destinatarios(mailAuto.COD, mailAuto.VISAO, conString);

                    retVar.Add(mailAuto);
                }
                return retVar;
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
        /// <summary>
        /// Fills this object instead of returning a list. If condicao matches several rows, each
        /// one overwrites the properties and recipient list, so the last row wins, except that
        /// columns empty in a later row keep the earlier value. With no match, the object is left
        /// unchanged.
        /// </summary>
        public void Get_MailAuto(string conString = "", string condicao = "", string parametros = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                sqlc.CommandText = "SELECT * FROM ZMAIL_AUTO ";

                if (!string.IsNullOrEmpty(condicao))
                {
                    sqlc.CommandText += string.Format(" WHERE {0}", condicao);
                }

                sqlc.CommandText += " ORDER BY COD";

                c.Conectar();
                retorno = sqlc.ExecuteReader();
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (this.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                this.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(this, retorno[i], null);
                    }

                    // Textual placeholder substitution: VISAO "FN_DEST(@PARAMETROS)" with
                    // parametros "10,'X'" becomes FN_DEST(10,'X'). When no VISAO has been loaded,
                    // this line throws.
                    this.VISAO = VISAO.Replace("@PARAMETROS", parametros);
                    this.DESTINATARIOS = new Destinatario().Get_Destinatarios(this.COD, this.VISAO, conString);
                }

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
        public bool ExecProcedure(string conString = "", string codReg = "")
        {
            Conexaobd c = new Conexaobd();
            bool retVar = false;
            SqlCommand sqlc = new SqlCommand();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;
                
                sqlc.CommandText = string.Format("EXEC {0} ",this.EXEC_PROCEDURE) ;

                if (!string.IsNullOrEmpty(codReg))
                {
                    sqlc.CommandText += " @CODREG";
                    sqlc.Parameters.AddWithValue("@CODREG", codReg);

                }
                c.Conectar();
                retVar= sqlc.ExecuteNonQuery()>0;

                return retVar;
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
        public void GravaLogErro(string erro, string conString = "")
        {
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;
                
                // Stores date and time separately: at 14:05:33, DATA gets today's date with no
                // time and HORA gets the text "14:05".
                sqlc.CommandText = "INSERT INTO ZLOGERROMAIL (DATA,ERRO,HORA) VALUES (@DATA,@ERRO,@HORA)";
                sqlc.Parameters.AddWithValue("@DATA", DateTime.Now.Date);
                // Apostrophes are stripped from the message, so "can't" is stored as "cant". A
                // null erro throws here.
                sqlc.Parameters.AddWithValue("@ERRO", erro.Replace("'",""));
                sqlc.Parameters.AddWithValue("@HORA", DateTime.Now.TimeOfDay.ToString(@"hh\:mm"));
                c.Conectar();

                sqlc.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                // A failure to log is rethrown as a plain Exception carrying only the message.
                throw new Exception(ex.Message);
            }
            finally
            {
                c.Desconectar();
            }
        }
    }
}
