/*
 * Checks e-mail accounts, automatic e-mails with their recipients and tag values, the e-mail error
 * log, the procedure call of automatic e-mails, and sending over SMTP, all against the shared
 * Banco database. The sending tests add an account row that points at a local netDumbster SMTP
 * server and then inspect the single message that server received.
 */
using System;
using System.Linq;
using Xunit;

namespace Classes.Tests
{
    [Collection("Banco")]
    public class EmailTests
    {
        readonly Banco banco;
        public EmailTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void Contas_de_email()
        {
            var conta = Assert.Single(new Email().Get_allEmails(banco.ConString, "APELIDO = 'Gerador'"));
            Assert.Equal("gerador@exemplo.com.br", conta.EMAIL);
            Assert.Equal("127.0.0.1", new Email().Get_EmailByCod(conta.COD, banco.ConString).HOST_SMTP);
            // SSL = 1 is passed as a SQL condition, and no account in the test data matches it.
            Assert.Empty(new Email().Get_allEmails(banco.ConString, "SSL = 1"));
        }

        [Fact]
        public void Emails_automaticos_com_destinatarios_de_uma_visao()
        {
            var mail = Assert.Single(new EmailAuto().Get_allMailAuto(banco.ConString, "COD = 1"));
            Assert.Equal("Bem-vindo", mail.ASSUNTO);
            Assert.True(mail.HTML);
            // Recipients come, in this order, from the view the automatic e-mail names. Each one
            // carries its tag values, such as #NOME# and #LOGIN#.
            Assert.Equal(new[] { "Maria Souza", "João Lima" }, mail.DESTINATARIOS.Select(d => d.NOME).ToArray());
            var joao = mail.DESTINATARIOS[1];
            Assert.Equal("joao@exemplo.com.br", joao.EMAIL);
            Assert.Equal("João Lima", joao.CAMPOSR.Single(c => c.CAMPOTAG == "#NOME#").VALOR);
            Assert.Equal("joao", joao.CAMPOSR.Single(c => c.CAMPOTAG == "#LOGIN#").VALOR);
        }

        [Fact]
        public void Grava_erro_de_email_com_data_do_dia()
        {
            new EmailAuto().GravaLogErro("Falha no 'servidor'", banco.ConString);
            // The quotes are stripped from the error text before it is stored, so the row is found
            // by the text without them and is dated today.
            Assert.Equal(DateTime.Today, banco.Valor("SELECT DATA FROM ZLOGERROMAIL WHERE ERRO = 'Falha no servidor'"));
        }

        [Fact]
        public void Destinatarios_de_funcao_com_o_registro_ou_com_parametros()
        {
            // The third argument is placed into the VISAO function call as a quoted argument, so
            // the recipients are those the function returns for it.
            var doRegistro = Assert.Single(new EmailAuto().Get_allMailAuto(banco.ConString, "COD = 2", "2"));
            Assert.Equal("F_DESTINATARIOS('2')", doRegistro.VISAO);
            Assert.Equal("joao@exemplo.com.br", Assert.Single(doRegistro.DESTINATARIOS).EMAIL);

            var comParametros = new EmailAuto();
            // Get_MailAuto fills the instance it is called on instead of returning a list.
            comParametros.Get_MailAuto(banco.ConString, "COD = 3", "1");
            var maria = Assert.Single(comParametros.DESTINATARIOS);
            Assert.Equal("maria@exemplo.com.br", maria.EMAIL);
            Assert.Equal("Maria Souza", Assert.Single(maria.CAMPOSR).VALOR);
        }

        [Fact]
        public void Procedimento_do_email_automatico_diz_se_mudou_registros()
        {
            var mail = new EmailAuto { EXEC_PROCEDURE = "P_MARCA_SENHA" };
            // Gives true when the procedure changed rows for the given record, and false for a
            // record that does not exist.
            Assert.True(mail.ExecProcedure(banco.ConString, "3"));
            Assert.Equal(true, banco.Valor("SELECT ALTERAR_SENHA_LOGIN FROM ZUSUARIOS WHERE COD = 3"));
            Assert.False(mail.ExecProcedure(banco.ConString, "99"));
        }

        /// <summary>Sends through an account row pointing at a netDumbster server of its own.</summary>
        netDumbster.smtp.SmtpMessage Enviar(Action<Email> envio)
        {
            using (var smtp = netDumbster.smtp.SimpleSmtpServer.Start())
            {
                // The INSERT yields no result set, so the scalar read is the MAX(COD) from the
                // same batch, the new account's COD.
                int cod = (int)banco.Valor("INSERT INTO ZCONTAS_EMAIL (EMAIL, APELIDO, USUARIO, SENHA, HOST_SMTP, PORTA, SSL) VALUES " +
                    "('smtp@exemplo.com.br', 'Teste', 'u', 's', '127.0.0.1', " + smtp.Configuration.Port + ", 0) SELECT MAX(COD) FROM ZCONTAS_EMAIL");
                envio(new Email().Get_EmailByCod(cod, banco.ConString));
                // Exactly one message must have reached the server before it is stopped.
                return Assert.Single(smtp.ReceivedEmail);
            }
        }

        [Fact]
        public void Envia_email_por_smtp_com_copias_ocultas_em_html_ou_texto()
        {
            // The copies are given as one string separated by semicolons and arrive as separate
            // Bcc addresses. The last argument asks for HTML.
            var html = Enviar(conta => conta.EnviarEmail("maria@exemplo.com.br", "Maria", "Bem-vinda", "<p>Olá</p>", "a@exemplo.com.br; b@exemplo.com.br", true));
            Assert.Equal("maria@exemplo.com.br", Assert.Single(html.ToAddresses).Address);
            Assert.Equal(new[] { "a@exemplo.com.br", "b@exemplo.com.br" }, html.BccAddresses.Select(a => a.Address).ToArray());
            Assert.Equal("Bem-vinda", html.Subject);
            Assert.Equal("smtp@exemplo.com.br", html.FromAddress.Address);
            Assert.Equal("<p>Olá</p>", html.MessageParts[0].BodyData);
            Assert.Contains("Content-Type: text/html", html.Data);

            // With no copies and the HTML flag left out, the message goes as plain text.
            var texto = Enviar(conta => conta.EnviarEmail("joao@exemplo.com.br", "João", "Aviso", "Texto simples", null));
            Assert.Equal("joao@exemplo.com.br", Assert.Single(texto.ToAddresses).Address);
            Assert.Empty(texto.BccAddresses);
            Assert.Equal("Texto simples", texto.MessageParts[0].BodyData);
            Assert.Contains("Content-Type: text/plain", texto.Data);
        }
    }
}
