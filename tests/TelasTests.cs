/*
 * Checks the screen metadata readers: screens with per-user permissions, screen events and
 * options, field metadata with lookup values, tabs, and the events that call database functions
 * and procedures. Codes come from the seeded data, where table 4 is CIDADES and 5 is CLIENTES.
 * ExecutaEvento runs the given call text against the database and fills DADOSRETORNO with name and
 * value pairs. Their shape depends on TP_FUNCAO and TIPO_RETORNO.
 */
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
            // The optional last argument is a SQL condition on the screens.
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
            // With no permission row for that pair an object still comes back, with NOME null, so
            // check NOME rather than null.
            Assert.Null(new Tela().Get_TelaByUser(1, 2, banco.ConString).NOME);
        }

        [Fact]
        public void Eventos_da_tela()
        {
            var eventos = new EventoTela().Get_allEventos(1, banco.ConString);
            Assert.Equal(new[] { "Mensagem", "Redirecionar" }, eventos.Select(e => e.NOME_EVENTO).ToArray());
            Assert.Equal(new[] { 1, 2 }, eventos.Select(e => e.ENVENTO).ToArray());
            // Only one event of screen 1 is tied to action code 3.
            var aoSalvar = Assert.Single(new EventoTela().Get_EventosByAcao(1, 3, banco.ConString));
            Assert.Equal("Depois de salvar", aoSalvar.DESCRICAO);
            Assert.Equal("Lista.aspx", aoSalvar.PARAMETROS);
            Assert.True(aoSalvar.USAREG);
            Assert.Equal(2, aoSalvar.ENVENTO);
        }

        [Fact]
        public void Metadados_de_campos()
        {
            Assert.Equal("LIMITE", new campo_tela().Get_campoByCod(38, banco.ConString).NOME_CAMPO);

            var cidade = new campo_tela().Get_campoByNome("CIDADE", "CLIENTES", banco.ConString);
            Assert.Equal(37, cidade.COD);
            Assert.Equal(4, cidade.TABELA_REL);
            Assert.Equal(34, cidade.CAMPO_REL);
            Assert.Equal(2, cidade.TIPO_CAMPO);

            // The second argument picks a field set by text; GRID, PESQUISA and EXPORT each give a
            // different list.
            var grade = new campo_tela().Get_allcamposFiltro("CLIENTES", "GRID", banco.ConString);
            Assert.Equal(new[] { "NOME", "CIDADE" }, grade.Select(c => c.NOME_CAMPO).ToArray());
            // For a related field, the relation's table and display field are resolved to names.
            Assert.Equal("CIDADES", grade[1].NOME_TABELA_REL);
            Assert.Equal("NOME", grade[1].NOME_CAMPO_REL);
            Assert.Equal("NOME", Assert.Single(new campo_tela().Get_allcamposFiltro("CLIENTES", "PESQUISA", banco.ConString)).NOME_CAMPO);
            var exportar = new campo_tela().Get_allcamposFiltro("CLIENTES", "EXPORT", banco.ConString);
            Assert.Equal(new[] { "NOME", "LIMITE" }, exportar.Select(c => c.NOME_CAMPO).ToArray());
            // DBTAMANHO holds precision and scale as one comma-separated text.
            Assert.Equal("10,2", exportar[1].DBTAMANHO);
            Assert.Equal("Nome completo", exportar[0].HELP);
        }

        [Fact]
        public void Valores_do_campo_relacionado_com_e_sem_filtro()
        {
            var todos = new valores_relacionamento().Get_Relacionamentos(4, 34, "", banco.ConString);
            // Items are ordered by display text, so the codes come out 2 then 1.
            Assert.Equal(new[] { "Olinda", "Recife" }, todos.Select(v => v.TEXTO).ToArray());
            Assert.Equal(new[] { 2, 1 }, todos.Select(v => v.VALOR).ToArray());
            // The filter is a SQL condition and may qualify columns with the table name.
            var filtrado = new valores_relacionamento().Get_Relacionamentos(4, 34, "CIDADES.COD = 1", banco.ConString);
            Assert.Equal("Recife", Assert.Single(filtrado).TEXTO);
            // A condition holding an unset @ parameter still returns both rows instead of failing.
            Assert.Equal(2, new valores_relacionamento().Get_Relacionamentos(4, 34, "COD = @CIDADE", banco.ConString).Count);
        }

        [Fact]
        public void Eventos_do_campo_com_itens_de_retorno()
        {
            // The field code is passed as text.
            var evento = Assert.Single(new EventoCampo().Get_allEventos("37", banco.ConString));
            Assert.Equal("F_LIMITE_CIDADE", evento.NOMEVIEW);
            Assert.Equal("CLIENTES", evento.NOME_TABELA);
            Assert.Equal("CIDADE", evento.NOME_CAMPO);
            Assert.Equal(tipo_funcao.Consulta, evento.TP_FUNCAO);
            Assert.Equal("TABLE", evento.TIPO_RETORNO);
            var item = Assert.Single(evento.ITENSRETORNO);
            Assert.Equal("LIMITE", item.NOME_CAMPO);
            Assert.Equal("CLIENTES", item.NOME_TABELA);
            Assert.Equal("LIMITE", item.VARIAVEL_RETORNO);
            // LIMITE has only a JavaScript event (checked below), and this reader does not return
            // it.
            Assert.Empty(new EventoCampo().Get_allEventos("38", banco.ConString));
        }

        [Fact]
        public void Eventos_javascript_do_campo()
        {
            var js = Assert.Single(new eventoJsCampo().GetEventosJs(38, banco.ConString));
            Assert.Equal("onblur", js.ATRIBUTO);
            Assert.Equal("formatarMoeda(this)", js.PARAMETROS);
            // TABELA holds the code of CLIENTES.
            Assert.Equal(5, js.TABELA);
        }
    
        [Fact]
        public void Opcoes_da_tela_e_funcao_do_banco_de_uma_opcao()
        {
            // Get_allOpcoesTela takes the connection first and the code second; Get_OpcaoTela
            // below takes them in the opposite order.
            var opcoes = new OpcoesTela().Get_allOpcoesTela(banco.ConString, "1");
            Assert.Equal(new[] { "Atualizar limite", "Dobrar" }, opcoes.Select(o => o.NOME).ToArray());
            Assert.Equal("F_LIMITE_CIDADE", opcoes[0].NOME_FUNCAO);
            Assert.Empty(new OpcoesTela().Get_allOpcoesTela(banco.ConString, "2"));

            var dobrar = new OpcoesTela().Get_OpcaoTela("1", banco.ConString);
            Assert.Equal(tipo_funcao.Consulta, dobrar.TP_FUNCAO);
            Assert.Equal("INT", dobrar.TIPO_RETORNO);
            // A scalar function with INT return fills exactly one entry, 42 for an argument of 21.
            dobrar.ExecutaEvento("F_DOBRO(21)", banco.ConString);
            Assert.Equal("42", Assert.Single(dobrar.DADOSRETORNO).VALOR);

            // A table function fills one entry per returned column, named after that column.
            opcoes[0].ExecutaEvento("F_LIMITE_CIDADE(1)", banco.ConString);
            Assert.Equal("1500,50", opcoes[0].DADOSRETORNO.Single(d => d.NOME_CAMPO == "LIMITE").VALOR);
        }

        [Fact]
        public void Abas_de_campos_com_seus_campos_e_abas_de_tabelas()
        {
            // The tabs of CLIENTES come in order, each carrying its own fields.
            var abas = new ficha_tab_campos().Get_allfichas(5, banco.ConString);
            Assert.Equal(new[] { "Geral", "Financeiro" }, abas.Select(a => a.NOME).ToArray());
            Assert.Equal(new[] { "COD", "NOME", "CIDADE" }, abas[0].CAMPOS.Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal(new[] { "LIMITE", "ATIVO" }, abas[1].CAMPOS.Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal("CLIENTES", abas[1].NOME_TABELA);
            // The extra filter starts with AND and uses alias C, so it is appended to a query that
            // already has a WHERE clause.
            Assert.Equal("LIMITE", Assert.Single(new ficha_tab_campos().Get_allfichas(5, banco.ConString, "AND C.VISIVEL = 1")[1].CAMPOS).NOME_CAMPO);

            var relacionadas = Assert.Single(new ficha_tab_tabelas().Get_allfichas(4, banco.ConString));
            Assert.Equal("Clientes da cidade", relacionadas.NOME);
            Assert.Equal("CLIENTES", relacionadas.NOME_TB_RELACAO);
            Assert.Equal("CIDADES", relacionadas.NOME_TABELA);
        }

        [Fact]
        public void Campos_da_tabela_e_da_aba_com_eventos()
        {
            var campos = new campo_tela().Get_allcampos(5, banco.ConString);
            Assert.Equal(new[] { "COD", "NOME", "CIDADE", "LIMITE", "ATIVO" }, campos.Select(c => c.NOME_CAMPO).ToArray());
            // NOME and CIDADE have events; LIMITE has only a JavaScript event, which does not set
            // POSSUIEVENTO.
            Assert.Equal(new[] { false, true, true, false, false }, campos.Select(c => c.POSSUIEVENTO).ToArray());
            Assert.Equal("CIDADES", campos[2].NOME_TABELA_REL);

            var financeiro = new campo_tela().Get_allcamposByFicha(5, 5, banco.ConString);
            Assert.Equal(new[] { "LIMITE", "ATIVO" }, financeiro.Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal("Financeiro", financeiro[0].NOME_FICHA);
            // MASCARA is read as its number.
            Assert.Equal(5, financeiro[0].MASCARA);
            Assert.False(financeiro[0].POSSUIEVENTO);

            // a new database, no web-service binding: NOME of ZTABELAS has two events, the other fields none
            using (var novo = new Banco("Classes.sql"))
            {
                // The second INSERT copies every existing row, so NOME ends up with two event
                // rows.
                novo.Valor(@"INSERT INTO ZEVENTOS_CAMPOS (TABELA, CAMPO) SELECT COD_TABELA, COD FROM ZCAMPOS WHERE COD_TABELA = 1 AND NOME_CAMPO = 'NOME'
                             INSERT INTO ZEVENTOS_CAMPOS (TABELA, CAMPO) SELECT TABELA, CAMPO FROM ZEVENTOS_CAMPOS");
                foreach (var lista in new[] { new campo_tela().Get_allcampos(1, novo.ConString), new campo_tela().Get_allcamposByFicha(1, 1, novo.ConString) })
                {
                    Assert.Equal(new[] { "COD", "NOME", "DESCRICAO", "CONTROLA_LOG", "DATA_CRIACAO", "FILTRO" }, lista.Select(c => c.NOME_CAMPO).ToArray());
                    // The two event rows still yield NOME once, flagged true, in both readers.
                    Assert.Equal(new[] { false, true, false, false, false, false }, lista.Select(c => c.POSSUIEVENTO).ToArray());
                }
            }
        }

        [Fact]
        public void Executa_funcao_de_tabela_funcao_escalar_e_procedimento_do_evento()
        {
            // Event 37 calls F_LIMITE_CIDADE as a table function.
            var evento = new EventoCampo().Get_allEventos("37", banco.ConString)[0];
            evento.ExecutaEvento("F_LIMITE_CIDADE(1)", banco.ConString);
            Assert.Equal("1", evento.DADOSRETORNO.Single(d => d.NOME_CAMPO == "CLIENTES").VALOR);

            // Built without any database metadata, TP_FUNCAO and TIPO_RETORNO alone select the
            // scalar path, and the dbo. prefix is accepted.
            var escalar = new EventoCampo { TP_FUNCAO = tipo_funcao.Consulta, TIPO_RETORNO = "INT" };
            escalar.ExecutaEvento("dbo.F_DOBRO(50)", banco.ConString);
            Assert.Equal("100", Assert.Single(escalar.DADOSRETORNO).VALOR);

            var procedimento = new EventoCampo { TP_FUNCAO = tipo_funcao.Procedure };
            // Each result column of the procedure becomes an entry by name, here TOTAL and NOME.
            procedimento.ExecutaEvento("P_TOTAL_CIDADE(2)", banco.ConString);
            Assert.Equal("20", procedimento.DADOSRETORNO.Single(d => d.NOME_CAMPO == "TOTAL").VALOR);
            Assert.Equal("Olinda", procedimento.DADOSRETORNO.Single(d => d.NOME_CAMPO == "NOME").VALOR);

            // a value typed on the screen reaches the routine as it was written
            procedimento.ExecutaEvento("P_ECO('Loja (centro), D''Ávila')", banco.ConString);
            // The doubled quote in the call text arrives as a single quote, and neither the comma
            // nor the parentheses split the argument.
            Assert.Equal("Loja (centro), D'Ávila", Assert.Single(procedimento.DADOSRETORNO).VALOR);
        }
    }
}
