/*
 * Reads and changes foreign key and unique constraints in SQL Server through its catalog views.
 * Get_ChaveEstrangeira, VerificaRel and VerificaConstraint each open their own Conexaobd, run a
 * parameterised catalog query and close the connection afterwards. The Add and Remove methods
 * instead take a command by reference. That command must already be bound to an open connection,
 * and to a transaction if one is used. They only set its text and execute it, so several schema
 * changes can share the caller's transaction. Their scripts test OBJECT_ID first, so an existing
 * constraint is not added again and a missing one is not dropped.
 */
using System;
using System.Linq;

namespace Classes
{
    public class relacionamento
    {
        private string chave_estrangeira;
        public string CHAVE_ESTRANGEIRA
        {
            get { return this.chave_estrangeira; }
            set { this.chave_estrangeira = value; }
        }
        private string tabela;
        public string TABELA
        {
            get { return this.tabela; }
            set { this.tabela = value; }
        }
        private string coluna;
        public string COLUNA
        {
            get { return this.coluna; }
            set { this.coluna = value; }
        }
        private string tabela_referencia;
        public string TABELA_REFERENCIA
        {
            get { return this.tabela_referencia; }
            set { this.tabela_referencia = value; }
        }
        private string coluna_referencia;
        public string COLUNA_REFERENCIA
        {
            get { return this.coluna_referencia; }
            set { this.coluna_referencia = value; }
        }
        
        /// <summary>
        /// Returns the foreign key from tabela to tbReferencia, or null when there is none. Only
        /// the first row read is used. With a composite key or several keys between the same two
        /// tables, every row has the same TABELA, so the ORDER BY does not decide which row that
        /// is.
        /// </summary>
        public relacionamento Get_ChaveEstrangeira(string tabela, string tbReferencia, string conString)
        {
            System.Data.SqlClient.SqlDataReader retorno;
            Classes.Conexaobd conFunc = new Conexaobd();
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            relacionamento rel = null;
            try
            {
                comando.Connection = conFunc.Conexao;
                comando.CommandText = @"SELECT F.NAME AS CHAVE_ESTRANGEIRA,
                                        OBJECT_NAME(F.PARENT_OBJECT_ID) AS TABELA,
                                        COL_NAME(FC.PARENT_OBJECT_ID,
                                        FC.PARENT_COLUMN_ID) AS COLUNA,
                                        OBJECT_NAME (F.REFERENCED_OBJECT_ID) AS TABELA_REFERENCIA,
                                        COL_NAME(FC.REFERENCED_OBJECT_ID,
                                        FC.REFERENCED_COLUMN_ID) AS COLUNA_REFERENCIA
                                        FROM SYS.FOREIGN_KEYS AS F
                                        INNER JOIN SYS.FOREIGN_KEY_COLUMNS AS FC
                                        ON F.OBJECT_ID = FC.CONSTRAINT_OBJECT_ID 
                                        WHERE OBJECT_NAME(F.PARENT_OBJECT_ID) = @tabela
                                        AND OBJECT_NAME (F.REFERENCED_OBJECT_ID) = @tbReferencia
                                        ORDER BY TABELA";
                comando.Parameters.AddWithValue("@tabela", tabela ?? string.Empty);
                comando.Parameters.AddWithValue("@tbReferencia", tbReferencia ?? string.Empty);
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }
                conFunc.Conectar();
                retorno = comando.ExecuteReader();

                if (retorno.Read())
                {
                    rel = new relacionamento();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && rel.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))//a Classe Contem o campo trazido na consulta
                        {
                            rel.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(rel, retorno[i], null);//Coloca o valor no Campo correspondente
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                conFunc.Desconectar();
            }
            return rel;
        }

