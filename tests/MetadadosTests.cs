/*
 * Exercises table and field definition through the generator's metadata. Rows saved into ZTABELAS
 * and ZCAMPOS through campos_dados create, alter or drop the physical SQL Server objects. Those
 * objects are then inspected through sys.objects, sys.triggers and the generator's own readers.
 * DefinirTabela and DefinirCampo fill a blank form read with Get_Campos and save it, so an empty
 * COD inserts a definition and an existing COD rewrites it. Every test writes into the database of
 * the Banco given to the constructor, and later checks read back what it created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Classes.Tests
{
    /// <summary>Tables and fields defined through the metadata, the way the generator does it.</summary>
    [Collection("Banco")]
    public class MetadadosTests
    {
        readonly Banco banco;
        public MetadadosTests(Banco banco) { this.banco = banco; }

        /// <summary>
        /// Saves one ZTABELAS row as user 1 and returns the COD reported by SalvarDados. Passing an
        /// existing cod turns the save into an update of that definition, which the log on/off
        /// check relies on.
        /// </summary>
        int DefinirTabela(string nome, bool log, string cod = "")
        {
            var dados = new campos_dados().Get_Campos("ZTABELAS", banco.ConString);
            // bool.ToString gives "True" or "False", the text form bit values take in these
            // records, as ATIVO reads back elsewhere.
            TabelasTests.Preencher(dados, ("COD", cod), ("NOME", nome), ("DESCRICAO", "Tabela " + nome), ("CONTROLA_LOG", log.ToString()));
            return new campos_dados().SalvarDados(dados, "ZTABELAS", 1, banco.ConString);
        }

        /// <summary>
        /// Saves one ZCAMPOS row for the given table code. tabelaRel is the referenced table's code
        /// as text (empty for none), and unica asks for a unique constraint on the column.
        /// </summary>
        int DefinirCampo(int tabela, string nome, int dbtipo, string tamanho, string tabelaRel, bool unica, string cod = "")
        {
            var dados = new campos_dados().Get_Campos("ZCAMPOS", banco.ConString);
            // TIPO_CAMPO, ORDEM and VISIVEL are fixed here, so only name, type, size, relation and
            // uniqueness vary between calls.
            TabelasTests.Preencher(dados, ("COD", cod), ("NOME_CAMPO", nome), ("COD_TABELA", tabela.ToString()), ("NOME_CAPTION", nome),
                ("TIPO_CAMPO", "1"), ("ORDEM", "2"), ("VISIVEL", "True"), ("DBTIPO", dbtipo.ToString()), ("DBTAMANHO", tamanho),
                ("TABELA_REL", tabelaRel), ("CHAVE_UNICA", unica.ToString()));
            return new campos_dados().SalvarDados(dados, "ZCAMPOS", 1, banco.ConString);
        }

        /// <summary>
        /// Runs raw SQL against the test database and returns its single value. It is also used for
        /// INSERTs whose failures surface as SqlException.
        /// </summary>
        object Valor(string sql) { return banco.Valor(sql); }

        [Fact]
        public void Cria_tabela_fisica_com_campos_e_registra()
        {
            var campos = new List<campo>
            {
                new campo { NOME_CAMPO = "DESCRICAO", NOME_TIPO = "varchar", TAMANHO = 60, PERMITIR_NULO = true },
                new campo { NOME_CAMPO = "PRECO", NOME_TIPO = "decimal", TAMANHO = 10, CASAS_DECIMAIS = 2 }
            };
            // The created table gets COD ahead of the listed fields. PRECO leaves PERMITIR_NULO
            // unset, so its column comes back NOT NULL.
            Assert.True(new tabela().Criar_tabela(new tabela { NOME = "PRODUTOS", DESCRICAO = "Produtos", CAMPOS = campos }));
            var colunas = new campo().Get_allcampos("PRODUTOS", banco.ConString);
            Assert.Equal(new[] { "COD", "DESCRICAO", "PRECO" }, colunas.Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal(60, colunas[1].TAMANHO);
            Assert.False(colunas[2].PERMITIR_NULO);
            // tabela.Criar_tabela takes no connection string, yet the result is read back through
            // banco.ConString, so both must reach the same database.
            Assert.NotNull(new tabela().Get_tabelaByName("PRODUTOS", banco.ConString).DATA_CRIACAO);

            // With no fields given, the web variant still produces exactly one column, and that
            // column is auto increment.
            Assert.True(new tabela().Criar_tabelaWeb(new tabela { NOME = "RASCUNHO" }, banco.ConString));
            Assert.True(Assert.Single(new campo().Get_allcampos("RASCUNHO", banco.ConString)).AUTO_INCREMENTO);

            var conexao = new Conexaobd();
            Assert.True(conexao.Criar_tabela(new tabela { NOME = "MARCAS", DESCRICAO = "Marcas",
                CAMPOS = new List<campo> { new campo { NOME_CAMPO = "NOME", NOME_TIPO = "varchar", TAMANHO = 40, PERMITIR_NULO = true } } }));
            // Conexaobd.Criar_tabela also declares a primary key, counted here as exactly one PK
            // object on the table.
            Assert.Equal(1L, Valor("SELECT COUNT(*) FROM sys.objects WHERE type = 'PK' AND OBJECT_NAME(parent_object_id) = 'MARCAS'"));
            Assert.Equal("Marcas", new tabela().Get_tabelaByName("MARCAS", banco.ConString).DESCRICAO);
            Assert.True(conexao.Criar_tabela(new tabela { NOME = "MODELOS", DESCRICAO = "Modelos", CAMPOS = new List<campo>() }));
            // Creating MARCAS a second time returns false instead of throwing.
            Assert.False(conexao.Criar_tabela(new tabela { NOME = "MARCAS", CAMPOS = new List<campo>() }));

            // a field asked to be the table's auto increment
            Assert.True(new tabela().Criar_tabela(new tabela { NOME = "SENHAS", DESCRICAO = "Senhas",
                CAMPOS = new List<campo> { new campo { NOME_CAMPO = "NUMERO", NOME_TIPO = "int", AUTO_INCREMENTO = true } } }));
            // The auto increment flag set on a listed field, not only on COD, reaches the physical
            // column.
            Assert.True(new campo().Get_allcampos("SENHAS", banco.ConString).Single(c => c.NOME_CAMPO == "NUMERO").AUTO_INCREMENTO);
        }

        [Fact]
        public void Descreve_as_colunas_fisicas_de_uma_tabela()
        {
            // Unlike campos_dados.Get_Campos, which leaves ATIVO out, this lists every physical
            // column in table order.
            var colunas = new campo().Get_allcampos("CLIENTES", banco.ConString);
            Assert.Equal(new[] { "COD", "NOME", "CIDADE", "LIMITE", "ATIVO" }, colunas.Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal(new[] { "int", "varchar", "int", "decimal", "bit" }, colunas.Select(c => c.NOME_TIPO).ToArray());
            Assert.True(colunas[0].AUTO_INCREMENTO);
            Assert.False(colunas[0].PERMITIR_NULO);
            Assert.True(colunas[1].PERMITIR_NULO);
            // For varchar, TAMANHO is the length. For decimal it is the precision, with
            // CASAS_DECIMAIS holding the scale: 10 and 2 here.
            Assert.Equal(100, colunas[1].TAMANHO);
            Assert.Equal(10, colunas[3].TAMANHO);
            Assert.Equal(2, colunas[3].CASAS_DECIMAIS);
        }

        [Fact]
        public void Define_tabela_pelos_metadados_com_log_ligado_e_desligado()
        {
            // Turning log on adds a trigger named LOG_ plus the table name, and registers an
            // ID_USER field in ZCAMPOS.
            int cod = DefinirTabela("PEDIDOS", true);
            Assert.Equal(cod, new tabela().Get_tabelaByName("PEDIDOS", banco.ConString).COD);
            // A new definition gets exactly one tab, "Geral", holding only COD.
            var ficha = Assert.Single(new ficha_tab_campos().Get_allfichas(cod, banco.ConString));
            Assert.Equal("Geral", ficha.NOME);
            Assert.Equal("COD", Assert.Single(ficha.CAMPOS).NOME_CAMPO);
            Assert.Equal(1L, Valor("SELECT COUNT(*) FROM sys.triggers WHERE name = 'LOG_PEDIDOS'"));
            Assert.Equal("ID_USER", Valor("SELECT NOME_CAMPO FROM ZCAMPOS WHERE NOME_CAMPO = 'ID_USER' AND COD_TABELA = " + cod));

            var registro = new campos_dados().Get_Campos("PEDIDOS", banco.ConString);
            TabelasTests.Preencher(registro, ("COD", ""));
            // The user code passed to SalvarDados, 7, is what ends up in ID_USER for a logged
            // table.
            int codRegistro = new campos_dados().SalvarDados(registro, "PEDIDOS", 7, banco.ConString);
            var lido = new campos_dados().Get_Dados("PEDIDOS", codRegistro, banco.ConString);
            Assert.Equal("7", lido.Single(d => d.NOME_CAMPO == "ID_USER").VALOR);
            Assert.Equal(codRegistro.ToString(), lido.Single(d => d.NOME_CAMPO == "COD").VALOR);

            // Resaving with the same cod and log off keeps the code and drops the trigger.
            // DESCRICAO is rebuilt from the name by DefinirTabela, so it stays "Tabela PEDIDOS".
            Assert.Equal(cod, DefinirTabela("PEDIDOS", false, cod.ToString()));
            Assert.Equal(0L, Valor("SELECT COUNT(*) FROM sys.triggers WHERE name = 'LOG_PEDIDOS'"));
            Assert.Equal("Tabela PEDIDOS", new tabela().Get_tabelaByCod(cod, banco.ConString).DESCRICAO);

            // users defining tables at the same time: each gets its own table's code, tab and COD field
            var codigos = new int[12];
            // Each iteration writes only its own slot of codigos, so the array needs no locking.
            // The loop below checks that each name maps to the code its own call returned, with
            // one tab holding only COD.
            System.Threading.Tasks.Parallel.For(0, codigos.Length, i => codigos[i] = DefinirTabela("PARALELA" + i, false));
            for (int i = 0; i < codigos.Length; i++)
            {
                Assert.Equal(codigos[i], new tabela().Get_tabelaByName("PARALELA" + i, banco.ConString).COD);
                Assert.Equal("COD", Assert.Single(Assert.Single(new ficha_tab_campos().Get_allfichas(codigos[i], banco.ConString)).CAMPOS).NOME_CAMPO);
            }

            // names typed with a space
            int itens = DefinirTabela("ITENS PEDIDO", true);
            // The space is kept inside the trigger name; SQL Server accepts such a name only as a
            // delimited identifier.
            Assert.Equal(1L, Valor("SELECT COUNT(*) FROM sys.triggers WHERE name = 'LOG_ITENS PEDIDO'"));
            DefinirCampo(itens, "DATA ENTREGA", 2, "10", "", false);
            // ID_USER precedes the new field because logging added it when the table was defined.
            Assert.Equal(new[] { "COD", "ID_USER", "DATA ENTREGA" }, new campo().Get_allcampos("ITENS PEDIDO", banco.ConString).Select(c => c.NOME_CAMPO).ToArray());
            var item = new campos_dados().Get_Campos("ITENS PEDIDO", banco.ConString);
            // The day-first value is written and read back as identical text.
            TabelasTests.Preencher(item, ("COD", ""), ("DATA ENTREGA", "10/12/2026"));
            int codItem = new campos_dados().SalvarDados(item, "ITENS PEDIDO", 1, banco.ConString);
            Assert.Equal("10/12/2026", new campos_dados().Get_Dados("ITENS PEDIDO", codItem, banco.ConString).Single(d => d.NOME_CAMPO == "DATA ENTREGA").VALOR);
        }

        [Fact]
        public void Define_campos_pelos_metadados_com_chave_estrangeira_e_chave_unica()
        {
            // TABELA_REL "4" points CIDADE at CIDADES, and CODIGO is created unique with size 20.
            int tabela = DefinirTabela("ITENS", false);
            int cidade = DefinirCampo(tabela, "CIDADE", 1, "", "4", false);
            int codigo = DefinirCampo(tabela, "CODIGO", 2, "20", "", true);
            var colunas = new campo().Get_allcampos("ITENS", banco.ConString);
            Assert.Equal("int", colunas.Single(c => c.NOME_CAMPO == "CIDADE").NOME_TIPO);
            Assert.Equal(20, colunas.Single(c => c.NOME_CAMPO == "CODIGO").TAMANHO);
            Assert.Equal(cidade, new campo_tela().Get_allcampos(tabela, banco.ConString).Single(c => c.NOME_CAMPO == "CIDADE").COD);

            // 99 is no CIDADES code, so the foreign key rejects it. Then 1 with 'A1' passes, and a
            // second 'A1' breaks CODIGO's uniqueness even though CIDADE may be left empty.
            Assert.Throws<System.Data.SqlClient.SqlException>(() => Valor("INSERT INTO ITENS (CIDADE) VALUES (99)"));
            Valor("INSERT INTO ITENS (CIDADE, CODIGO) VALUES (1, 'A1')");
            Assert.Throws<System.Data.SqlClient.SqlException>(() => Valor("INSERT INTO ITENS (CODIGO) VALUES ('A1')"));

            // Redefining by COD swaps the rules: CIDADE loses its relation and becomes unique, and
            // CODIGO loses its uniqueness. The unique constraint is named UQ, then the table, an
            // underscore and the field.
            DefinirCampo(tabela, "CIDADE", 1, "", "", true, cidade.ToString());
            DefinirCampo(tabela, "CODIGO", 2, "20", "", false, codigo.ToString());
            Assert.Equal(0L, Valor("SELECT COUNT(*) FROM sys.objects WHERE type = 'F' AND OBJECT_NAME(parent_object_id) = 'ITENS'"));
            Assert.Equal("UQITENS_CIDADE", Valor("SELECT name FROM sys.objects WHERE type = 'UQ' AND OBJECT_NAME(parent_object_id) = 'ITENS'"));
            // 99 now passes with no foreign key, and a repeated 'A1' passes with no unique
            // constraint. 99 also differs from the 1 already stored in CIDADE.
            Valor("INSERT INTO ITENS (CIDADE, CODIGO) VALUES (99, 'A1')");
        }

        [Fact]
        public void Chaves_estrangeiras_e_restricoes()
        {
            // TABELA_REL "5" is CLIENTES. The key is named FK_, then the table, the referenced
            // table and the column, and it points at CLIENTES.COD.
            int tabela = DefinirTabela("VENDAS", false);
            DefinirCampo(tabela, "CLIENTE", 1, "", "5", false);
            DefinirCampo(tabela, "NUMERO", 1, "", "", true);
            var rel = new relacionamento().Get_ChaveEstrangeira("VENDAS", "CLIENTES", banco.ConString);
            Assert.Equal("FK_VENDAS_CLIENTES_CLIENTE", rel.CHAVE_ESTRANGEIRA);
            Assert.Equal("CLIENTE", rel.COLUNA);
            Assert.Equal("COD", rel.COLUNA_REFERENCIA);
            // Asking about a table with no key towards it yields null, not an empty object.
            Assert.Null(new relacionamento().Get_ChaveEstrangeira("VENDAS", "CIDADES", banco.ConString));
            Assert.True(new relacionamento().VerificaRel("FK_VENDAS_CLIENTES_CLIENTE", banco.ConString));
            Assert.False(new relacionamento().VerificaRel("FK_VENDAS_CIDADES_CLIENTE", banco.ConString));
            // VerificaConstraint matches the name and the table together, so the same name under
            // CLIENTES is false.
            Assert.True(new relacionamento().VerificaConstraint("UQVENDAS_NUMERO", "VENDAS", banco.ConString));
            Assert.False(new relacionamento().VerificaConstraint("UQVENDAS_NUMERO", "CLIENTES", banco.ConString));
        }

        [Fact]
        public void Exclui_campo_e_tabela()
        {
            int tabela = DefinirTabela("TEMPORARIA", false);
            int campo = DefinirCampo(tabela, "OBS", 2, "50", "", false);
            // Deleting the ZCAMPOS row drops the physical column as well as the metadata row.
            new campos_dados().ExcluirDados(banco.ConString, campo, "ZCAMPOS");
            Assert.Equal(new[] { "COD" }, new campo().Get_allcampos("TEMPORARIA", banco.ConString).Select(c => c.NOME_CAMPO).ToArray());
            Assert.Equal(0L, Valor("SELECT COUNT(*) FROM ZCAMPOS WHERE COD = " + campo));

            // Deleting the ZTABELAS row removes the physical table, its field rows and its tabs,
            // after which Get_tabelaByName returns null.
            new campos_dados().ExcluirDados(banco.ConString, tabela, "ZTABELAS");
            Assert.Empty(new campo().Get_allcampos("TEMPORARIA", banco.ConString));
            Assert.Null(new tabela().Get_tabelaByName("TEMPORARIA", banco.ConString));
            Assert.Equal(0L, Valor("SELECT COUNT(*) FROM ZCAMPOS WHERE COD_TABELA = " + tabela));
            Assert.Empty(new ficha_tab_campos().Get_allfichas(tabela, banco.ConString));
        }
    }
}
