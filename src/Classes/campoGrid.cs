/*
 * Reads and writes rows of tables that are described by metadata in ZTABELAS and ZCAMPOS, with
 * every column value held as text in a campos_dados instance. Get_Dados and Get_Campos list row
 * values or visible columns, and they call Get_Tipo_Campo once per entry to attach TIPO_CAMPO and
 * the data-type name. SalvarDados turns such a list into an INSERT or UPDATE. For ZTABELAS and
 * ZCAMPOS it also creates tables, adds columns, keys, unique constraints and log triggers, all
 * inside one transaction. SalvarArquivo and BuscaArquivo store and read binary files in ZARQUIVOS,
 * and ExcluirDados deletes a row along with any table or column it describes. Each method opens
 * its own Conexaobd, uses conString when it is not empty, and rethrows any failure as a plain
 * Exception that carries only the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Classes
{
    /// <summary>
    /// One column of one record, holding the column name, the value as text, and the type data read
    /// from ZCAMPOS and ZTIPOS_DADOS. The class also carries the data-access methods that produce
    /// and consume lists of these entries.
    /// </summary>
    public class campos_dados
    {
        int cod;
        string nome_campo;
        string valor;
        /// <summary>
        /// Null when ZCAMPOS has no row for this column, or when the stored value is DBNull.
        /// </summary>
        int? tipo_campo;
        /// <summary>
        /// Type name such as DECIMAL or FLOAT, which SalvarDados checks to convert number formats.
        /// Get_Tipo_Campo sets it to an empty string instead of null when nothing matches.
        /// </summary>
        string dbtipo;


        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }
        public string NOME_CAMPO
        {
            get { return nome_campo; }
            set { nome_campo = value; }
        }
        public string VALOR
        {
            get { return valor; }
            set { valor = value; }
        }
        public int? TIPO_CAMPO
        {
            get { return tipo_campo; }
            set { tipo_campo = value; }
        }

        public string DBTIPO
        {
            get { return dbtipo; }
            set { dbtipo = value; }
        }

        /// <summary>
        /// Looks up the column named by campo.NOME_CAMPO in the ZCAMPOS rows of the table called
        /// tabela and writes the result back into campo. The LEFT JOIN keeps a column with no
        /// DBTIPO in the result, and only the first matching row is read. It opens and closes its
        /// own connection, so callers that loop over many columns run one extra query per entry.
        /// </summary>
        private void Get_Tipo_Campo(string tabela, ref campos_dados campo, string conString = "")
        {
            Conexaobd c = new Conexaobd();
            SqlDataReader dr;
            SqlCommand cmd = new SqlCommand();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }
                cmd.Connection = c.Conexao;

                cmd.CommandText = @"SELECT TIPO_CAMPO,ZTIPOS_DADOS.NOME 
                FROM ZCAMPOS
                JOIN ZTABELAS ON ZCAMPOS.COD_TABELA= ZTABELAS.Cod
                LEFT JOIN ZTIPOS_DADOS ON ZCAMPOS.DBTIPO=ZTIPOS_DADOS.COD                
                WHERE ZTABELAS.Nome = @TABELA AND ZCAMPOS.NOME_CAMPO=@NOME_CAMPO ";
                // Null names are sent as empty strings, so AddWithValue never receives a null
                // value.
                cmd.Parameters.AddWithValue("@TABELA", tabela ?? "");
                cmd.Parameters.AddWithValue("@NOME_CAMPO", campo.NOME_CAMPO ?? "");
                c.Conectar();
                dr = cmd.ExecuteReader();
                bool achou = dr.Read();
                // When no row is found, TIPO_CAMPO becomes null; a DBNull or non-int value also
                // turns into null through the as cast.
                campo.TIPO_CAMPO = achou ? dr[0] as int? : null;
                // DBNull is not null, so a missing type name goes through ToString and becomes an
                // empty string.
                campo.DBTIPO = achou && dr[1] != null ? dr[1].ToString() : "";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs whether or not the query throws, so the connection is always released.
                c.Desconectar();
            }
        }
        /// <summary>
        /// Flattens a table into one entry per cell. Every row is read, or only the row whose COD
        /// equals cod when cod is above 0. For example, 2 rows of 3 columns yield 6 entries,
        /// grouped row by row in column order. Each entry also triggers Get_Tipo_Campo, which runs
        /// another query on a separate connection.
        /// </summary>
        public List<campos_dados> Get_Dados(string tabela, int cod, string conString = "")
        {
            Conexaobd c = new Conexaobd();
            SqlDataReader dr;
            SqlCommand cmd = new SqlCommand();
            List<campos_dados> l = new List<campos_dados>();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }
                cmd.Connection = c.Conexao;

                // The table name goes through tabela.Delimitar before it is placed in the text.
                // cod is an int, so the WHERE clause can only receive a number.
                cmd.CommandText = string.Format(@"SELECT * FROM {0} ", Classes.tabela.Delimitar(tabela));

                if (cod > 0)
                {
                    cmd.CommandText += string.Format(" WHERE COD = {0} ", cod);
                }

                c.Conectar();
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        campos_dados campo = new campos_dados();
                        // Names are upper-cased to match the COD and other upper-case comparisons
                        // in SalvarDados. DBNull values become empty strings through ToString.
                        campo.NOME_CAMPO = dr.GetName(i).ToUpper();
                        campo.VALOR = dr[i].ToString();
                        Get_Tipo_Campo(tabela, ref campo, conString);

                        l.Add(campo);
                    }
                }
                return l;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                c.Desconectar();
            }
        }
        /// <summary>
        /// Lists the visible columns (VISIVEL=1) of the named table in ORDEM order, each with its
        /// type data from Get_Tipo_Campo. VALOR is left null, which SalvarDados treats as empty.
        /// </summary>
        public List<campos_dados> Get_Campos(string tabela, string conString = "")
        {
            Conexaobd c = new Conexaobd();
            SqlDataReader dr;
            SqlCommand cmd = new SqlCommand();
            List<campos_dados> l = new List<campos_dados>();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }
                cmd.Connection = c.Conexao;

                cmd.CommandText = @"SELECT ZCAMPOS.NOME_CAMPO FROM ZCAMPOS, ZTABELAS  WHERE ZCAMPOS.COD_TABELA= ZTABELAS.Cod AND ZTABELAS.Nome = @TABELA AND ZCAMPOS.VISIVEL=1 ORDER BY ORDEM";
                cmd.Parameters.AddWithValue("@TABELA", tabela ?? "");
                c.Conectar();
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    campos_dados campo = new campos_dados();
                    campo.NOME_CAMPO = dr[0].ToString();
                    Get_Tipo_Campo(tabela, ref campo, conString);
                    l.Add(campo);
                }
                return l;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                c.Desconectar();
            }
        }
        /// <summary>
        /// Saves one record from a list of campos_dados and returns its COD. When the COD entry's
        /// value is empty, the record is inserted and the new identity is returned; otherwise the
        /// row with that COD is updated. Azure only removes the ON [PRIMARY] filegroup clause when
        /// a table is created.
        /// </summary>
        public int SalvarDados(List<campos_dados> dados, string tabela, int idUser, string conString, bool Azure = false)
        {
            int cod = 0;
            Conexaobd c = new Conexaobd();
            if (!String.IsNullOrEmpty(conString))
            {
                c.ConnectionString = conString;
            }
            string sql = "";
            string sql_values = "";
            // The list must hold exactly one entry named COD. With none, .VALOR throws a
            // NullReferenceException; with two, SingleOrDefault throws. Both happen before any
            // transaction begins.
            string codRegistro = dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("COD")).SingleOrDefault().VALOR;


            // Loaded before the transaction. Its CONTROLA_LOG flag decides whether ID_USER is
            // written on both the insert and update paths.
            tabela tab = new tabela().Get_tabelaByName(tabela, conString);

            c.Conectar();
            // Every statement below runs through cmd on this transaction, so data rows, DDL and
            // metadata inserts commit or roll back together.
            SqlTransaction trans = c.Conexao.BeginTransaction();
            SqlCommand cmd = new SqlCommand("", c.Conexao, trans);
            try
            {

                if (String.IsNullOrEmpty(codRegistro))
                {
                    if (tab.CONTROLA_LOG)
                    {
                        // ID_USER comes first when logging is on; the log trigger reads it from
                        // INSERTED and DELETED to name the user.
                        sql = "ID_USER,";
                        sql_values = "'" + idUser + "',";
                    }
                    foreach (campos_dados d in dados)
                    {
                        // COD is skipped because it is an identity. Empty values are left out of
                        // the INSERT, so those columns take their default or NULL.
                        if (!d.NOME_CAMPO.ToUpper().Equals("COD") && !String.IsNullOrEmpty(d.VALOR))
                        {
                            sql += Classes.tabela.Delimitar(d.NOME_CAMPO) + ",";
                            // Decimal values are expected in comma-decimal form: dots are dropped
                            // as thousand separators and the comma becomes the decimal point. For
                            // example, 1.234,56 becomes '1234.56'. DBTIPO must not be null here,
                            // which holds for entries built by Get_Tipo_Campo.
                            if (d.DBTIPO.ToUpper().Equals("DECIMAL") || d.DBTIPO.ToUpper().Equals("FLOAT"))
                            {
                                sql_values += "'" + d.VALOR.Replace(".", "").Replace(",", ".").Replace("'", "''") + "',";
                            }
                            else if (d.VALOR.Contains("'"))
                            {
                                // Doubling single quotes keeps the value inside its literal, so
                                // d'agua becomes 'd''agua'.
                                sql_values += "'" + d.VALOR.Replace("'", "''") + "',";
                            }
                            else
                            {
                                // Every value, numeric or not, goes in as a quoted literal, and
                                // SQL Server converts it to the column type.
                                sql_values += "'" + d.VALOR + "',";
                            }

                        }


                    }
                    // Drops the trailing comma from both lists. If nothing was added, Remove(-1)
                    // throws and the transaction is rolled back.
                    sql = sql.Remove(sql.Length - 1);
                    sql_values = sql_values.Remove(sql_values.Length - 1);

                    // SCOPE_IDENTITY in the same batch returns the identity created by this
                    // INSERT; Convert.ToInt32 turns its decimal result into an int.
                    cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2}) SELECT SCOPE_IDENTITY()", Classes.tabela.Delimitar(tabela), sql, sql_values);
                    cod = Convert.ToInt32(cmd.ExecuteScalar());

                    // A new ZTABELAS row also creates the physical table, named by its upper-cased
                    // NOME value. The table gets an identity COD primary key named PK_ followed by
                    // that name, and placeholder {1} adds the filegroup clause twice unless Azure
                    // is set.
                    if (tabela.ToUpper().Equals("ZTABELAS"))
                    {
                        string Nometabela = dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("NOME")).SingleOrDefault().VALOR;

                        cmd.CommandText = string.Format(@"CREATE TABLE {0} 
                                                               (COD INT IDENTITY (1, 1) NOT NULL,
                                                                CONSTRAINT {2} PRIMARY KEY CLUSTERED 
                                                                ( [COD] ASC )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, 
                                                                IGNORE_DUP_KEY  = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) {1}
                                                                ) {1}", Classes.tabela.Delimitar(Nometabela.ToUpper()), Azure ? "" : "ON[PRIMARY]", Classes.tabela.Delimitar("PK_" + Nometabela.ToUpper()));
                        cmd.ExecuteNonQuery();

                        // Every new table gets a first form tab called Geral with ORDEM 1, then a
                        // ZCAMPOS row for COD placed on that tab. That row is inserted directly,
                        // so it does not reach the ZCAMPOS branch below.
                        cmd.CommandText = string.Format(@"INSERT INTO ZFICHA_TAB_CAMPOS (COD_TABELA,NOME,ORDEM)
                                                                VALUES ({0},'Geral', 1) SELECT SCOPE_IDENTITY()", cod);
                        int ficha = Convert.ToInt32(cmd.ExecuteScalar());

                        cmd.CommandText = string.Format(@"INSERT INTO ZCAMPOS 
                                                (NOME_CAMPO,COD_TABELA,TIPO_CAMPO,TAMANHO_CAMPO,ORDEM,EDITAVEL,
                                                NOME_CAPTION,VISIVEL,OBRIGATORIO,FICHA)
                                                VALUES('COD',{0},1,50,1,0,'COD',1,1,{1})", cod, ficha);
                        cmd.ExecuteNonQuery();
                    }
                    else if (tabela.ToUpper().Equals("ZCAMPOS"))
                    {
                        // A new ZCAMPOS row adds a real column. NOME_CAMPO, DBTAMANHO, DBTIPO,
                        // TABELA_REL, CHAVE_UNICA and COD_TABELA must each appear exactly once in
                        // the list. The TryParse calls leave 0 or false for empty or unparsable
                        // text.
                        string nomecampo = dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("NOME_CAMPO")).SingleOrDefault().VALOR.ToUpper();
                        string dbtamanho = dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("DBTAMANHO")).SingleOrDefault().VALOR.ToUpper();
                        int dbtipo = 0;
                        int.TryParse(dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("DBTIPO")).SingleOrDefault().VALOR, out dbtipo);
                        int codrel = 0;
                        int.TryParse(dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("TABELA_REL")).SingleOrDefault().VALOR, out codrel);
                        bool chaveunica = false;
                        bool.TryParse(dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("CHAVE_UNICA")).SingleOrDefault().VALOR, out chaveunica);

                        string tipo_dado = new Tipos_dados().Get_TipoDado(dbtipo, conString).NOME;

                        if (!String.IsNullOrEmpty(dbtamanho))
                        {
                            // Appends the size to the type name. MAX is kept as it is, and any
                            // other text is split on commas and each part is parsed as an int. For
                            // example, DECIMAL with 18,2 becomes DECIMAL(18,2), while a part such
                            // as abc throws FormatException and everything rolls back.
                            tipo_dado += string.Format("({0})", dbtamanho == "MAX" ? dbtamanho : string.Join(",", dbtamanho.Split(',').Select(int.Parse)));
                        }
                        int codtb = 0;
                        int.TryParse(dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("COD_TABELA")).SingleOrDefault().VALOR, out codtb);
                        string nometabela = new tabela().Get_tabelaByCod(codtb, conString).NOME.ToUpper();

                        // The new column is always nullable, so rows that already exist need no
                        // value.
                        cmd.CommandText = string.Format("ALTER TABLE {0} ADD {1} {2} NULL", Classes.tabela.Delimitar(nometabela), Classes.tabela.Delimitar(nomecampo), tipo_dado);
                        cmd.ExecuteNonQuery();

                        if (codrel > 0)
                        {
                            tabela tabrel = new tabela().Get_tabelaByCod(codrel, conString);
                            // The foreign key is built on the shared cmd, so it joins the same
                            // transaction.
                            new relacionamento().AddRelacionamento(ref cmd, nometabela, tabrel.NOME, nomecampo);
                        }
                        if (chaveunica)
                        {
                            new relacionamento().AddConstraintUnique(ref cmd, nometabela, nomecampo);
                        }
                    }
                }
                else
                {
                    if (tab.CONTROLA_LOG)
                    {
                        // On update, ID_USER is set from idUser. The loop skips any ID_USER entry
                        // in the list, so the column is never assigned twice.
                        sql = "ID_USER='" + idUser + "',";
                    }
                    foreach (campos_dados d in dados)
                    {
                        if (!d.NOME_CAMPO.ToUpper().Equals("COD") && !d.NOME_CAMPO.ToUpper().Equals("ID_USER"))
                        {
                            sql += Classes.tabela.Delimitar(d.NOME_CAMPO) + "= ";
                            if (String.IsNullOrEmpty(d.VALOR))
                            {
                                // Unlike the insert path, an empty value here writes NULL and
                                // clears the column.
                                sql += "NULL,";
                            }
                            else if (d.DBTIPO.ToUpper().Equals("DECIMAL") || d.DBTIPO.ToUpper().Equals("FLOAT"))
                            {
                                sql += "'" + d.VALOR.Replace(".", "").Replace(",", ".").Replace("'", "''") + "',";
                            }
                            else if (d.VALOR.Contains("'"))
                            {
                                sql += "'" + d.VALOR.Replace("'", "''") + "',";
                            }
                            else
                            {
                                sql += "'" + d.VALOR + "',";
                            }
                        }


                    }
                    sql = sql.Remove(sql.Length - 1);
                    // int.Parse is used here, so a COD that is not numeric throws and the
                    // transaction is rolled back.
                    cmd.CommandText = string.Format("UPDATE {0} SET {1} WHERE COD ={2}", Classes.tabela.Delimitar(tabela), sql, int.Parse(codRegistro));
                    cmd.ExecuteNonQuery();

                    if (tabela.ToUpper().Equals("ZCAMPOS"))
                    {
                        //remove foreing
                        int codtb = 0;
                        int.TryParse(dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("COD_TABELA")).SingleOrDefault().VALOR, out codtb);
                        string nometabela = new tabela().Get_tabelaByCod(codtb, conString).NOME.ToUpper();

                        bool chaveunica = false;
                        bool.TryParse(dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("CHAVE_UNICA")).SingleOrDefault().VALOR, out chaveunica);

                        string NomeCampo = dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("NOME_CAMPO")).SingleOrDefault().VALOR.ToUpper();

                        int codrel = 0;
                        int.TryParse(dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("TABELA_REL")).SingleOrDefault().VALOR, out codrel);

                        relacionamento rel = new relacionamento();
                        if (codrel > 0)
                        {
                            tabela tabrel = new tabela().Get_tabelaByCod(codrel, conString);

                            rel.AddRelacionamento(ref cmd, nometabela, tabrel.NOME, NomeCampo);

                        }
                        else
                        {
                            // With no related table, the catalog views are searched for a foreign
                            // key on this column, and that key is dropped if one is found.
                            cmd.CommandText = @"SELECT F.NAME
                                                    FROM SYS.FOREIGN_KEYS AS F
                                                    INNER JOIN SYS.FOREIGN_KEY_COLUMNS AS FC
                                                    ON F.OBJECT_ID = FC.CONSTRAINT_OBJECT_ID 
                                                    WHERE OBJECT_NAME(F.PARENT_OBJECT_ID) =@TABELA_FK 
                                                    AND COL_NAME(FC.PARENT_OBJECT_ID,FC.PARENT_COLUMN_ID) =@CAMPO_FK";
                            cmd.Parameters.AddWithValue("@TABELA_FK", nometabela ?? "");
                            cmd.Parameters.AddWithValue("@CAMPO_FK", NomeCampo ?? "");

                            // ExecuteScalar returns null when no key exists, and the cast keeps it
                            // as null, which IsNullOrEmpty then skips.
                            string key = (string)cmd.ExecuteScalar();
                            // Clearing the parameters stops later statements on the shared cmd
                            // from carrying @TABELA_FK and @CAMPO_FK.
                            cmd.Parameters.Clear();
                            if (!String.IsNullOrEmpty(key))
                            {
                                rel.RemoveConstraint(ref cmd, key, nometabela);
                            }
                        }
                        if (chaveunica)
                        {
                            rel.AddConstraintUnique(ref cmd, nometabela, NomeCampo);
                        }
                        else
                        {
                            // The unique constraint name is built as UQ, the table, an underscore
                            // and the column, for example UQCLIENTES_CPF. RemoveConstraint is
                            // called with it whether or not it exists.
                            string key = string.Format("UQ{0}_{1}", nometabela, NomeCampo);
                            rel.RemoveConstraint(ref cmd, key, nometabela);
                        }
                    }

                    cod = int.Parse(codRegistro);
                }
                // Inserts and updates of ZTABELAS both align trigger LOG_ plus NOME with
                // CONTROLA_LOG. bool.TryParse accepts only true or false text, in any case, so a
                // value such as 1 is read as false and the trigger is dropped.
                if (tabela.ToUpper().Equals("ZTABELAS"))
                {
                    //ativa e desativa log insert,delete e update
                    bool controlalog = false;
                    bool.TryParse(dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("CONTROLA_LOG")).SingleOrDefault().VALOR, out controlalog);

                    string nometabela = dados.Where(d => d.NOME_CAMPO.ToUpper().Equals("NOME")).SingleOrDefault().VALOR;
                    string gatilho = Classes.tabela.Delimitar("LOG_" + nometabela);
                    if (controlalog)
                    {

                        // Placeholders: {0} is the delimited table; {1} is the ZTABELAS COD for
                        // the hidden ID_USER field row; {2} is the trigger name inside N''; {3} is
                        // the bare name for INFORMATION_SCHEMA; {4} is the delimited name inside
                        // the dynamic SQL; {5} is the name inside a literal nested one level
                        // deeper. CREATE TRIGGER must start its own batch, hence sp_executesql.
                        // The trigger writes one ZLOG_BANCO row per statement, with XML snapshots
                        // of INSERTED and DELETED.
                        string triggerSql = @"IF NOT EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'{2}'))
                                                  BEGIN
                                                    IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS C 
                                                        WHERE TABLE_NAME = '{3}' AND COLUMN_NAME = 'ID_USER')
                                                        BEGIN
                                                            ALTER TABLE {0} ADD ID_USER INT NULL
                                                            
                                                            INSERT INTO ZCAMPOS (NOME_CAMPO,COD_TABELA,TIPO_CAMPO,TAMANHO_CAMPO,ORDEM,EDITAVEL,NOME_CAPTION,VISIVEL,OBRIGATORIO)
                                                                                VALUES('ID_USER',{1},1,50,0,0,'USUARIO',0,0)    
                                                            
                                                        END   
                                                    EXEC sp_executesql @statement = N'
                                                    CREATE TRIGGER {2} ON {4}
                                                    AFTER INSERT,UPDATE,DELETE
                                                    AS
                                                    Declare
                                                    @USUARIO INT,
                                                    @NOMEUSER	VARCHAR(50),
                                                    @ACESSO INT,
                                                    @OPERACAO VARCHAR(20),
                                                    @TABELA	VARCHAR(30),
                                                    @VALOR_ANTERIO VARCHAR(1200),
                                                    @VALOR_NOVO VARCHAR(1200),
                                                    @INSERT BIT,
                                                    @DELETE BIT
                                                    Begin
	                                                    SET @TABELA = ''{5}''
	 
	                                                    SELECT @INSERT= CASE WHEN EXISTS(SELECT COD FROM INSERTED) THEN 1 ELSE 0 END 
	                                                    SELECT @DELETE= CASE WHEN EXISTS(SELECT COD FROM DELETED) THEN 1 ELSE 0 END 
	
	                                                    --GRAVA NOVO VALOR
	                                                    IF( @INSERT=1 )
	                                                    BEGIN
		                                                    SELECT @USUARIO = ID_USER FROM  INSERTED
		                                                    SELECT @VALOR_NOVO=  (SELECT * FROM INSERTED FOR XML RAW (''A''))		
	                                                    END
	                                                    --GRAVA VALOR ANTERIOR
	                                                    IF( @DELETE=1 )
	                                                    BEGIN
		                                                    SELECT @USUARIO = ID_USER FROM  DELETED
		                                                    SELECT @VALOR_ANTERIO=  (SELECT * FROM DELETED FOR XML RAW (''A''))		
	                                                    END
	                                                    IF( @INSERT=1 AND @DELETE=0 )	
		                                                    SET @OPERACAO = ''INSERTE''
	                                                    IF( @INSERT=1 AND @DELETE=1 )	
		                                                    SET @OPERACAO = ''ALTERAÇÃO''
	                                                    IF( @INSERT=0 AND @DELETE=1 )	
		                                                    SET @OPERACAO = ''DELETE''
	                                                    IF(@USUARIO IS NOT NULL)
	                                                    BEGIN 
		                                                    SET @ACESSO = (SELECT  TOP 1 COD FROM ZLOG_ACESSO WHERE USUARIO = @USUARIO AND DATA = CONVERT(date, GETDATE())  ORDER BY DATA DESC,HORA DESC)
		                                                    SET @NOMEUSER = (SELECT USUARIO FROM ZUSUARIOS WHERE COD = @USUARIO ) 	
	                                                    END
	                                                    --GRAVA VALORES
	                                                    INSERT INTO ZLOG_BANCO (LOG_ACESSO,DATA,HORA,USUARIO,OPERACAO, VALOR_ANTERIOR, VALOR_ATUAL,TABELA) 
	                                                    VALUES(@ACESSO,CONVERT(date, GETDATE()),CONVERT(TIME,GETDATE(),108),@NOMEUSER,@OPERACAO,@VALOR_ANTERIO, @VALOR_NOVO,@TABELA)
                                                    END
                                                    '
                                                END";
                        // Quotes are doubled once for each literal level the value sits in. For
                        // example, A'B becomes A''B for {3}, and A''''B for {5}, which reads back
                        // as 'A''B' once the dynamic SQL runs.
                        cmd.CommandText = string.Format(triggerSql, Classes.tabela.Delimitar(nometabela), cod, gatilho.Replace("'", "''"),
                            nometabela.Replace("'", "''"), Classes.tabela.Delimitar(nometabela).Replace("'", "''"), nometabela.Replace("'", "''''"));
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // The trigger is dropped only if it exists, so turning logging off for a
                        // table that never had it still succeeds.
                        cmd.CommandText = string.Format(@"IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'{1}'))
                                                        DROP TRIGGER {0}", gatilho, gatilho.Replace("'", "''"));
                        cmd.ExecuteNonQuery();
                    }

                }
                // Reached only after every DML and DDL statement above has succeeded, so a partial
                // schema change is never kept.
                trans.Commit();

                return cod;
            }
            catch (Exception ex)
            {
                // The rollback also undoes CREATE TABLE and ALTER TABLE, since they ran in the
                // transaction. The new Exception keeps only the message and loses the original
                // type and stack trace.
                trans.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Dispose();
                c.Desconectar();
            }
        }
        /// <summary>
        /// Inserts one file with parameterized values and returns its new COD from SCOPE_IDENTITY.
        /// The single statement runs inside a transaction that is committed or rolled back.
        /// </summary>
        public int SalvarArquivo(string nome, string tipo, decimal tamanho, DateTime Data, byte[] imageBytes, string conString)
        {
            int cod = 0;
            Conexaobd c = new Conexaobd();
            if (!String.IsNullOrEmpty(conString))
            {
                c.ConnectionString = conString;
            }
            c.Conectar();
            SqlTransaction trans = c.Conexao.BeginTransaction();
            SqlCommand cmd = new SqlCommand("", c.Conexao, trans);
            try
            {
                cmd.CommandText = "INSERT INTO ZARQUIVOS (NOME,TIPO,TAMANHO,DATAUPLOAD,ARQUIVO) VALUES (@NOME,@TIPO,@TAMANHO,@DATAUPLOAD,@ARQUIVO) SELECT SCOPE_IDENTITY()";

                cmd.Parameters.AddWithValue("@NOME", nome);
                cmd.Parameters.AddWithValue("@TIPO", tipo);
                cmd.Parameters.AddWithValue("@TAMANHO", tamanho);
                cmd.Parameters.AddWithValue("@DATAUPLOAD", Data);
                cmd.Parameters.AddWithValue("@ARQUIVO", imageBytes);

                cod = Convert.ToInt32(cmd.ExecuteScalar());

                trans.Commit();

                return cod;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Dispose();
                c.Desconectar();
            }
        }
        /// <summary>
        /// Returns the ARQUIVO bytes of the ZARQUIVOS row whose COD equals id, or null when no row
        /// matches. id is sent as a string and SQL Server converts it for the comparison. A NULL
        /// ARQUIVO fails the byte[] cast with an InvalidCastException.
        /// </summary>
        public byte[] BuscaArquivo(string id, string conString)
        {
            byte[] imageBytes=null;
            Conexaobd c = new Conexaobd();
            SqlDataReader dr;
            SqlCommand cmd = new SqlCommand();
            try
            {
                if (!String.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }
                cmd.Connection = c.Conexao;

                cmd.CommandText = @"SELECT ARQUIVO FROM ZARQUIVOS WHERE COD=@COD";
                cmd.Parameters.AddWithValue("@COD", id ?? "");
                
                c.Conectar();
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {

                     imageBytes = (byte[])dr[0];
                    
                }
                return imageBytes;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                c.Desconectar();
            }
        }
        /// <summary>
        /// Deletes the row with COD equal to cod from tabela, all in one transaction. For ZTABELAS,
        /// it first drops the physical table and removes its ZCAMPOS and ZFICHA_TAB_CAMPOS rows.
        /// For ZCAMPOS, it first drops the physical column. Names are read before the metadata row
        /// is deleted, because that row is what supplies them.
        /// </summary>
        public void ExcluirDados(string conString, int cod, string tabela)
        {
            Conexaobd cn = new Conexaobd();
            if (!String.IsNullOrEmpty(conString))
            {
                cn.ConnectionString = conString;
            }
            cn.Conectar();
            SqlTransaction trans = cn.Conexao.BeginTransaction();
            SqlCommand cmd = new SqlCommand("", cn.Conexao, trans);
            try
            {
                if (tabela.ToUpper().Equals("ZTABELAS"))
                {
                    cmd.CommandText = string.Format("SELECT NOME FROM ZTABELAS WHERE COD = {0}", cod);
                    // When no ZTABELAS row has this COD, ExecuteScalar returns null, ToString
                    // throws, and nothing is deleted.
                    string nometabela = cmd.ExecuteScalar().ToString();
                    cmd.CommandText = string.Format("DROP TABLE {0} ", Classes.tabela.Delimitar(nometabela));
                    cmd.ExecuteNonQuery();

                    //excluir campos
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE COD_TABELA = {1} ", "ZCAMPOS", cod);
                    cmd.ExecuteNonQuery();

                    //excluir fichas
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE COD_TABELA = {1} ", "ZFICHA_TAB_CAMPOS", cod);
                    cmd.ExecuteNonQuery();
                }
                else if (tabela.ToUpper().Equals("ZCAMPOS"))
                {
                    cmd.CommandText = string.Format("SELECT NOME_CAMPO FROM {0} WHERE COD = {1}", "ZCAMPOS", cod);
                    string nomecampo = cmd.ExecuteScalar().ToString();

                    cmd.CommandText = string.Format(@"SELECT TB.NOME FROM {0} AS TB,{1} AS C
                                                        WHERE C.COD = {2} AND TB.COD = C.COD_TABELA", "ZTABELAS", "ZCAMPOS", cod);
                    // The column's table is found by joining its COD_TABELA to ZTABELAS.
                    string tabelacampo = cmd.ExecuteScalar().ToString();

                    cmd.CommandText = string.Format("ALTER TABLE {0} DROP COLUMN {1}", Classes.tabela.Delimitar(tabelacampo), Classes.tabela.Delimitar(nomecampo));
                    cmd.ExecuteNonQuery();
                }

                //excluir da tabela
                if (cod > 0)
                {
                    // With cod at 0 or below, nothing is deleted from tabela itself, yet the
                    // ZTABELAS or ZCAMPOS steps above still run with that cod.
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE COD = {1} ", Classes.tabela.Delimitar(tabela), cod);
                    cmd.ExecuteNonQuery();
                }


                trans.Commit();

            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Dispose();
                cn.Desconectar();
            }
            
        }
    }
}
