/*
 * Integration tests that read web service definitions, and their links to screens and tables, from
 * the shared Banco database fixture. The last test then runs the linked view and the return
 * procedure and checks the change in CLIENTES. Every object is built fresh from banco.ConString,
 * but ExecutaView and ExecutaFuncao are only called on a link already loaded by GetServicosTela.
 */
using System.Linq;
using Xunit;

namespace Classes.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other. That matters
    /// because the last test writes to CLIENTES.
    /// </summary>
    [Collection("Banco")]
    public class WebServiceTests
    {
        readonly Banco banco;
        public WebServiceTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void Servico_com_metodos_e_parametros()
        {
            var ws = new WebServiceUtil();
            ws.GetServico(1, banco.ConString);
            Assert.Equal("http://ws.exemplo.com.br/cep.asmx", ws.URL);
            Assert.Equal(new[] { "ConsultaCEP", "Rastreio" }, ws.METODOS.Select(m => m.NOME).ToArray());
            Assert.Equal("50000-000", Assert.Single(ws.METODOS[0].PARAMETROS).VRPARAMETRO);

            var soUm = new WebServiceUtil();
            // Loads service 1 restricted to method 2, so exactly one method, with one "codigo"
            // parameter, is expected.
            soUm.GetServicoByMetodo(1, 2, banco.ConString);
            Assert.Equal("codigo", Assert.Single(Assert.Single(soUm.METODOS).PARAMETROS).PARAMETRO);
            Assert.Equal(2, new MetodoWs().GetMetodosWs(1, banco.ConString).Count);
            Assert.Equal(1, Assert.Single(new ParametrosWs().GetParametrosWs(1, banco.ConString)).WEBSERVICE);
        }

        [Fact]
        public void Ligacao_de_servico_da_tela_com_parametros_e_retornos()
        {
            var ligacao = new WsTela().GetServicoTela("1", banco.ConString);
            Assert.Equal("Busca CEP", ligacao.NOME);
            Assert.Equal(acao_evento.Ao_editar_registro, ligacao.EVENTO);
            Assert.Equal("F_FICHA_CLIENTE", ligacao.NOME_FUNCAO);
            Assert.Equal(tipo_funcao.Consulta, ligacao.TP_FUNCAO);
            var parametro = Assert.Single(ligacao.PARAMETROS);
            Assert.Equal(1, parametro.COD);
            Assert.Equal("cep", parametro.PARAMETRO);
            Assert.Equal("50000-000", parametro.VALOR_CAMPO);
            Assert.True(parametro.PARAMETRO_TELA);
            var retorno = Assert.Single(ligacao.RETORNOS);
            Assert.Equal("ENDERECO", retorno.ATU_PARAM_TELA);
            Assert.True(retorno.EXIBIR_MSG_RET);
        }

        [Fact]
        public void Ligacoes_da_tela_e_da_tabela_executando_visao_e_procedimento_de_retorno()
        {
            var daTela = Assert.Single(new WsTela().GetServicosTela(banco.ConString, "1"));
            Assert.Equal("F_FICHA_CLIENTE", daTela.NOME_FUNCAO);
            Assert.Equal("P_GRAVA_LIMITE", daTela.NOME_FUNCAO_RET);
            Assert.Equal("cep", Assert.Single(daTela.PARAMETROS).PARAMETRO);
            Assert.Equal("logradouro", Assert.Single(daTela.RETORNOS).PARAM_RETORNO);
            // Screen "2" has no links, and the call must return an empty list rather than null.
            Assert.Empty(new WsTela().GetServicosTela(banco.ConString, "2"));
            Assert.Equal("Busca CEP", Assert.Single(new WsTela().GetServicosTabela(banco.ConString, "5")).NOME);

            daTela.ExecutaView(banco.ConString);
            Assert.Equal(new[] { "NOME", "LIMITE" }, daTela.VALORESVIEW.Select(v => v.CAMPO).ToArray());
            Assert.Equal("Ana", daTela.VALORESVIEW[0].VALOR);

            // With PARAM_FUNC_RET as loaded from the link, the procedure sets client 2's limit to
            // 750.
            daTela.ExecutaFuncao(banco.ConString);
            Assert.Equal(750m, banco.Valor("SELECT LIMITE FROM CLIENTES WHERE COD = 2"));

            // Overwriting PARAM_FUNC_RET changes the arguments of the next ExecutaFuncao call.
            // Re-reading LIMITE as 820 proves the new text was used.
            daTela.PARAM_FUNC_RET = "@LIMITE = 820, @COD = 2";
            daTela.ExecutaFuncao(banco.ConString);
            Assert.Equal(820m, banco.Valor("SELECT LIMITE FROM CLIENTES WHERE COD = 2"));
        }
    }
}
