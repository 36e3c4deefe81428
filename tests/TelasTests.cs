using System.Linq;
using Xunit;

namespace Classes.Tests
{
    [Collection("Banco")]
    public class TelasTests
    {
        readonly Banco banco;
        public TelasTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void Telas_todas_uma_e_com_permissoes_do_usuario()
        {
            var telas = new Tela().Get_alltelas(banco.ConString);
            Assert.Equal(new[] { "Cidades", "Clientes" }, telas.Select(t => t.NOME).ToArray());
            Assert.Equal("Clientes", Assert.Single(new Tela().Get_alltelas(banco.ConString, "TELA_DEFAULT = 1")).NOME);

            var cidades = new Tela().Get_tela(2, banco.ConString);
            Assert.Equal("CIDADES", cidades.NOME_TB_MESTRE);
            Assert.Equal("CLIENTES", cidades.NOME_TB_DETALHE);
            Assert.Equal("Clientes da cidade", cidades.TITULO_DETALHE);

            var daMaria = new Tela().Get_TelaByUser(1, 1, banco.ConString);
            Assert.Equal("Cadastro de clientes", daMaria.TITULO_MESTRE);
            Assert.True(daMaria.PERMITE_INCLUIR);
            Assert.True(daMaria.PERMITE_ALTERAR);
            Assert.False(daMaria.PERMITE_EXCLUIR);
            Assert.Null(new Tela().Get_TelaByUser(1, 2, banco.ConString).NOME);
        }

        [Fact]
        public void Eventos_da_tela()
        {
            var eventos = new EventoTela().Get_allEventos(1, banco.ConString);
            Assert.Equal(new[] { "Mensagem", "Redirecionar" }, eventos.Select(e => e.NOME_EVENTO).ToArray());
            var aoSalvar = Assert.Single(new EventoTela().Get_EventosByAcao(1, 3, banco.ConString));
            Assert.Equal("Depois de salvar", aoSalvar.DESCRICAO);
            Assert.Equal("Lista.aspx", aoSalvar.PARAMETROS);
            Assert.True(aoSalvar.USAREG);
        }

        [Fact]
        public void Metadados_de_campos()
        {
            Assert.Equal("LIMITE", new campo_tela().Get_campoByCod(21, banco.ConString).NOME_CAMPO);

            var cidade = new campo_tela().Get_campoByNome("CIDADE", "CLIENTES", banco.ConString);
            Assert.Equal(4, cidade.TABELA_REL);
            Assert.Equal(17, cidade.CAMPO_REL);
            Assert.Equal(2, cidade.TIPO_CAMPO);

            var grade = new campo_tela().Get_allcamposFiltro("CLIENTES", "GRID", banco.ConString);
            Assert.Equal(new[] { "NOME", "CIDADE" }, grade.Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal("CIDADES", grade[1].NOME_TABELA_REL);
            Assert.Equal("NOME", grade[1].NOME_CAMPO_REL);
            Assert.Equal("NOME", Assert.Single(new campo_tela().Get_allcamposFiltro("CLIENTES", "PESQUISA", banco.ConString)).NOME_CAMPO);
            var exportar = new campo_tela().Get_allcamposFiltro("CLIENTES", "EXPORT", banco.ConString);
            Assert.Equal(new[] { "NOME", "LIMITE" }, exportar.Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal("10,2", exportar[1].DBTAMANHO);
            Assert.Equal("Nome completo", exportar[0].HELP);
        }

        [Fact]
        public void Valores_do_campo_relacionado_com_e_sem_filtro()
        {
            var todos = new valores_relacionamento().Get_Relacionamentos(4, 17, "", banco.ConString);
            Assert.Equal(new[] { "Olinda", "Recife" }, todos.Select(v => v.TEXTO).ToArray());
            Assert.Equal(new[] { 2, 1 }, todos.Select(v => v.VALOR).ToArray());
            var filtrado = new valores_relacionamento().Get_Relacionamentos(4, 17, "CIDADES.COD = 1", banco.ConString);
            Assert.Equal("Recife", Assert.Single(filtrado).TEXTO);
            Assert.Equal(2, new valores_relacionamento().Get_Relacionamentos(4, 17, "COD = @CIDADE", banco.ConString).Count);
        }

        [Fact]
        public void Eventos_do_campo_com_itens_de_retorno()
        {
            var evento = Assert.Single(new EventoCampo().Get_allEventos("20", banco.ConString));
            Assert.Equal("F_LIMITE_CIDADE", evento.NOMEVIEW);
            Assert.Equal("CLIENTES", evento.NOME_TABELA);
            Assert.Equal("CIDADE", evento.NOME_CAMPO);
            Assert.Equal(tipo_funcao.Consulta, evento.TP_FUNCAO);
            Assert.Equal("TABLE", evento.TIPO_RETORNO);
            var item = Assert.Single(evento.ITENSRETORNO);
            Assert.Equal("LIMITE", item.NOME_CAMPO);
            Assert.Equal("CLIENTES", item.NOME_TABELA);
            Assert.Equal("LIMITE", item.VARIAVEL_RETORNO);
            Assert.Empty(new EventoCampo().Get_allEventos("21", banco.ConString));
        }

        [Fact]
        public void Eventos_javascript_do_campo()
        {
            var js = Assert.Single(new eventoJsCampo().GetEventosJs(21, banco.ConString));
            Assert.Equal("onblur", js.ATRIBUTO);
            Assert.Equal("formatarMoeda(this)", js.PARAMETROS);
            Assert.Equal(5, js.TABELA);
        }
    }
}
