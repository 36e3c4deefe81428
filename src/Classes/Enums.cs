/*
 * Declares the enumerations the classes use, each member tagged with a DescriptionAttribute that
 * carries its display text, which can differ from the member name. Most enums number their members
 * explicitly, and many start at 1, so the default value 0 of those enums matches no member.
 * TiposConstraint and eventos take implicit values counting from 0. The members of lista_enum
 * share names with other enums declared here and give each one a code. WsTela stores acao_evento
 * and tipo_funcao values and branches on tipo_funcao.
 */
using System.ComponentModel; // DescriptionAttribute


namespace Classes
{
    /// <summary>
    /// Values run from 1 to 10 with no gaps, so 0 names no member. The descriptions differ from the
    /// member names for Numero ("Número") and DataHora ("Data e Hora").
    /// </summary>
    public enum Mascara
    {
        [Description("Cpf")]
        Cpf = 1,
        [Description("Cnpj")]
        Cnpj = 2,
        [Description("Cep")]
        Cep = 3,
        [Description("Telefone")]
        Telefone = 4,
        [Description("Moeda")]
        Moeda = 5,
        [Description("Número")]
        Numero = 6,
        [Description("Data")]
        Data = 7,
        [Description("Hora")]
        Hora = 8,
        [Description("Data e Hora")]
        DataHora = 9,
        [Description("Decimal")]
        Decimal = 10
    }
    /// <summary>
    /// No values are given, so members count up from 0 in declaration order: PRIMARY_KEY_CONSTRAINT
    /// is 0 and ALLOWING_Null is 5.
    /// </summary>
    public enum TiposConstraint
    {
       [Description("PRIMARY KEY")] PRIMARY_KEY_CONSTRAINT,
        [Description("FOREIGN KEY")] FOREIGN_KEY_CONSTRAINT,
        [Description("UNIQUE")] UNIQUE_CONSTRAINT,
        [Description("CHECK")] CHECK_CONSTRAINT,
        [Description("DEFAULT")] DEFAULT_CONSTRAINT,
        [Description("ALLOWING NULL")] ALLOWING_Null,
    }
    /// <summary>
    /// Stored as short. Codes run from 1 to 27 without gaps in the order written, which puts RR at
    /// 9 between ES and GO, so the numbers don't follow alphabetical order of the abbreviations.
    /// </summary>
    public enum UF : short
    {
        [Description("Acre")] AC = 1,
        [Description("Alagoas")] AL = 2,
        [Description("Amapá")] AP = 3,
        [Description("Amazonas")] AM = 4,
        [Description("Bahia")] BA = 5,
        [Description("Ceará")] CE = 6,
        [Description("Distrito Federal")] DF = 7,
        [Description("Espírito Santo")] ES = 8,
        [Description("Roraima")] RR = 9,
        [Description("Goiás")] GO = 10,
        [Description("Maranhão")] MA = 11,
        [Description("Mato Grosso")] MT = 12,
        [Description("Mato Grosso do Sul")] MS = 13,
        [Description("Minas Gerais")] MG = 14,
        [Description("Pará")] PA = 15,
        [Description("Paraíba")] PB = 16,
        [Description("Paraná")] PR = 17,
        [Description("Pernambuco")] PE = 18,
        [Description("Piauí")] PI = 19,
        [Description("Rio de Janeiro")] RJ = 20,
        [Description("Rio Grande do Norte")] RN = 21,
        [Description("Rio Grande do Sul")] RS = 22,
        [Description("Rondônia")] RO = 23,
        [Description("Santa Catarina")] SC = 24,
        [Description("São Paulo")] SP = 25,
        [Description("Sergipe")] SE = 26,
        [Description("Tocantins")] TO = 27
    }
    /// <summary>
    /// Starts at 1, so an unset field of this type holds 0 and matches none of the four members; a
    /// new WsTela's EVENTO is one such field.
    /// </summary>
    public enum acao_evento
    {
        /// <summary>
        /// Ao abrir tela
        /// </summary>
        [Description("Ao abrir tela")] Ao_abrir_tela = 1,
        	
        /// <summary>
        /// Ao editar registro
        /// </summary>
         [Description("Ao editar registro")] Ao_editar_registro = 2,

        /// <summary>
        /// Ao salvar registro
        /// </summary>
         [Description("Ao salvar registro")] Ao_salvar_registro = 3,

