/*
 * Opens SQL Server connections, creates tables described by a tabela object, and reads query
 * results into a DataSet, a tabela or a list of tabela. Conectar takes the connection string from
 * the TESTEConnectionString setting when none was set. Criar_tabela, GetTabelaReader and
 * Get_alltabelas call Conectar themselves and close the connection in finally. GetTabelaDataSet
 * instead gives ConnectionString to a SqlDataAdapter, which manages its own connection. Chamada
 * rewrites a call string so that its literal arguments travel as command parameters.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Reflection;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Classes
{
    public class Conexaobd
    {
        #region propriedades e atributos
        
        SqlConnection conexao = new SqlConnection();
        SqlCommand comandos = new SqlCommand();
        string connectionString;
        SqlDataReader dados;

        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }
        public SqlDataReader Dados
        {
            get { return dados; }
            set { dados = value; }
        }

        public SqlConnection Conexao
        {
            get { return conexao; }
            set { conexao = value; }
        }
        #endregion

        public void Conectar()
        {
            try
            {   
                // A null or empty string falls back to the setting, so a string assigned earlier,
                // such as the conString an entity class passes in, takes priority.
                if (string.IsNullOrEmpty(connectionString))
                    ConnectionString = Properties.Settings.Default["TESTEConnectionString"].ToString();
                Conexao.ConnectionString = ConnectionString;
                // Open throws on a connection that is already open, so each Conectar needs a
                // Desconectar before the next Conectar on the same instance.
                Conexao.Open();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public void Desconectar()
        {
            Conexao.Close();
        }

        private void Criar_database()
        { }

        public bool Criar_tabela(tabela tabela)
        {
            Conectar();
            // One transaction spans the CREATE, every ALTER and the ZTABELAS insert, so a failure
            // at any step rolls them all back together.
            SqlTransaction transaction = Conexao.BeginTransaction();
            SqlCommand cmd = new SqlCommand("", Conexao, transaction);
            try
            {   
                // COD gets IDENTITY(1,1) only when no field in CAMPOS is marked AUTO_INCREMENTO,
                // because SQL Server allows one identity column per table; otherwise that field
                // takes the identity and COD stays a plain NOT NULL column.
                cmd.CommandText = "CREATE TABLE dbo." + tabela.Delimitar(tabela.NOME) + " (COD INT NOT NULL" + (tabela.CAMPOS.Exists(c => c.AUTO_INCREMENTO) ? "" : " IDENTITY (1, 1)") + ") ON [PRIMARY]";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "ALTER TABLE dbo." + tabela.Delimitar(tabela.NOME) + " ADD CONSTRAINT " + tabela.Delimitar("PK_" + tabela.NOME) + " PRIMARY KEY CLUSTERED (COD) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY] ";
                cmd.ExecuteNonQuery();                
                foreach (campo c in tabela.CAMPOS)
                {
                    cmd.CommandText= "ALTER TABLE dbo." + tabela.Delimitar(tabela.NOME) + " ADD " + tabela.Delimitar(c.NOME_CAMPO) + " " + tabela.Delimitar(c.NOME_TIPO.ToUpper());
                    // A TAMANHO of 50 appends (50) after the type; null, 0 or a negative value
                    // appends no size.
                    if (c.TAMANHO != null && c.TAMANHO > 0)
                        cmd.CommandText += "(" + c.TAMANHO + ")";
                    if (c.PERMITIR_NULO)
                        cmd.CommandText += " NULL";
                    else
                        cmd.CommandText += " NOT NULL";
                    if (c.AUTO_INCREMENTO)
                        cmd.CommandText += " IDENTITY(1,1)";
                    cmd.ExecuteNonQuery();
                
                }
                // Registering last, inside the transaction, means a table reaches ZTABELAS only
                // once all its columns exist.
                cmd.CommandText = "INSERT INTO ZTABELAS (NOME,DESCRICAO,DATA_CRIACAO) VALUES(@NOME,@DESCRICAO,GETDATE()) ";
                cmd.Parameters.AddWithValue("@NOME",tabela.NOME);
                cmd.Parameters.AddWithValue("@DESCRICAO",tabela.DESCRICAO);
                cmd.ExecuteNonQuery();
                transaction.Commit();
                return true;
            }
            catch(Exception )
            {
                // Failures are reported only as false; the exception itself is not passed on.
                transaction.Rollback();
                return false;
            }
            finally
            {
                cmd.Dispose();  
                Desconectar();
            }
        }
           

        private void Criar_relacionamento()
        { }

        public DataSet GetTabelaDataSet(string selecao)
        {
            // Fill opens and closes its own connection from ConnectionString, so Conexao is unused
            // here and ConnectionString must already be set; the rows land in a DataTable named
            // tabela.
            SqlDataAdapter da = new SqlDataAdapter(selecao, ConnectionString);
            DataSet ds = new DataSet();
            try
            {
                da.Fill(ds, "tabela");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ds;
        }

        public tabela GetTabelaReader(string selecao)
        {
            tabela tabela = new tabela();
            try
            {
                comandos.Connection = Conexao;
                comandos.CommandText = selecao;
                Conectar();
                dados = comandos.ExecuteReader();
                // Only the first row is read, and each column whose upper-cased name is a property
                // of tabela is copied into it. NULL values give an empty ToString and are skipped,
                // leaving the defaults. Values are set as they are, so a column type that differs
                // from the property's makes SetValue throw.
                if (dados.Read())
                    for (int i = 0; i < dados.FieldCount; i++)
                        if (!string.IsNullOrEmpty(dados[i].ToString()) && tabela.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(dados.GetName(i).ToUpper())))
                            tabela.GetType().GetProperty(dados.GetName(i).ToUpper()).SetValue(tabela, dados[i], null);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                Desconectar();
            }
            return tabela;
        }

        public List<tabela> Get_alltabelas()
        {
            SqlDataReader retorno;
            List<tabela> L = new List<tabela>();
            try
            {
                comandos.Connection = Conexao;
                comandos.CommandText = "SELECT * FROM ZTABELAS ORDER BY NOME";
                Conectar();
                retorno = comandos.ExecuteReader();
                while(retorno.Read())
                {
                    tabela t = new tabela();
                    for(int i = 0; i < retorno.FieldCount; i++)
                    {
                        // Unlike GetTabelaReader, this loop does not upper-case names, so a column
                        // is copied only when it matches a property name exactly, case included.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (t.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i))))
                                t.GetType().GetProperty(retorno.GetName(i)).SetValue(t, retorno[i], null);
                    }
                    L.Add(t);
                }
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                Desconectar();
            }
            return L;
        }

        /// <summary>
        /// Passa os argumentos de uma chamada como "FUNCAO(1,'texto')" ao comando como parâmetros;
        /// devolve "FUNCAO(@P0,@P1)", ou "FUNCAO @P0,@P1" para um procedimento
        /// </summary>
        internal static string Chamada(SqlCommand comando, string chamada, bool procedimento = false)
        {
            int abre = chamada.IndexOf('(');
            if (abre < 0)
                return chamada;
            // Arguments span from after the first '(' to the last ')'; with no ')' after the '('
            // the length goes negative and Substring throws.
            string argumentos = chamada.Substring(abre + 1, chamada.LastIndexOf(')') - abre - 1);
            List<string> nomes = new List<string>();
            StringBuilder valor = new StringBuilder();
            // aspas is true inside a quoted literal; texto marks a quoted argument, so a quoted
            // 'NULL' stays the text NULL while a bare NULL becomes DBNull.
            bool aspas = false, texto = false;
            string nome = "";
            // The extra index past the end reads as a ',' that flushes the last argument; blank
            // argument text skips the loop, so F( ) becomes F().
            for (int i = 0; argumentos.Trim().Length > 0 && i <= argumentos.Length; i++)
            {
                char c = i < argumentos.Length ? argumentos[i] : ',';
                // Inside quotes a doubled quote appends one quote and skips the second, so 'it''s'
                // yields it's.
                if (c == '\'' && aspas && i + 1 < argumentos.Length && argumentos[i + 1] == '\'')
                    valor.Append(argumentos[++i]);
                else if (c == '\'')
                {
                    aspas = !aspas;
                    if (aspas)
                        valor.Clear();//o N de N'texto'
                    texto = true;
                }
                else if (c == '=' && !aspas && valor.ToString().StartsWith("@"))
                {
                    nome = valor + " = ";//argumento nomeado: @NOME = valor
                    valor.Clear();
                }
                else if (c == ',' && !aspas)
                {
                    // Trace for FUNCAO(1,'texto'): the ',' after 1 adds @P0 with "1", and the
                    // final flush adds @P1 with "texto", giving FUNCAO(@P0,@P1). Every value is
                    // added as a string.
                    nomes.Add(nome + "@P" + nomes.Count);
                    comando.Parameters.AddWithValue("@P" + (nomes.Count - 1), !texto && valor.ToString().ToUpper().Equals("NULL") ? (object)DBNull.Value : valor.ToString());
                    valor.Clear();
                    texto = false;
                    nome = "";
                }
                else if (aspas || !char.IsWhiteSpace(c))
                    valor.Append(c);
            }
            string lista = string.Join(",", nomes);
            // A procedure gets the list after a space instead of inside parentheses, e.g. PROC(@A
            // = 5) with procedimento true becomes PROC @A = @P0.
            return chamada.Substring(0, abre).Trim() + (procedimento ? " " + lista : "(" + lista + ")");
        }
    }
}
