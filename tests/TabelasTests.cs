/*
 * Checks the data access layer against the seeded database. It covers listing registered tables,
 * raw queries into DataSet and DataTable, reading and saving records as lists of campos_dados,
 * deleting rows, storing files and reading data types. Record values travel as text in VALOR, with
 * a comma as decimal separator, and an empty COD means insert. Preencher fills such a list before
 * SalvarDados and is shared with the metadata tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Classes.Tests
{
    [Collection("Banco")]
    public class TabelasTests
    {
        readonly Banco banco;
        public TabelasTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void Conexao_padrao_do_arquivo_de_configuracao_lista_as_tabelas()
        {
            // Without a ConnectionString set, Conexaobd works on the default connection from
            // configuration.
            var tabelas = new Conexaobd().Get_alltabelas();
            var clientes = tabelas.Single(t => t.NOME == "CLIENTES");
            Assert.Equal(5, clientes.COD);
            Assert.Equal("Clientes", clientes.DESCRICAO);
            Assert.Equal(new DateTime(2026, 3, 6), clientes.DATA_CRIACAO);
        }

        [Fact]
        public void Lista_e_encontra_tabelas_registradas()
        {
            var todas = new tabela().Get_alltabelas(banco.ConString);
            // Names starting with Z are the generator's metadata tables. Take(2) checks only the
            // first two user tables, so tables created by other tests do not change the result.
            Assert.Equal(new[] { "CIDADES", "CLIENTES" }, todas.Select(t => t.NOME).Where(n => !n.StartsWith("Z")).Take(2).ToArray());
            // GetTabelasTeste must return the same names in the same order.
            Assert.Equal(todas.Select(t => t.NOME), new tabela().GetTabelasTeste(banco.ConString).Select(t => t.NOME));
            Assert.Equal(4, new tabela().Get_tabelaByName("CIDADES", banco.ConString).COD);
            Assert.Equal("ZSISTEMA", new tabela().Get_tabelaByCod(3, banco.ConString).NOME);
            Assert.Null(new tabela().Get_tabelaByName("NAO_EXISTE", banco.ConString));
        }

        [Fact]
        public void Consulta_em_DataSet_e_DataTable()
        {
            var conexao = new Conexaobd { ConnectionString = banco.ConString };
            var ds = conexao.GetTabelaDataSet("SELECT NOME, LIMITE FROM CLIENTES WHERE COD = 1");
            // The DataSet names its table "tabela", not after the source table.
            Assert.Equal("Ana", ds.Tables["tabela"].Rows[0]["NOME"]);
            Assert.Equal(1500.50m, ds.Tables["tabela"].Rows[0]["LIMITE"]);

            var lida = conexao.GetTabelaReader("SELECT * FROM ZTABELAS WHERE NOME = 'CLIENTES'");
            Assert.Equal(5, lida.COD);
            Assert.Equal("Clientes", lida.DESCRICAO);

            var tudo = new tabela_dados().Get_DadosTabela("CIDADES", banco.ConString);
            // Without a filter the whole table is read; Take(2) ignores rows added later.
            Assert.Equal(new[] { "Recife", "Olinda" }, tudo.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["NOME"]).Take(2).ToArray());
            var filtrado = new tabela_dados().Get_DadosTabela("CIDADES", banco.ConString, "NOME = 'Olinda'");
            Assert.Equal(2, (int)Assert.Single(filtrado.Rows.Cast<System.Data.DataRow>())["COD"]);

            var visao = new RelatorioRPT().GetDados(banco.ConString, "V_CLIENTES WHERE COD = 2");
            Assert.Equal("Olinda", visao.Tables[0].Rows[0]["CIDADE"]);

            // Assert.Throws requires the exact type, so the failure must surface as a plain
            // Exception rather than a SqlException.
            Assert.Throws<Exception>(() => conexao.GetTabelaDataSet("SELECT * FROM NAO_EXISTE"));
        }

        [Fact]
        public void Le_registro_com_tipos_e_campos_visiveis()
        {
            var campos = new campos_dados().Get_Campos("CLIENTES", banco.ConString);
            // ATIVO is absent from the form fields, yet Get_Dados below still returns it.
            Assert.Equal(new[] { "COD", "NOME", "CIDADE", "LIMITE" }, campos.Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal("DECIMAL", campos[3].DBTIPO);
            Assert.Equal(13, campos[3].TIPO_CAMPO);

            var dados = new campos_dados().Get_Dados("CLIENTES", 1, banco.ConString);
            Assert.Equal("Ana", dados.Single(d => d.NOME_CAMPO == "NOME").VALOR);
            // LIMITE reads back with a comma decimal separator and two places.
            Assert.Equal("1500,50", dados.Single(d => d.NOME_CAMPO == "LIMITE").VALOR);
            Assert.Equal("True", dados.Single(d => d.NOME_CAMPO == "ATIVO").VALOR);
            Assert.Equal("BIT", dados.Single(d => d.NOME_CAMPO == "ATIVO").DBTIPO);

            // the generator's own metadata reads as records too; its hidden columns stay out of the form
            Assert.Equal(new[] { "COD", "NOME", "DESCRICAO", "CONTROLA_LOG" }, new campos_dados().Get_Campos("ZTABELAS", banco.ConString).Select(c => c.NOME_CAMPO).ToArray());
            // Get_Dados includes DATA_CRIACAO, which Get_Campos for ZTABELAS left out.
            var tabela = new campos_dados().Get_Dados("ZTABELAS", 5, banco.ConString);
            Assert.Equal("CLIENTES", tabela.Single(d => d.NOME_CAMPO == "NOME").VALOR);
            Assert.Equal("DATETIME", tabela.Single(d => d.NOME_CAMPO == "DATA_CRIACAO").DBTIPO);
            var campo = new campos_dados().Get_Dados("ZCAMPOS", 37, banco.ConString);
            Assert.Equal("34", campo.Single(d => d.NOME_CAMPO == "CAMPO_REL").VALOR);
            Assert.Equal(2, campo.Single(d => d.NOME_CAMPO == "CAMPO_REL").TIPO_CAMPO);

            // a registered table whose columns have no ZCAMPOS rows
            var sistema = new campos_dados().Get_Dados("ZSISTEMA", 1, banco.ConString).Single(d => d.NOME_CAMPO == "NOME");
            Assert.Equal("Gerador", sistema.VALOR);
            // With no ZCAMPOS row, TIPO_CAMPO stays null while the value is still read.
            Assert.Null(sistema.TIPO_CAMPO);
        }

        [Fact]
        public void Salva_registro_inclui_e_altera()
        {
            var dados = new campos_dados().Get_Campos("CLIENTES", banco.ConString);
            // LIMITE uses dot thousands and comma decimals, so "1.234,56" must be stored as
            // 1234.56. The apostrophe in the name must also survive the insert.
            Preencher(dados, ("COD", ""), ("NOME", "Joana D'Arc"), ("CIDADE", "2"), ("LIMITE", "1.234,56"));
            int cod = new campos_dados().SalvarDados(dados, "CLIENTES", 1, banco.ConString);
            Assert.Equal("Joana D'Arc", banco.Valor("SELECT NOME FROM CLIENTES WHERE COD = " + cod));
            Assert.Equal(1234.56m, banco.Valor("SELECT LIMITE FROM CLIENTES WHERE COD = " + cod));

            // The same list is reused, so CIDADE keeps "2". A filled COD turns the save into an
            // update that returns that code.
            Preencher(dados, ("COD", cod.ToString()), ("NOME", "Joana"), ("LIMITE", "99,9"));
            Assert.Equal(cod, new campos_dados().SalvarDados(dados, "CLIENTES", 1, banco.ConString));
            var lido = new campos_dados().Get_Dados("CLIENTES", cod, banco.ConString);
            Assert.Equal("Joana", lido.Single(d => d.NOME_CAMPO == "NOME").VALOR);
            // Stored as 99.9 in a column with scale 2, the value reads back as "99,90".
            Assert.Equal("99,90", lido.Single(d => d.NOME_CAMPO == "LIMITE").VALOR);
            Assert.Equal("2", lido.Single(d => d.NOME_CAMPO == "CIDADE").VALOR);
        }

        [Fact]
        public void Exclui_registro()
        {
            // Inserts and returns the new code in one batch.
            int cod = (int)banco.Valor("INSERT INTO CLIENTES (NOME) VALUES ('Apagar') SELECT MAX(COD) FROM CLIENTES");
            new campos_dados().ExcluirDados(banco.ConString, cod, "CLIENTES");
            Assert.Equal(0L, banco.Valor("SELECT COUNT(*) FROM CLIENTES WHERE COD = " + cod));
        }

        [Fact]
        public void Guarda_e_busca_arquivo()
        {
            // The unchecked cast keeps the low byte of each product, giving 9000 varying values.
            var bytes = Enumerable.Range(0, 9000).Select(i => (byte)(i * 7)).ToArray();
            // The size argument matches the array length, and the content must come back byte for
            // byte.
            int cod = new campos_dados().SalvarArquivo("nota.pdf", "application/pdf", 9000m, new DateTime(2026, 12, 1, 10, 30, 0), bytes, banco.ConString);
            Assert.Equal(bytes, new campos_dados().BuscaArquivo(cod.ToString(), banco.ConString));
            // The upload time is stored with its time part intact.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), banco.Valor("SELECT DATAUPLOAD FROM ZARQUIVOS WHERE COD = " + cod));
        }

        [Fact]
        public void Tipos_de_dados_selecionaveis_pela_conexao_padrao()
        {
            // GetTiposDados takes no connection and uses the default one. The expected list is in
            // name order, so tipos[6] is VARCHAR and tipos[4] is INT.
            var tipos = new Tipos_dados().GetTiposDados();
            Assert.Equal(new[] { "BIT", "DATE", "DATETIME", "DECIMAL", "INT", "TIME", "VARCHAR" }, tipos.Select(t => t.NOME).ToArray());
            Assert.Equal(50, tipos[6].TAMANHO_PADRAO);
            Assert.True(tipos[4].IDENTY);
        }

        [Fact]
        public void Tipo_de_dado_pelo_codigo()
        {
            var tipo = new Tipos_dados().Get_TipoDado(3, banco.ConString);
            Assert.Equal("DECIMAL", tipo.NOME);
            Assert.Equal("Decimal", tipo.TIPO);
            Assert.Equal(2, tipo.CASAS_DECIMAIS);
            Assert.True(tipo.EDITAVEL);
        }

        /// <summary>
        /// Sets every null VALOR to "" and then fills the named fields. Single throws if a name is
        /// missing or repeated, so a misspelt field fails the test at once.
        /// </summary>
        internal static void Preencher(List<campos_dados> dados, params (string campo, string valor)[] valores)
        {
            foreach (var d in dados) d.VALOR ??= "";
            foreach (var (campo, valor) in valores) dados.Single(d => d.NOME_CAMPO == campo).VALOR = valor;
        }
    }
}
