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
            var conta = Assert.Single(new Email().Get_allEmails(banco.ConString, "SSL = 0"));
            Assert.Equal("gerador@exemplo.com.br", conta.EMAIL);
            Assert.Equal("127.0.0.1", new Email().Get_EmailByCod(conta.COD, banco.ConString).HOST_SMTP);
            Assert.Empty(new Email().Get_allEmails(banco.ConString, "SSL = 1"));
        }

        [Fact]
        public void Emails_automaticos_com_destinatarios_de_uma_visao()
        {
            var mail = Assert.Single(new EmailAuto().Get_allMailAuto(banco.ConString));
            Assert.Equal("Bem-vindo", mail.ASSUNTO);
            Assert.True(mail.HTML);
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
            Assert.Equal(DateTime.Today, banco.Valor("SELECT DATA FROM ZLOGERROMAIL WHERE ERRO = 'Falha no servidor'"));
        }
    }
}