        /// <summary>
        /// Ao excluir registro
        /// </summary>
         [Description("Ao excluir registro")] Ao_excluir_registro = 4,
    }
    /// <summary>
    /// Implicitly numbered: Enable is 0 and Visible is 1.
    /// </summary>
    public enum eventos
    {
       [Description("Enable")] Enable ,
       [Description("Visible")] Visible,
    }
    /// <summary>
    /// Member names match other enums in this file and give each a code from 1 to 10. The last two
    /// carry their raw member names as Description rather than spaced text.
    /// </summary>
    public enum lista_enum {
        [Description("Lista Enum")]lista_enum = 1,
        [Description("Tipo Campo")]tipo_campo = 2,
        [Description("Tipo Pessoa")]tipo_pessoa = 3,
        [Description("Sexo")]sexo = 4,
        [Description("UF")]UF = 5,
        [Description("Tipo Cadastro")]tipo_cadastro = 6,
        [Description("Máscara")]Mascara = 7,
        [Description("Tipo Funcao")]tipo_funcao = 8,
        [Description("tipo_relatorio")]tipo_relatorio = 9,
        [Description("acao_evento")]acao_evento = 10,
    }
    /// <summary>
    /// Starts at 0, so an unset sexo value reads as Feminino.
    /// </summary>
    public enum sexo {
        [Description("Feminino")]Feminino = 0,
        [Description("Masculino")]Masculino = 1
    }
    /// <summary>
    /// Default is an ordinary member with value 6. It is not the enum's default value, which is 0
    /// and matches no member here.
    /// </summary>
    public enum tipo_acao
    {
        [Description("Incluir Mestre")] IncluirMestre = 1,
        [Description("Alterar Mestre")] AlterarMestre = 2,
        [Description("Set Detalhe")] SetDetalhe = 3,
        [Description("Incluir Detalhe")] IncluirDetalhe = 4,
        [Description("Alterar Detalhe")] AlterarDetalhe = 5,
        [Description("Default")] Default = 6
    }
    public enum tipo_cadastro
    {
        [Description("Mestre")] Mestre = 1,
        [Description("Mestre Detalhe")] Mestre_Detalhe = 2,
        [Description("Mestre com Abas")] Mestre_com_abas = 3

    }
    /// <summary>
    /// Value 7 is skipped: codes run from 0 to 6 and then from 8 to 19, so casting 7 gives an
    /// unnamed value.
    /// </summary>
    public enum tipo_campo
    {
        [Description("Label")] Label = 0,
        [Description("TexBox")] TexBox = 1,
        [Description("DropList")] DropList = 2,
        [Description("CheckBox")] CheckBox = 3,
        [Description("CheckBoxList")] CheckBoxList = 4,
        [Description("RadioButton")] RadioButton = 5,
        [Description("RadioButtonList")] RadioButtonList = 6,
        [Description("TipoPessoa")] TipoPessoa = 8,
        [Description("Sexo")] Sexo = 9,
        [Description("Data")] Data = 10,
        [Description("Data Atual")] DataAtual = 11,
        [Description("Pasword")] Pasword = 12,
        [Description("Moeda")] Moeda = 13,
        [Description("EditorHTML")] EditorHTML = 14,
        [Description("EditorHTMLExtender")] EditorHTMLExtender = 15,
        [Description("TexBoxArea")] TexBoxArea = 16,
        [Description("UpdloadImagem")] UpdloadImagem = 17,
        [Description("UpdloadLocal")] UpdloadLocal = 18,
        [Description("LookupWs")] LookupWs = 19

    }
    /// <summary>
    /// Only 1 and 2 are named. WsTela.ExecutaEvento builds a SELECT only for Consulta and builds an
    /// EXEC for anything else, including the unset value 0.
    /// </summary>
    public enum tipo_funcao {
        [Description("Consulta")] Consulta = 1,
        [Description("Procedure")] Procedure = 2
    }

    public enum tipo_operacao
    {
        [Description("Create")] Create = 1,
        [Description("Clear")] Clear = 2,
        [Description("Set")] Set = 3,
        [Description("Get")] Get = 4
    }

    /// <summary>
    /// Starts at 0, so an unset tipo_pessoa reads as Fisica.
    /// </summary>
    public enum tipo_pessoa
    {
        [Description("Física")] Fisica = 0,
        [Description("Jurídica")] Juridica = 1
    }
    public enum tipo_relatorio {
        [Description("Boleto")] Boleto = 1,
        [Description("Html")] Html = 2
    }
    /// <summary>
    /// Imagem is 0, so it is also the default value of an unset tipo_upload.
    /// </summary>
    public enum tipo_upload {
        [Description("Imagem")] Imagem = 0,
        [Description("Local")] Local = 1
    }
}
