using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Classes;

// The generator's way: define a table and a field through the metadata (ZTABELAS, ZCAMPOS), save a record into the
// new table, read it back and list the registered tables. The connection is the default one, from App.config.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pt-BR");

static void Preencher(List<campos_dados> dados, params (string campo, string valor)[] valores)
{
    foreach (var d in dados) d.VALOR = valores.FirstOrDefault(v => v.campo == d.NOME_CAMPO).valor ?? "";
}

var registro = new campos_dados();
var produtos = new tabela().Get_tabelaByName("PRODUTOS");
if (produtos == null)
{
    var tabela = registro.Get_Campos("ZTABELAS", "");
    Preencher(tabela, ("NOME", "PRODUTOS"), ("DESCRICAO", "Produtos da loja"), ("CONTROLA_LOG", "False"));
    int codTabela = registro.SalvarDados(tabela, "ZTABELAS", 1, "");

    var campo = registro.Get_Campos("ZCAMPOS", "");
    Preencher(campo, ("NOME_CAMPO", "DESCRICAO"), ("COD_TABELA", codTabela.ToString()), ("NOME_CAPTION", "Descrição"),
        ("TIPO_CAMPO", "1"), ("ORDEM", "2"), ("VISIVEL", "True"), ("DBTIPO", "2"), ("DBTAMANHO", "100"), ("CHAVE_UNICA", "False"));
    registro.SalvarDados(campo, "ZCAMPOS", 1, "");
    Console.WriteLine("Tabela PRODUTOS definida (código " + codTabela + ")");
}

var dados = registro.Get_Campos("PRODUTOS", "");
Preencher(dados, ("DESCRICAO", "Café torrado 500 g"));
int cod = registro.SalvarDados(dados, "PRODUTOS", 1, "");
foreach (var d in registro.Get_Dados("PRODUTOS", cod, ""))
    Console.WriteLine(d.NOME_CAMPO + " (" + d.DBTIPO + ") = " + d.VALOR);

Console.WriteLine("Tabelas registradas:");
foreach (var t in new Conexaobd().Get_alltabelas())
    Console.WriteLine("  " + t.COD + " " + t.NOME + " - " + t.DESCRICAO);
