/*
 * Loads sending accounts from ZCONTAS_EMAIL and sends mail through one of them. An Email instance
 * is both a row of account settings and the sender: Get_allEmails and Get_EmailByCod fill
 * instances from the table. EnviarEmail then uses the host, port, SSL flag, credentials, address
 * and display name held in that instance, so it must be called on a loaded account.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using System.Reflection;
using System.Linq;
using System.Net.Mail;
using System.Net;

namespace Classes
{
    public class Email
    {
        private int cod;

        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        private string email;

        public string EMAIL
        {
            get { return email; }
            set { email = value; }
        }

        private string apelido;

        public string APELIDO
        {
            get { return apelido; }
            set { apelido = value; }
        }

        private string senha;

        public string SENHA
        {
            get { return senha; }
            set { senha = value; }
        }
        private string usuario;

        public string USUARIO
        {
            get { return usuario; }
            set { usuario = value; }
        }
        private string host_smtp;

        public string HOST_SMTP
        {
            get { return host_smtp; }
            set { host_smtp = value; }
        }
        private int porta;

        public int PORTA
        {
            get { return porta; }
            set { porta = value; }
        }
        private bool ssl;

        public bool SSL
        {
            get { return ssl; }
            set { ssl = value; }
        }
        

        /// <summary>
        /// condicao is appended as the raw body of a WHERE clause, e.g. "SSL = 1" gives SELECT *
        /// FROM ZCONTAS_EMAIL  WHERE SSL = 1 ORDER BY COD. Rows are mapped onto properties by
        /// upper-cased column name.
        /// </summary>
        public List<Email> Get_allEmails(string conString = "", string condicao = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();
            List<Email> retVar = new List<Email>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                sqlc.CommandText = "SELECT * FROM ZCONTAS_EMAIL ";

                if (!string.IsNullOrEmpty(condicao))
                {
                    sqlc.CommandText += string.Format(" WHERE {0}", condicao);
                }

                sqlc.CommandText += " ORDER BY COD";

                c.Conectar();
                retorno = sqlc.ExecuteReader();
                while (retorno.Read())
                {
                    Email email = new Email();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (email.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                email.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(email, retorno[i], null);
                    }
                    retVar.Add(email);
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
        /// All rows are written into the same instance, so if several share the code the last
        /// non-empty value of each column wins. With no row, the Email comes back with defaults:
        /// COD 0 and null strings.
        /// </summary>
        public Email Get_EmailByCod(int cod, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();
            Email retVar = new Email();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                sqlc.CommandText = "SELECT * FROM ZCONTAS_EMAIL WHERE COD = @COD";
                sqlc.Parameters.AddWithValue("@COD",cod);
                c.Conectar();
                retorno = sqlc.ExecuteReader();
                while (retorno.Read())
                {
                   
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (retVar.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                retVar.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(retVar, retorno[i], null);
                    }
                   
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
        /// Plain-text variant: forwards with web set to false.
        /// </summary>
        public void EnviarEmail(string emailDestinatario, string nome,
                                 string assunto, string mensagem,
                                 string emailCopia)
        {
              EnviarEmail( emailDestinatario, nome, assunto, mensagem, emailCopia, false);
        }
        public void EnviarEmail(string emailDestinatario,string nome,
                                 string assunto, string mensagem,
                                 string emailCopia,bool web)
        {


            using SmtpClient smtpMail = new SmtpClient(HOST_SMTP, PORTA);
            
            smtpMail.EnableSsl= SSL;
            // This must come before Credentials, because setting UseDefaultCredentials resets the
            // client's credentials; doing it afterwards would discard the account login.
            smtpMail.UseDefaultCredentials = false;
            smtpMail.Credentials =new NetworkCredential(USUARIO,SENHA);


            smtpMail.DeliveryMethod = SmtpDeliveryMethod.Network;


            using MailMessage mailMessage = new MailMessage();
            // Sender and From both carry the account address, with APELIDO as display name.
            mailMessage.Sender = new MailAddress(EMAIL, APELIDO);
            mailMessage.From = new MailAddress(EMAIL, APELIDO);
            
            mailMessage.To.Add(new MailAddress(emailDestinatario, nome));

            // Turns null into an empty string so the split below has input; an empty string splits
            // into one empty piece that the loop skips.
            emailCopia = string.IsNullOrEmpty(emailCopia) ? "" : emailCopia;

	        foreach (string emailCopiaOculta in emailCopia.Replace(";", ",").Split(','))
	        {
		        if (!string.IsNullOrEmpty(emailCopiaOculta))
			        mailMessage.Bcc.Add(new MailAddress(emailCopiaOculta));
	        }

            mailMessage.Subject = assunto;
            mailMessage.Body = mensagem;
            // web decides whether the body is read as HTML, and priority is always High.
            mailMessage.IsBodyHtml = web;
            mailMessage.Priority = MailPriority.High;

            // Sends synchronously, so SMTP failures surface as exceptions to the caller. Both the
            // client and the message are disposed when the method returns.
            smtpMail.Send(mailMessage);
        }
    }
}
