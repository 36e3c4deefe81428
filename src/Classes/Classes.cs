/*
 * Maps SQL Server rows onto objects and builds tables from a list of field definitions. Each read
 * method creates a Conexaobd, swaps in the passed connection string when it is non-empty, runs a
 * query, and copies columns into a fresh instance by reflection. A column is copied only when it
 * is non-empty and its upper-cased name equals a public property name. The connection is closed in
 * finally. Sistema loads one settings row, tabela reads and creates ZTABELAS registry entries, and
 * campo lists an existing table's columns from the SQL Server catalog.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Classes
{
    /// <summary>
    /// Settings record filled by GetConfiguracao. Its property names are all upper case because the
    /// reflection copy upper-cases each column name and compares it exactly against property names.
    /// </summary>
    public class Sistema
    {
        private int cod;
        private string nome;
        private int qtd_lookup;
        private string logo;
        private string imagem_home;
        private bool azure;
        private string tela_home;
        private string tela_principal;
        private bool exibe_logo_login;
        private int tela_novo_usuario;
        private int mail_lembrar_senha;
        private string cor_header;
        private string script_css;
        private int tamanho;
        private bool user_morador;
        private string endereco;
        private string bairro;
        private string cidade;
        private string cep;
        private string uf;
        private decimal vr_taxa;
        private int dia_vencimento;
        private int meses_ant_prestacao;
        public int COD {get {return cod;} set{cod=value;}}
        public string NOME { get { return nome; } set { nome = value; } }
        public int QTD_LOOKUP { get { return qtd_lookup; } set { qtd_lookup = value; } }
        public string LOGO { get { return logo; } set { logo = value; } }
        public string IMAGEM_HOME { get { return imagem_home; } set { imagem_home = value; } }
        public int MESES_ANT_PRESTACAO { get { return meses_ant_prestacao; } set { meses_ant_prestacao = value; } }
        public int DIA_VENCIMENTO { get { return dia_vencimento; } set { dia_vencimento = value; } }
        public decimal VR_TAXA { get { return vr_taxa; } set { vr_taxa = value; } }
        public string UF { get { return uf; } set { uf = value; } }
        public string CEP { get { return cep; } set { cep = value; } }
        public string CIDADE { get { return cidade; } set { cidade = value; } }
        public string BAIRRO { get { return bairro; } set { bairro = value; } }
        public string ENDERECO { get { return endereco; } set { endereco = value; } }
        public bool USER_MORADOR { get { return user_morador; } set { user_morador = value; } }
        public int TAMANHO { get { return tamanho; } set { tamanho = value; } }
        public string COR_HEADER { get { return cor_header; } set { cor_header = value; } }
        public bool AZURE { get { return azure; } set { azure = value; } }
        public string TELA_HOME { get { return tela_home; } set { tela_home = value; } }
        public string TELA_PRINCIPAL { get { return tela_principal; } set { tela_principal = value; } }
        public bool EXIBE_LOGO_LOGIN { get { return exibe_logo_login; } set { exibe_logo_login = value; } }
        public int TELA_NOVO_USUARIO { get { return tela_novo_usuario; } set { tela_novo_usuario = value; } }
        public int MAIL_LEMBRAR_SENHA { get { return mail_lembrar_senha; } set { mail_lembrar_senha = value; } }
        public string SCRIPT_CSS { get { return script_css; } set { script_css = value; } }
        /// <summary>
        /// Loads the first ZSISTEMA row into this instance. The SELECT runs only when ZTABELAS has
        /// a row named ZSISTEMA; otherwise no row is read and every property keeps its current
        /// value. An empty conString leaves Conexaobd's own connection string in place.
        /// </summary>
        public void GetConfiguracao(string conString="")
        {
            SqlDataReader retorno = null;
            Conexaobd conexao = new Conexaobd();
            SqlCommand comandos=new SqlCommand();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conexao.ConnectionString = conString;
                }
                comandos.Connection = conexao.Conexao;
                comandos.CommandText = "IF EXISTS(SELECT 1 FROM ZTABELAS WHERE NOME='ZSISTEMA') " +
                                         "SELECT TOP 1 * FROM ZSISTEMA ";
                
                conexao.Conectar();
                retorno = comandos.ExecuteReader();
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // A NULL column reads as DBNull, whose ToString is empty, so NULLs and
                        // empty strings are skipped and the property keeps its value. Columns
                        // without a matching property are ignored. For example, a column named
                        // cor_header is upper-cased to COR_HEADER and found.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && this.GetType().GetProperties().ToList<PropertyInfo>().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            // SetValue does no conversion, so the column's runtime type must be
                            // assignable to the property type (INT to int, BIT to bool). Otherwise
                            // it throws, and the columns already assigned stay set.
                            this.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(this,retorno[i],null);
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                // Callers receive a plain Exception that carries only the original message, not
                // the original exception type or stack trace.
                throw new Exception(erro.Message);
            }
            finally
            {
                // Runs after success and after failure, so the connection is released even when
                // the query or a SetValue throws.
                conexao.Desconectar();
            }
        }
    }
    /// <summary>
    /// Entry of the ZTABELAS registry plus the field definitions used to build the physical table.
    /// CAMPOS starts as an empty list, so Criar_tabela can enumerate it even when no field was
    /// added.
    /// </summary>
    public class tabela
    {
        private int cod;
        private string nome;
        private string descricao;
        private Nullable<DateTime> data_criacao;
        private bool controla_log;
        private string filtro;
        public int COD {get {return cod;} set{this.cod=value;}}
        private List<campo> campos=new List<campo>();
        public List<campo> CAMPOS {get { return campos;} set { campos = value; }}
        public string NOME { get { return nome; } set { nome = value; } }
        public string DESCRICAO { get { return descricao; } set { descricao = value; } }
        public bool CONTROLA_LOG { get { return controla_log; } set { controla_log = value; } }
        public Nullable<DateTime> DATA_CRIACAO { get { return data_criacao; } set { data_criacao = value; } }
        public string FILTRO { get { return filtro; } set { filtro = value; } }
        /// <summary>
        /// Returns one new tabela per ZTABELAS row, ordered by NOME. An empty registry yields an
        /// empty list, not null.
        /// </summary>
        public List<tabela> Get_alltabelas(string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conexao = new Conexaobd();
            SqlCommand comandos=new SqlCommand();
            List<tabela> lista = new List<tabela>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conexao.ConnectionString = conString;
                }
                comandos.Connection = conexao.Conexao;
                comandos.CommandText = "SELECT * FROM ZTABELAS ORDER BY NOME";
                
                conexao.Conectar();
                retorno = comandos.ExecuteReader();
                while (retorno.Read())
                {
                    // A fresh instance per row matters because skipped NULL columns would
                    // otherwise keep the previous row's values.
                    tabela temp = new tabela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && temp.GetType().GetProperties().ToList<PropertyInfo>().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            temp.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(temp,retorno[i],null);
                        }
                    }
                    lista.Add(temp);
                }
            }
            catch (Exception erro)
            {
                throw new Exception(erro.Message);
            }
            finally
            {
                conexao.Desconectar();
            }
            return lista;
        }
        
        /// <summary>
        /// Runs the same query as Get_alltabelas, but through ListaGenerica. The new tabela only
        /// tells ListaGenerica which type to create for each row.
        /// </summary>
        public List<tabela> GetTabelasTeste(string conString)
        {
            SqlCommand comandos = new SqlCommand();
            comandos.CommandText = "SELECT * FROM ZTABELAS ORDER BY NOME";
            List<tabela> lista = ListaGenerica(new tabela(),comandos,conString).Cast<tabela>().ToList();
            return lista;
        }


        /// <summary>
        /// Generic row-to-object reader. The caller supplies the command text and parameters, and
        /// this method attaches the connection and executes it. obj is used only for its runtime
        /// type, which needs a public parameterless constructor for Activator.CreateInstance; the
        /// instance passed in is neither filled nor returned. Returns an empty list when no rows
        /// match.
        /// </summary>
        public  List<object> ListaGenerica(object obj,SqlCommand comandos, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conexao = new Conexaobd();
            List<object> lista = new List<object>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conexao.ConnectionString = conString;
                }
                comandos.Connection = conexao.Conexao;
                

                conexao.Conectar();
                retorno = comandos.ExecuteReader();
                while (retorno.Read())
                {
                    // Reassigning obj for each row gives every list element its own instance;
                    // reusing one object would put the same object in the list many times.
                    obj = Activator.CreateInstance(obj.GetType());
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && obj.GetType().GetProperties().ToList<PropertyInfo>().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            obj.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(obj, retorno[i], null);
                        }
                    }
                    lista.Add(obj);
                }
            }
            catch (Exception erro)
            {
                throw new Exception(erro.Message);
            }
            finally
            {
                conexao.Desconectar();
            }
            return lista;
        }
        /// <summary>
        /// Looks up a registry entry by exact NOME. The name goes in as a parameter rather than as
        /// SQL text. Returns null when nothing matches; when several rows match, only the first is
        /// read.
        /// </summary>
        public tabela Get_tabelaByName(string nome, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conexao = new Conexaobd();
            SqlCommand comandos=new SqlCommand();
            tabela tabela = null;
            try
            {
                comandos.Connection = conexao.Conexao;
                comandos.CommandText="SELECT * FROM ZTABELAS WHERE NOME = @NOME";
                comandos.Parameters.AddWithValue("@NOME",nome);
                if (!string.IsNullOrEmpty(conString))
                {
                    conexao.ConnectionString = conString;
                }
                conexao.Conectar();
                retorno=comandos.ExecuteReader();
                if (retorno.Read())
                {
                    tabela = new tabela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && tabela.GetType().GetProperties().ToList<PropertyInfo>().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            tabela.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(tabela, retorno[i], null);
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                throw new Exception(erro.Message);
            }
            finally
            {
                conexao.Desconectar();
            }
            return tabela;
        }
        /// <summary>
        /// Works like Get_tabelaByName but is keyed on COD; null means there is no entry with that
        /// code.
        /// </summary>
        public tabela Get_tabelaByCod(int cod, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conexao = new Conexaobd();
            SqlCommand comandos = new SqlCommand();
            tabela tabela = null;
            try
            {
                comandos.Connection=conexao.Conexao;
                comandos.CommandText="SELECT * FROM ZTABELAS WHERE COD = @COD";
                comandos.Parameters.AddWithValue("@COD",cod);
                if (!string.IsNullOrEmpty(conString))
                {
                    conexao.ConnectionString = conString;
                }
                conexao.Conectar();
                retorno=comandos.ExecuteReader();
                if (retorno.Read())
                {
                    tabela = new tabela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && tabela.GetType().GetProperties().ToList<PropertyInfo>().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            tabela.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(tabela, retorno[i], null);
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                throw new Exception(erro.Message);
            }
            finally
            {
                conexao.Desconectar();
            }
            return tabela;
        }
        /// <summary>
        /// Creates the physical table, adds each campo as a column, and registers the table in
        /// ZTABELAS, all in one transaction. SQL Server DDL is transactional, so any failing
        /// statement rolls back the whole set, and the method returns false with the exception
        /// discarded. It always uses Conexaobd's default connection string. Only NOME and DESCRICAO
        /// are written, and DATA_CRIACAO comes from the server's GETDATE().
        /// </summary>
        public bool Criar_tabela(tabela tabela)
        {
            Conexaobd conexao= new Conexaobd();
            // Connecting and beginning the transaction happen before the try, so a failure here
            // throws to the caller instead of returning false.
            conexao.Conectar();
            SqlTransaction transacao = conexao.Conexao.BeginTransaction();
            SqlCommand comandos = new SqlCommand("",conexao.Conexao,transacao);
            try
            {
                // COD is an identity column unless some campo is marked AUTO_INCREMENTO, since SQL
                // Server allows one identity column per table. With no auto-increment field and
                // NOME Cliente, the text is CREATE TABLE [Cliente] (COD INT NOT NULL IDENTITY (1,
                // 1)) ON [PRIMARY].
                comandos.CommandText="CREATE TABLE "+ Delimitar(tabela.NOME) +" (COD INT NOT NULL" + (tabela.CAMPOS.Exists(c => c.AUTO_INCREMENTO) ? "" : " IDENTITY (1, 1)") + ") ON [PRIMARY]";
                comandos.ExecuteNonQuery();
                foreach (campo campo in tabela.CAMPOS)
                {
                    // Field and type names are bracket-quoted with Delimitar. Example: NOME_CAMPO
                    // VALOR, NOME_TIPO decimal, TAMANHO 10, CASAS_DECIMAIS 2 and PERMITIR_NULO
                    // false give ALTER TABLE [Cliente] ADD [VALOR] [DECIMAL](10,2) NOT NULL.
                    comandos.CommandText = "ALTER TABLE " + Delimitar(tabela.NOME) + " ADD "+Delimitar(campo.NOME_CAMPO)+" "+Delimitar(campo.NOME_TIPO.ToUpper());
                    // A null or non-positive TAMANHO emits no length, and CASAS_DECIMAIS is then
                    // ignored, which suits types such as INT or DATETIME. A TAMANHO of 50 with
                    // null CASAS_DECIMAIS gives (50).
                    if (campo.TAMANHO!=null && campo.TAMANHO>0)
                    {
                        comandos.CommandText += "(" + campo.TAMANHO;
                        if (campo.CASAS_DECIMAIS!=null)
                        {
                            comandos.CommandText+="," + campo.CASAS_DECIMAIS + ")";
                        }
                        else
                        {
                            comandos.CommandText += ")";
                        }
                    }
                    // Adding a NOT NULL column without a default succeeds here because the table
                    // was just created and has no rows.
                    if (campo.PERMITIR_NULO == true)
                    {
                        comandos.CommandText += " NULL";
                    }
                    else
                    {
                        comandos.CommandText += " NOT NULL";
                    }
                    
                    // A single AUTO_INCREMENTO campo takes the identity that COD gave up; marking
                    // two fails on the server and rolls everything back.
                    if (campo.AUTO_INCREMENTO == true)
                    {
                        comandos.CommandText += " IDENTITY(1,1)";
                    }
                    comandos.ExecuteNonQuery();
                }
                // The registry row is inserted last, so a table whose build failed is never
                // registered. Parameters are added only now because one command object is shared
                // by every statement.
                comandos.CommandText="INSERT INTO ZTABELAS (NOME,DESCRICAO,DATA_CRIACAO) VALUES(@NOME,@DESCRICAO,GETDATE()) ";
                comandos.Parameters.AddWithValue("@NOME", tabela.NOME);
                comandos.Parameters.AddWithValue("@DESCRICAO",tabela.DESCRICAO);
                comandos.ExecuteNonQuery();
                transacao.Commit();
                return true;
            }
            catch (Exception )
            {
                transacao.Rollback();
                return false;
            }
            finally
            {
                comandos.Dispose();
                conexao.Desconectar();
            }
        }
        /// <summary>
        /// Creates only the table with its identity COD column, against an optional connection
        /// string. It adds no fields and writes no ZTABELAS row, so the table is not registered
        /// unless the caller inserts that row. A failure inside the try rolls back and returns
        /// false.
        /// </summary>
        public bool Criar_tabelaWeb(tabela tabela, string conString = "")
        {
            Conexaobd conexao = new Conexaobd();
            if (!string.IsNullOrEmpty(conString))
            {
                conexao.ConnectionString = conString;
            }
            conexao.Conectar();
            SqlTransaction transacao = conexao.Conexao.BeginTransaction();
            SqlCommand comandos = new SqlCommand("", conexao.Conexao, transacao);
            try
            {
                comandos.CommandText = "CREATE TABLE " + Delimitar(tabela.NOME) + " (COD INT NOT NULL IDENTITY (1, 1)) ON [PRIMARY]";
                comandos.ExecuteNonQuery();
                transacao.Commit();
                return true;
            }
            catch (Exception)
            {
                transacao.Rollback();
                return false;
            }
            finally
            {
                comandos.Dispose();
                conexao.Desconectar();
            }
        }
        /// <summary>
        /// Wraps a name in brackets and doubles every closing bracket so the name ends only at the
        /// final bracket: a]b becomes [a]]b]. A null name throws NullReferenceException.
        /// </summary>
        internal static string Delimitar(string nome)
        {
            return "[" + nome.Replace("]", "]]") + "]";
        }
    }
    /// <summary>
    /// Column definition read from the catalog by Get_allcampos and turned into ALTER TABLE text by
    /// Criar_tabela. Its property names match that query's column aliases, so the reflection copy
    /// fills them.
    /// </summary>
    public class campo
    {
        private string nome_campo;
        private string nome_tipo;
        private Nullable<int> tamanho;
        private Nullable<int> casas_decimais;
        private bool permitir_nulo;
        private bool chave_primaria;
        private bool chave_extrangeira;
        private bool auto_incremento;
        public string NOME_CAMPO { get { return nome_campo; } set { nome_campo = value; } }
        public string NOME_TIPO { get { return nome_tipo; } set { nome_tipo = value; } }
        public Nullable<int> TAMANHO { get { return tamanho; } set { tamanho = value; } }
        public Nullable<int> CASAS_DECIMAIS { get { return casas_decimais; } set { casas_decimais = value; } }
        public bool CHAVE_PRIMARIA { get { return chave_primaria; } set { chave_primaria = value; } }
        public bool CHAVE_EXTRANGEIRA { get { return chave_extrangeira; } set { chave_extrangeira = value; } }
        public bool PERMITIR_NULO { get { return permitir_nulo; } set { permitir_nulo = value; } }
        public bool AUTO_INCREMENTO { get { return auto_incremento; } set { auto_incremento = value; } }

        /// <summary>
        /// Lists the columns of the named table from SQL Server's catalog views, one campo per
        /// column; an unknown name gives an empty list.
        /// </summary>
        public List<campo> Get_allcampos(string nome_tabela, string conString = "")
        {
            SqlDataReader retorno = null;
            Conexaobd conexao = new Conexaobd();
            SqlCommand comandos = new SqlCommand();
            List<campo> lista = new List<campo>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conexao.ConnectionString = conString;
                }
                comandos.Connection = conexao.Conexao;
                // TAMANHO is max_length when scale is 0 and precision otherwise. So varchar(50)
                // gives 50 with CASAS_DECIMAIS 0, decimal(10,2) gives 10 and 2, and int gives its
                // 4-byte size. max_length counts bytes, so nvarchar(50) reports 100. The casts
                // yield INT and BIT values, which SetValue can store in the int? and bool
                // properties.
                comandos.CommandText = "SELECT COLUNAS.NAME AS NOME_CAMPO,TIPOS.NAME AS NOME_TIPO,TAMANHO= CAST (CASE WHEN COLUNAS.SCALE =0 THEN ( COLUNAS.MAX_LENGTH )" +
                                       "ELSE (COLUNAS.PRECISION) END AS INT), CAST(COLUNAS.SCALE AS INT) AS CASAS_DECIMAIS ,PERMITIR_NULO= CAST(CASE WHEN COLUNAS.IS_NULLABLE =0 THEN 'False' ELSE 'True' END AS BIT)," +
                                       "AUTO_INCREMENTO= CAST(CASE WHEN COLUNAS.IS_IDENTITY =0 THEN 'False' ELSE 'True' END AS BIT)  FROM SYSOBJECTS AS TABELAS,SYS.COLUMNS AS COLUNAS,SYSTYPES AS TIPOS " +
                                       "WHERE TABELAS.ID = COLUNAS.OBJECT_ID AND COLUNAS.USER_TYPE_ID = TIPOS.XUSERTYPE AND TABELAS.NAME =@NOME_TABELA ";
                comandos.Parameters.AddWithValue("@NOME_TABELA", nome_tabela);
                conexao.Conectar();
                retorno = comandos.ExecuteReader();
                while (retorno.Read())
                {
                    campo temp = new campo();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && temp.GetType().GetProperties().ToList<PropertyInfo>().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            temp.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(temp,retorno[i],null);
                        }
                    }
                    lista.Add(temp);
                }
            }
            catch (Exception erro)
            {
                throw new Exception(erro.Message);
            }
            finally
            {
                conexao.Desconectar();
            }
            return lista;
        }
    }
}
