/*
 * Checks menus, per-user menu items and URL access, user lookup with password change, and the
 * access log, each through the connection string of the shared Banco fixture and the data of its
 * scripts. The tests of the Banco collection share one database, so a change one test makes, such
 * as a new password, stays for the tests that run after it.
 */
using System;
using System.Linq;
using Xunit;

namespace Classes.Tests
{
    [Collection("Banco")]
    public class AcessoTests
    {
        readonly Banco banco;
        public AcessoTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void Menus_com_e_sem_condicao()
        {
            // Without a condition all menus come back in this order. The second argument is a SQL
            // condition that narrows the list.
            var menus = new menu().Get_allMenus(banco.ConString);
            Assert.Equal(new[] { "Cadastros", "Relatórios", "Básicos" }, menus.Select(m => m.NOME).ToArray());
            var filhos = new menu().Get_allMenus(banco.ConString, "MENU_PAI = 2");
            Assert.Equal("Basicos.aspx", Assert.Single(filhos).URL);
        }

        [Fact]
        public void Itens_de_menu_do_usuario_e_acesso_a_url()
        {
            Assert.Equal(2, new menuItem().Get_allMenuItens(0, banco.ConString).Count);
            var daMaria = Assert.Single(new menuItem().Get_allMenuItens(1, banco.ConString));
            Assert.Equal("mnuClientes", daMaria.CONTROLE);
            Assert.Empty(new menuItem().Get_allMenuItens(0, banco.ConString, "NOME = 'Outro'"));

            // Access is matched on the whole URL including its query string, so the same page with
            // another tela value is refused.
            Assert.True(new menuItem().PermiteAcesso(1, "Cadastro.aspx?tela=1", banco.ConString));
            Assert.False(new menuItem().PermiteAcesso(1, "Cadastro.aspx?tela=2", banco.ConString));
            Assert.False(new menuItem().PermiteAcesso(2, "Cadastro.aspx?tela=1", banco.ConString));

            Assert.Equal("Clientes", new menuItem().GetMenuItem(1, "Cadastro.aspx?tela=1", banco.ConString).NOME);
            // A user without access gets an empty item back, not null.
            Assert.Null(new menuItem().GetMenuItem(2, "Cadastro.aspx?tela=1", banco.ConString).NOME);
        }

        [Fact]
        public void Usuario_e_troca_de_senha()
        {
            var maria = new Usuario().Get_Usuario("maria", banco.ConString);
            Assert.Equal("Maria Souza", maria.NOME);
            Assert.Equal(2, maria.COD_FILIAL);
            Assert.True(maria.LOG);
            Assert.Null(new Usuario().Get_Usuario("ninguem", banco.ConString));

            // A wrong current password leaves the stored one unchanged. A right one stores the new
            // password and clears ALTERAR_SENHA_LOGIN.
            Assert.False(new Usuario().AlterarSenha("joao", "errada", "nova", banco.ConString));
            Assert.Equal("antiga", new Usuario().Get_Usuario("joao", banco.ConString).SENHA);
            Assert.True(new Usuario().AlterarSenha("joao", "antiga", "nova", banco.ConString));
            var joao = new Usuario().Get_Usuario("joao", banco.ConString);
            Assert.Equal("nova", joao.SENHA);
            Assert.False(joao.ALTERAR_SENHA_LOGIN);
        }

        [Fact]
        public void Log_de_acesso()
        {
            var log = new logAcesso { USUARIO = 2, DATA = new DateTime(2026, 12, 10), HORA = new TimeSpan(14, 5, 0) };
            // SalvaLog returns the new row's COD, which is used to read back each column it wrote.
            int cod = log.SalvaLog(banco.ConString);
            Assert.Equal(new DateTime(2026, 12, 10), banco.Valor("SELECT DATA FROM ZLOG_ACESSO WHERE COD = " + cod));
            Assert.Equal(new TimeSpan(14, 5, 0), banco.Valor("SELECT HORA FROM ZLOG_ACESSO WHERE COD = " + cod));
            Assert.Equal(2, banco.Valor("SELECT USUARIO FROM ZLOG_ACESSO WHERE COD = " + cod));
        }
    }
}
