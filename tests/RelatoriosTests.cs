/*
 * Checks the report readers against the seeded database: custom reports with their view and
 * fields, .rpt reports with parameters, HTML reports per user, and tag values filled from a view's
 * function. Filter arguments are either SQL conditions or view names followed by a WHERE clause.
 */
using System.Linq;
using Xunit;

namespace Classes.Tests
{
    [Collection("Banco")]
    public class RelatoriosTests
    {
        readonly Banco banco;
        public RelatoriosTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void Relatorios_personalizados_com_campos()
        {
            var rel = Assert.Single(new RelatorioCuston().Get_allRelatorios(banco.ConString));
            Assert.Equal("V_CAMPOS_RELATORIO", rel.VISAO);
            Assert.Equal(new[] { "NOME", "CIDADE" }, rel.CAMPOS.Select(c => c.CAMPO).ToArray());
            // The second argument is the view name with a WHERE clause appended, so it lands in
            // the query text as written.
            var daVisao = new RelatorioCuston().Get_CamposVisao(1, rel.VISAO + " WHERE COD_RELATORIO = 1", banco.ConString);
            Assert.Equal(new[] { "Nome", "Cidade" }, daVisao.Select(c => c.CAMPO_TA).ToArray());
            Assert.Equal(1, daVisao[0].COD_RELATORIO);
            Assert.Equal(2, new CamposRelatorio().Get_CamposRelatorio(1, banco.ConString).Count);
        }

        [Fact]
        public void Relatorios_rpt_com_parametros()
        {
            var rel = Assert.Single(new RelatorioRPT().Get_RelatorioRPT(banco.ConString, "MENU = 1"));
            Assert.Equal("Clientes.rpt", rel.ARQUIVORPT);
            Assert.Equal("V_CLIENTES", rel.VISAOBD);
            var parametro = Assert.Single(rel.PARAMETROS);
            Assert.Equal("@CIDADE", parametro.PARAMETRO);
            Assert.Equal(34, parametro.CAMPO_REL);
            // A condition that matches no parameter rows gives an empty list, not null.
            Assert.Empty(new ParametroRPT().Get_ParametrosRPT(banco.ConString, "RELATORIO = 2"));
        }

        [Fact]
        public void Relatorios_html_todos_do_usuario_e_parametros_da_visao()
        {
            var todos = new RelatorioHtml().GetRelatorios(banco.ConString);
            Assert.Equal(new[] { "Ficha do cliente", "Boleto" }, todos.Select(r => r.NOME).ToArray());
            Assert.Equal("F_FICHA_CLIENTE", todos[0].NOME_VIEW);
            Assert.Equal(tipo_relatorio.Boleto, todos[1].TIPO_REL);

            var daMaria = Assert.Single(new RelatorioHtml().GetRelatoriosUsuario(1, banco.ConString));
            Assert.Equal("<h1>#NOME#</h1><p>#LIMITE#</p>", daMaria.HTML);
            // A user with no reports gets an empty list.
            Assert.Empty(new RelatorioHtml().GetRelatoriosUsuario(2, banco.ConString));

            var parametro = Assert.Single(new ParametroView().GetParametros(banco.ConString, "VISAO = 4"));
            Assert.Equal("@COD", parametro.PARAMETRO);
            Assert.True(parametro.OBRIGATORIO);
        }

        [Fact]
        public void Valores_das_tags_vindos_da_funcao_da_visao()
        {
            var tags = new TagValores().GetTagsValores(1, "F_FICHA_CLIENTE", "1", banco.ConString);
            Assert.Equal(new[] { "#NOME#", "#LIMITE#" }, tags.Select(t => t.TAG).ToArray());
            // Tags keep their # delimiters. The decimal value comes back as text with a comma
            // separator and two places.
            Assert.Equal(new[] { "Ana", "1500,50" }, tags.Select(t => t.VALOR).ToArray());
        }
    }
}