        /// <summary>
        /// Returns true when a foreign key named chave exists. ExecuteScalar returns 1 for a match
        /// and null otherwise, and Convert.ToBoolean(null) gives false.
        /// </summary>
        public bool VerificaRel(string chave, string conString)
        {
            Classes.Conexaobd conFunc = new Conexaobd();
            bool retorno;
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            try
            {
                comando.Connection = conFunc.Conexao;
                comando.CommandText = @"SELECT 1
                                        FROM SYS.FOREIGN_KEYS AS F
                                        INNER JOIN SYS.FOREIGN_KEY_COLUMNS AS FC
                                        ON F.OBJECT_ID = FC.CONSTRAINT_OBJECT_ID 
                                        WHERE F.NAME = @chave";
                comando.Parameters.AddWithValue("@chave", chave ?? string.Empty);
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }
                conFunc.Conectar();
                retorno = Convert.ToBoolean(comando.ExecuteScalar());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                conFunc.Desconectar();
            }
            return retorno;
        }
        /// <summary>
        /// Adds a foreign key from campo in tabela to the COD column of tabelaRel, named
        /// FK_&lt;tabela&gt;_&lt;tabelaRel&gt;_&lt;campo&gt; from the trimmed parts. For example,
        /// PEDIDO, CLIENTE and COD_CLIENTE give FK_PEDIDO_CLIENTE_COD_CLIENTE.
        /// </summary>
        public void AddRelacionamento(ref System.Data.SqlClient.SqlCommand comandos, string tabela, string tabelaRel, string campo)
        {
            try
            {
                string chaveEstrangeira = Classes.tabela.Delimitar(string.Format("FK_{0}_{1}_{2}", tabela.Trim(), tabelaRel.Trim(), campo.Trim()));//fk_origem_destino_campo
                // Placeholder {4} is the delimited name with single quotes doubled, so it fits
                // inside the N'...' literal given to OBJECT_ID. The IF covers only the ADD
                // statement; the CHECK CONSTRAINT statement after it runs every time. WITH CHECK
                // makes the add fail if existing rows already break the reference.
                string script = @"IF OBJECT_ID(N'{4}') IS NULL
                               ALTER TABLE {0}  WITH CHECK ADD CONSTRAINT {3} FOREIGN KEY({2})
                               REFERENCES {1} (COD)                                            
                               ALTER TABLE {0} CHECK CONSTRAINT {3}";

                comandos.CommandText = string.Format(script, Classes.tabela.Delimitar(tabela), Classes.tabela.Delimitar(tabelaRel), Classes.tabela.Delimitar(campo),
                    chaveEstrangeira, chaveEstrangeira.Replace("'", "''"));
                comandos.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns true when SYS.OBJECTS has an object named chave whose parent is tabela. This
        /// covers every kind of constraint as well as triggers, not only unique keys.
        /// </summary>
        public bool VerificaConstraint(string chave,string tabela, string conString)
        {
            Classes.Conexaobd conFunc = new Conexaobd();
            bool retorno;
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            try
            {
                comando.Connection = conFunc.Conexao;
                comando.CommandText = @"SELECT 1
                                                    FROM SYS.OBJECTS
                                                    WHERE  OBJECT_NAME(PARENT_OBJECT_ID) = @tabela
                                                    AND OBJECT_NAME(OBJECT_ID) = @chave";
                comando.Parameters.AddWithValue("@tabela", tabela ?? string.Empty);
                comando.Parameters.AddWithValue("@chave", chave ?? string.Empty);
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }
                conFunc.Conectar();
                retorno = Convert.ToBoolean(comando.ExecuteScalar());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                conFunc.Desconectar();
            }
            return retorno;
        }
        /// <summary>
        /// Names the constraint UQ&lt;tabela&gt;_&lt;campo&gt;, without an underscore after UQ and
        /// without trimming. For example, CLIENTE and CPF give UQCLIENTE_CPF, the exact name
        /// RemoveConstraint must later be given.
        /// </summary>
        public void AddConstraintUnique(ref System.Data.SqlClient.SqlCommand comandos, string tabela, string campo)
        {
            try
            {
                string chaveUnica = Classes.tabela.Delimitar(string.Format("UQ{0}_{1}", tabela,campo));
                // Here the IF guards the single ALTER, so nothing runs when the name is already
                // taken. The add fails if campo already holds duplicate values.
                string script = @" IF OBJECT_ID(N'{3}') IS NULL
                                ALTER TABLE {0} ADD CONSTRAINT {1} UNIQUE ({2})";

                comandos.CommandText = string.Format(script, Classes.tabela.Delimitar(tabela), chaveUnica, Classes.tabela.Delimitar(campo), chaveUnica.Replace("'", "''"));
                comandos.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Drops constraint chave from tabela when an object of that name exists. The OBJECT_ID
        /// test looks up the name alone, without checking which table owns it.
        /// </summary>
        public void RemoveConstraint(ref System.Data.SqlClient.SqlCommand comandos,string chave, string tabela)
        {
            try
            {
                string script = string.Format(@"IF OBJECT_ID(N'{2}') IS NOT NULL
                                            ALTER TABLE {0} DROP CONSTRAINT {1}", Classes.tabela.Delimitar(tabela), Classes.tabela.Delimitar(chave), Classes.tabela.Delimitar(chave).Replace("'", "''"));
                comandos.CommandText = script;
                comandos.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

    }
}
