/*
 * Checks that system settings are loaded into the Sistema instance itself, and that monthly
 * expenses are selected by a month/year text, including under a month-first culture.
 */
using System.Linq;
using Xunit;

namespace Classes.Tests
{
    [Collection("Banco")]
    public class SistemaTests
    {
        readonly Banco banco;
        public SistemaTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void Configuracao_do_sistema()
        {
            var sistema = new Sistema();
            // GetConfiguracao returns nothing; it fills the properties of the instance it is
            // called on.
            sistema.GetConfiguracao(banco.ConString);
            Assert.Equal("Gerador", sistema.NOME);
            Assert.Equal(12.50m, sistema.VR_TAXA);
            Assert.True(sistema.EXIBE_LOGO_LOGIN);
            Assert.Equal("PE", sistema.UF);
        }

        [Fact]
        public void Despesas_do_mes_lido_dia_primeiro()
        {
            var despesas = new Despesa().Get_Despesas("12/2026", banco.ConString);
            Assert.Equal(new[] { "Aluguel", "Luz" }, despesas.Select(d => d.DESCRICAO_DESPESA).ToArray());
            Assert.Equal(180.35m, despesas[1].VR_DESPESA);
            Assert.Equal("Água", Assert.Single(new Despesa().Get_Despesas("11/2026", banco.ConString)).DESCRICAO_DESPESA);

            // a program whose culture writes dates month first
            var cultura = System.Globalization.CultureInfo.CurrentCulture;
            // The count must stay 2, so reading the month text must not depend on CurrentCulture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                Assert.Equal(2, new Despesa().Get_Despesas("12/2026", banco.ConString).Count);
            }
            finally
            {
                // Restoring in finally keeps the changed culture from leaking into later tests on
                // this thread, even when the assertion fails.
                System.Globalization.CultureInfo.CurrentCulture = cultura;
            }
        }
    }
}
