/*
 * Loads report definitions and their related rows from database tables and views into plain
 * objects. Each loader creates its own Conexaobd and swaps in the connection string only when one
 * is passed. Most loaders build a SELECT text and copy each column into the public property whose
 * name equals the upper-cased column name. RelatorioCuston and RelatorioRPT fill a child list for
 * each report row through a second loader. TagValores first reads its tag list and then reads a
 * view to set each tag's VALOR. Every loader disconnects in a finally block and rethrows any
 * failure as a plain Exception that carries only the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace Classes
{
    /// <summary>
    /// Describes one custom report row of ZRELATORIOS. The upper-case property names are the
    /// mapping contract, so a property renamed away from its column name silently stops receiving
    /// that column.
    /// </summary>
    public class RelatorioCuston
    {
        private int cod;
        private string descricao;
        private string visao;
        private string relatorio;
        /// <summary>
        /// The column mapping does not set this. Get_allRelatorios fills it from ZCAMPOS_RELATORIO
        /// using COD, and an instance built any other way leaves it null.
        /// </summary>
        private List<CamposRelatorio> campos;

        public List<CamposRelatorio> CAMPOS
        {
            get { return campos; }
            set { campos = value; }
        }

        public string DESCRICAO
        {
            get { return descricao; }
            set { descricao = value; }
        }
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }
        public string VISAO
        {
            get { return visao; }
            set { visao = value; }
        }
        public string RELATORIO
        {
            get { return relatorio; }
            set { relatorio = value; }
        }

        /// <summary>
        /// Returns every ZRELATORIOS row that passes the optional condicao, ordered by COD, each
        /// with its CAMPOS list loaded. An empty conString keeps whatever connection string
        /// Conexaobd already holds. With no rows the result is an empty list, not null.
        /// </summary>
        public List<RelatorioCuston> Get_allRelatorios(string conString = "", string condicao = "")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<RelatorioCuston> ret = new List<RelatorioCuston>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                { Conexao.ConnectionString = conString; }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = "SELECT * FROM ZRELATORIOS ";

                // condicao is pasted verbatim after WHERE and must be a complete SQL predicate.
                // For example, "COD = 5" gives SELECT * FROM ZRELATORIOS  WHERE COD = 5 ORDER BY
                // COD.
                if (!string.IsNullOrEmpty(condicao))
                { cmd.CommandText += string.Format(" WHERE {0}", condicao); }

                // ORDER BY is appended last so that it follows the WHERE clause when one was
                // added.
                cmd.CommandText +=" ORDER BY COD";

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    RelatorioCuston Relatorio = new RelatorioCuston();

                    // The column name is upper-cased and compared exactly with each public
                    // property name, so a column cod_relatorio lands in COD_RELATORIO. A value
                    // whose ToString is empty, such as DBNull or an empty string, is skipped, and
                    // the property keeps its default of 0 or null. SetValue receives the raw
                    // reader value, so the column type must match the property type; otherwise
                    // reflection throws and the whole load fails.
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Relatorio.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper())))    { Relatorio.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Relatorio, retorno[i], null); }
                    }

                    // Runs a separate query for each report row, using its own connection object,
                    // while this reader is still open. A report whose COD column was null queries
                    // with 0.
                    Relatorio.CAMPOS = new CamposRelatorio().Get_CamposRelatorio(Relatorio.COD, conString);
                    ret.Add(Relatorio);
                }
            }
            catch (Exception Ex)
            {
                // The original exception type and stack trace are not kept. Callers see a plain
                // Exception with the same message.
                throw new Exception(Ex.Message);
            }
            finally
            {
                // Runs after success or failure, including when Conectar itself threw.
                Conexao.Desconectar();
            }
            return ret;
        }

        /// <summary>
        /// Reads every row of the table or view named by visao into CamposRelatorio objects, using
        /// the same column-to-property mapping as the other loaders. The text goes directly after
        /// FROM, so it must be a valid source name. There is no ORDER BY, so rows come in whatever
        /// order the server returns.
        /// </summary>
        public List<CamposRelatorio> Get_CamposVisao(int mAuto, string visao, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<CamposRelatorio> ret = new List<CamposRelatorio>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    Conexao.ConnectionString = conString;
                }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = string.Format("SELECT * FROM {0} ",visao);

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    CamposRelatorio Campos = new CamposRelatorio();

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Campos.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper()))) { Campos.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Campos, retorno[i], null); }
                    }

                    ret.Add(Campos);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
            return ret;
        }
    }
    /// <summary>
    /// Describes one field of a custom report; COD_RELATORIO ties it to RelatorioCuston.COD.
    /// Objects built from a view by Get_CamposVisao only receive the properties whose names appear
    /// among that view's columns.
    /// </summary>
    public class CamposRelatorio
    {
        private int cod;
        private int cod_relatorio;
        private string campo_ta;
        private string campo;
        private string valor;

        public string VALOR
        {
            get { return valor; }
            set { valor = value; }
        }

        public string CAMPO
        {
            get { return campo; }
            set { campo = value; }
        }
        public string CAMPO_TA
        {
            get { return campo_ta; }
            set { campo_ta = value; }
        }
        public int COD_RELATORIO
        {
            get { return cod_relatorio; }
            set { cod_relatorio = value; }
        }
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        /// <summary>
        /// Returns the ZCAMPOS_RELATORIO rows whose COD_RELATORIO equals relatorio, in no set
        /// order. For relatorio 7 the query is SELECT * FROM ZCAMPOS_RELATORIO WHERE COD_RELATORIO
        /// = 7. An unknown code yields an empty list.
        /// </summary>
        public List<CamposRelatorio> Get_CamposRelatorio(int relatorio,string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<CamposRelatorio> ret = new List<CamposRelatorio>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    Conexao.ConnectionString = conString;
                }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = string.Format("SELECT * FROM ZCAMPOS_RELATORIO WHERE COD_RELATORIO = {0} ",relatorio);

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    CamposRelatorio Campos = new CamposRelatorio();

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Campos.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper()))) { Campos.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Campos, retorno[i], null); }
                    }

                    ret.Add(Campos);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
            return ret;
        }
    }
    /// <summary>
    /// Reads the same ZRELATORIOS table as RelatorioCuston but maps it onto a different set of
    /// property names. Each class picks up only the columns whose names it shares, and here the
    /// child list holds ParametroRPT objects.
    /// </summary>
    public class RelatorioRPT
    {
        private int cod;
        private string descricao;
        private string visaobd;
        private string arquivoRpt;
        private int menu;
        private List<ParametroRPT> parametros;


        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public string DESCRICAO
        {
            get { return descricao; }
            set { descricao = value; }
        }

        public string VISAOBD
        {
            get { return visaobd; }
            set { visaobd = value; }
        }

        public string ARQUIVORPT
        {
            get { return arquivoRpt; }
            set { arquivoRpt = value; }
        }

        public int MENU
        {
            get { return menu; }
            set { menu = value; }
        }

        public List<ParametroRPT> PARAMETROS
        {
            get { return parametros; }
            set { parametros = value; }
        }

        /// <summary>
        /// Returns the ZRELATORIOS rows that pass condicao, ordered by COD, each with PARAMETROS
        /// loaded. condicao is inserted after WHERE exactly as in
        /// RelatorioCuston.Get_allRelatorios.
        /// </summary>
        public List<RelatorioRPT> Get_RelatorioRPT(string conString = "", string condicao = "")
        { 
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<RelatorioRPT> ret = new List<RelatorioRPT>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                { Conexao.ConnectionString = conString; }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = "SELECT * FROM ZRELATORIOS ";

                if (!string.IsNullOrEmpty(condicao))
                { cmd.CommandText += string.Format(" WHERE {0}", condicao); }

                cmd.CommandText +=" ORDER BY COD";

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    RelatorioRPT Relatorio = new RelatorioRPT();

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Relatorio.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper())))    { Relatorio.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Relatorio, retorno[i], null); }
                    }

                    // Builds the child filter from the mapped COD. For COD 7, Get_ParametrosRPT
                    // runs SELECT * FROM ZPARAMETROS_RELATORIOS  WHERE RELATORIO = 7 ORDER BY
                    // ORDEM, on a separate connection object while this reader is still open.
                    Relatorio.PARAMETROS = new ParametroRPT().Get_ParametrosRPT(conString, string.Format("RELATORIO = {0}", Relatorio.COD));
                    ret.Add(Relatorio);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
            return ret;
        }

        /// <summary>
        /// Returns all rows of the table or view named by visaoBD. Unlike the list loaders, it
        /// copies every column as is, nulls included, with no name matching and no ordering.
        /// </summary>
        public DataSet GetDados(string ConString,string visaoBD)
        {
            Conexaobd Conexao = new Conexaobd();
            // SqlDataAdapter.Fill adds the rows to a table it creates inside this DataSet; with no
            // table mapping that table is named Table.
            DataSet ds = new DataSet("DataSet1");

            try
            {
                if (!string.IsNullOrEmpty(ConString))
                {
                    Conexao.ConnectionString = ConString;
                }

                Conexao.Conectar();

                SqlDataAdapter SqlDados = new SqlDataAdapter();
                SqlCommand cmd = new SqlCommand();

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = string.Format("SELECT * FROM {0}", visaoBD);

                SqlDados.SelectCommand = cmd;
                SqlDados.Fill(ds);
               
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }

            return ds;

        }

    }
    /// <summary>
    /// Describes one parameter of a RelatorioRPT. RELATORIO holds the owning report's COD, and
    /// ORDEM sets its position in the list returned by Get_ParametrosRPT.
    /// </summary>
    public class ParametroRPT
    {
        private int cod;
        private int relatorio;
        private string parametro;
        private string nomeParametro;
        private int tipobd;
        private int tipoTela;
        private int tamanho;
        private int tabela_rel;
        private int campo_rel;
        private string view_rel;
        private int ordem;
        private int mascara;
        private string filtro_relacao;
        private string valor;

        public string PARAMETRO
        {
            get { return parametro; }
            set { parametro = value; }
        }

        public string VALOR
        {
            get { return valor; }
            set { valor = value; }
        }

        public string FILTRO_RELACAO
        {
            get { return filtro_relacao; }
            set { filtro_relacao = value; }
        }

        public int MASCARA
        {
            get { return mascara; }
            set { mascara = value; }
        }

        public int ORDEM
        {
            get { return ordem; }
            set { ordem = value; }
        }

        public string VIEW_REL
        {
            get { return view_rel; }
            set { view_rel = value; }
        }

        public int CAMPO_REL
        {
            get { return campo_rel; }
            set { campo_rel = value; }
        }

        public int TABELA_REL
        {
            get { return tabela_rel; }
            set { tabela_rel = value; }
        }

        public int TAMANHO
        {
            get { return tamanho; }
            set { tamanho = value; }
        }


        public int TIPOTELA
        {
            get { return tipoTela; }
            set { tipoTela = value; }
        }

        public int TIPOBD
        {
            get { return tipobd; }
            set { tipobd = value; }
        }

        public string NOMEPARAMETRO
        {
            get { return nomeParametro; }
            set { nomeParametro = value; }
        }

        public int RELATORIO
        {
            get { return relatorio; }
            set { relatorio = value; }
        }

        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        /// <summary>
        /// Returns ZPARAMETROS_RELATORIOS rows that pass condicao, sorted by ORDEM; rows with equal
        /// ORDEM come in no defined order. RelatorioRPT.Get_RelatorioRPT calls it with a RELATORIO
        /// filter. With an empty condicao it returns the parameters of all reports.
        /// </summary>
        public List<ParametroRPT> Get_ParametrosRPT(string conString = "", string condicao = "")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<ParametroRPT> ret = new List<ParametroRPT>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                { Conexao.ConnectionString = conString; }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = "SELECT * FROM ZPARAMETROS_RELATORIOS ";

                if (!string.IsNullOrEmpty(condicao))
                { cmd.CommandText += string.Format(" WHERE {0}", condicao); }

                // Sorting by ORDEM rather than COD is what puts the parameters in their configured
                // sequence.
                cmd.CommandText +=" ORDER BY ORDEM";

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    ParametroRPT Parametro = new ParametroRPT();

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Parametro.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper())))    { Parametro.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Parametro, retorno[i], null); }
                    }                  
                    ret.Add(Parametro);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
            return ret;
        }
    }

    /// <summary>
    /// Describes a screen report from ZRELATORIOS_TELA together with the DESCRICAO of its ZVIEWS
    /// row. Neither loader in this class sets TAGVALORES or PARAMETROS, so both stay null after
    /// loading.
    /// </summary>
    public class RelatorioHtml
    {
        private int cod;
        private string nome;
        private int view_bd;
        private string nome_view;
        private string html;
        private tipo_relatorio tipo_rel;
        private int boleto;
        private List<TagValores> tagValores;
        private List<ParametroView> parametros;

        public List<ParametroView> PARAMETROS
        {
            get { return parametros; }
            set { parametros = value; }
        }

        public List<TagValores> TAGVALORES
        {
            get { return tagValores; }
            set { tagValores = value; }
        }

        public string HTML
        {
          get { return html; }
          set { html = value; }
        }


        public string NOME_VIEW
        {
            get { return nome_view; }
            set { nome_view = value; }
        }

        public int VIEW_BD
        {
            get { return view_bd; }
            set { view_bd = value; }
        }

        public string NOME
        {
            get { return nome; }
            set { nome = value; }
        }

        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public tipo_relatorio TIPO_REL
        {
            get { return tipo_rel; }
            set { tipo_rel = value; }
        }

        public int BOLETO
        {
            get { return boleto; }
            set { boleto = value; }
        }

        /// <summary>
        /// Returns screen reports joined to their view, ordered by COD. Because the join is an
        /// inner join, a report whose VIEW_BD has no matching ZVIEWS row is left out. The alias
        /// NOME_VIEW is what lets the view's DESCRICAO reach the NOME_VIEW property through the
        /// name mapping.
        /// </summary>
        public List<RelatorioHtml> GetRelatorios(string conString = "", string condicao = "")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<RelatorioHtml> ret = new List<RelatorioHtml>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                { Conexao.ConnectionString = conString; }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = @"SELECT R.*,V.DESCRICAO AS NOME_VIEW FROM ZRELATORIOS_TELA R
                                        JOIN ZVIEWS V ON V.COD=R.VIEW_BD";

                // condicao follows the join, so a column present in both tables, such as COD, must
                // be written as R.COD or V.COD. An unqualified name makes the server reject the
                // query as ambiguous.
                if (!string.IsNullOrEmpty(condicao))
                { cmd.CommandText += string.Format(" WHERE {0}", condicao); }

                cmd.CommandText += " ORDER BY COD";

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    RelatorioHtml Relatorio = new RelatorioHtml();

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Relatorio.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper()))) { Relatorio.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Relatorio, retorno[i], null); }
                    }

                    ret.Add(Relatorio);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
            return ret;
        }

        /// <summary>
        /// Returns only the screen reports linked through ZPERFIL_RELATORIOS to a profile that
        /// ZPERFIL_USUARIOS lists for codUser; for codUser 12 the subquery selects the PERFIL
        /// values of user 12. A report linked to two of the user's profiles matches two join rows
        /// and so appears twice in the list.
        /// </summary>
        public List<RelatorioHtml> GetRelatoriosUsuario(int codUser,string conString = "", string condicao = "")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<RelatorioHtml> ret = new List<RelatorioHtml>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                { Conexao.ConnectionString = conString; }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = string.Format(@"SELECT R.*,V.DESCRICAO AS NOME_VIEW FROM ZRELATORIOS_TELA R
                                        JOIN ZVIEWS V ON V.COD=R.VIEW_BD 
                                        JOIN ZPERFIL_RELATORIOS P ON P.RELATORIO = R.COD 
                                        AND P.PERFIL IN (SELECT ZU.PERFIL FROM ZPERFIL_USUARIOS ZU WHERE ZU.USUARIO={0})",codUser);

                // The profile test sits in the join's ON clause, so condicao still opens the WHERE
                // clause, and the same R. or V. qualification applies.
                if (!string.IsNullOrEmpty(condicao))
                { cmd.CommandText += string.Format(" WHERE {0}", condicao); }

                cmd.CommandText += " ORDER BY COD";

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    RelatorioHtml Relatorio = new RelatorioHtml();

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Relatorio.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper()))) { Relatorio.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Relatorio, retorno[i], null); }
                    }

                    ret.Add(Relatorio);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
            return ret;
        }
    }

    /// <summary>
    /// Pairs a TAG with the source column named in CAMPO. RELATORIO holds the screen report's COD,
    /// and GetValoresTags fills VALOR afterwards from the report's view.
    /// </summary>
    public class TagValores
    {
        private int cod;
        private int relatorio;
        private string tag;
        private string campo;
        private string valor;

        public string VALOR
        {
            get { return valor; }
            set { valor = value; }
        }

        public string TAG
        {
            get { return tag; }
            set { tag = value; }
        }

        public string CAMPO
        {
            get { return campo; }
            set { campo = value; }
        }

        public int RELATORIO
        {
            get { return relatorio; }
            set { relatorio = value; }
        }

        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        /// <summary>
        /// Loads the tags of report codRelatorio in ascending COD, then passes the whole list to
        /// GetValoresTags to set each VALOR from visao called with parametros. The tag reader is
        /// still open during that second query, which uses its own connection object. If the report
        /// has no tags, the view is still queried and an empty list comes back.
        /// </summary>
        public List<TagValores> GetTagsValores(int codRelatorio,string visao,string parametros, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<TagValores> ret = new List<TagValores>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                { Conexao.ConnectionString = conString; }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = string.Format(@"SELECT * FROM ZRELATORIOS_TAGS WHERE RELATORIO = {0} ", codRelatorio);
                cmd.CommandText += " ORDER BY COD";

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    TagValores Tag = new TagValores();

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Tag.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper())))   { Tag.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Tag, retorno[i], null); }
                    }
                    ret.Add(Tag);
                }

                GetValoresTags(ref ret, visao, parametros, conString);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
            return ret;
        }

        /// <summary>
        /// Updates the given tags in place. The list is never replaced; only the VALOR of matching
        /// tags changes. The source text is visao followed by parametros in parentheses: visao F
        /// with parametros 10,20 gives F(10,20). That text goes through Conexaobd.Chamada, and the
        /// result is placed after FROM.
        /// </summary>
        public void GetValoresTags(ref List<TagValores> ObjTags,string visao,string parametros="",string conString="")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                { Conexao.ConnectionString = conString; }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = string.Format(@"SELECT * FROM {0} ", Conexaobd.Chamada(cmd, visao + "(" + parametros + ")"));

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    // Compares column names with tag CAMPO values ignoring case, and sets VALOR on
                    // every tag with that CAMPO, so two tags sharing a CAMPO get the same text.
                    // Later rows overwrite earlier ones, so a tag ends with the value from the
                    // last row where its column was non-empty; empty or null values never
                    // overwrite. Tags whose CAMPO matches no column keep their previous VALOR. A
                    // tag with a null CAMPO makes ToUpper throw as soon as a non-empty column is
                    // tested.
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && ObjTags.Exists(cr => cr.CAMPO.ToUpper().Equals(retorno.GetName(i).ToUpper())))
                        { ObjTags.FindAll(cr => cr.CAMPO.ToUpper().Equals(retorno.GetName(i).ToUpper())).ForEach(cr => cr.VALOR = retorno[i].ToString()); }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
        }
    }

    /// <summary>
    /// Describes one input parameter of a view, read from ZPARAMETROS_VIEWS; VISAO holds the view's
    /// code. OBRIGATORIO needs a column whose reader value is already a bool, such as a SQL bit, or
    /// the mapping throws.
    /// </summary>
    public class ParametroView
    {
        private int cod;
        private int visao;
        private string parametro;
        private string nome_tela;
        private int tipoeb;
        private int tamanho;
        private int tabela_rel;
        private int campo_rel;
        private string filtro_relacao;
        private bool obrigatorio;
        private string valores;

        public string FILTRO_RELACAO
        {
            get { return filtro_relacao; }
            set { filtro_relacao = value; }
        }

        public int CAMPO_REL
        {
            get { return campo_rel; }
            set { campo_rel = value; }
        }

        public int TABELA_REL
        {
            get { return tabela_rel; }
            set { tabela_rel = value; }
        }

        public int TAMANHO
        {
            get { return tamanho; }
            set { tamanho = value; }
        }

        public int TIPOEB
        {
            get { return tipoeb; }
            set { tipoeb = value; }
        }

        public string NOME_TELA
        {
            get { return nome_tela; }
            set { nome_tela = value; }
        }

        public string PARAMETRO
        {
            get { return parametro; }
            set { parametro = value; }
        }

        public int VISAO
        {
            get { return visao; }
            set { visao = value; }
        }

        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public string VALORES
        {
            get { return valores; }
            set { valores = value; }
        }

        public bool OBRIGATORIO
        {
            get { return obrigatorio; }
            set { obrigatorio = value; }
        }

        /// <summary>
        /// Returns ZPARAMETROS_VIEWS rows that pass condicao, ordered by COD. condicao is inserted
        /// after WHERE unchanged, so VISAO = 3 returns the parameters whose VISAO is 3.
        /// </summary>
        public List<ParametroView> GetParametros(string conString = "", string condicao = "")
        {
            SqlDataReader retorno;
            Conexaobd Conexao = new Conexaobd();
            SqlCommand cmd = new SqlCommand();

            List<ParametroView> ret = new List<ParametroView>();

            try
            {
                if (!string.IsNullOrEmpty(conString))
                { Conexao.ConnectionString = conString; }

                cmd.Connection = Conexao.Conexao;
                cmd.CommandText = @"SELECT * FROM ZPARAMETROS_VIEWS ";

                if (!string.IsNullOrEmpty(condicao))
                { cmd.CommandText += string.Format(" WHERE {0}", condicao); }

                cmd.CommandText += " ORDER BY COD";

                Conexao.Conectar();
                retorno = cmd.ExecuteReader();

                while (retorno.Read())
                {
                    ParametroView Parametro = new ParametroView();

                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && Parametro.GetType().GetProperties().ToList().Exists(x =>
                            x.Name.Equals(retorno.GetName(i).ToUpper()))) { Parametro.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(Parametro, retorno[i], null); }
                    }

                    ret.Add(Parametro);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                Conexao.Desconectar();
            }
            return ret;
        }
    }
}
