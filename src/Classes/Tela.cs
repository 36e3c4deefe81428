/*
 * Describes a screen stored in ZTELAS, with its master and detail tables, display flags and
 * per-user permissions, and loads it from SQL Server. Each loader creates its own Conexaobd, runs
 * one query and closes the connection in a finally block. Each non-empty column is copied onto the
 * public property whose name equals the upper-cased column name; columns without such a property
 * are ignored. Get_alltelas builds a list with one instance per row. Get_tela and Get_TelaByUser
 * fill a single instance, which keeps default values when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Classes
{
    /// <summary>
    /// Allows binary serialization of instances; the element types of the list properties must then
    /// be serializable too.
    /// </summary>
    [Serializable]
    public class Tela
    {
         private int cod;
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        private string nome;
        public string NOME
        {
            get { return nome; }
            set { nome = value; }
        }

        private int tipo_tela;
        public int TIPO_TELA
        {
            get { return tipo_tela; }
            set { tipo_tela = value; }
        }
        /// <summary>
        /// Holds the code of a ZTABELAS row; Get_tela and Get_TelaByUser join on it to fill
        /// NOME_TB_MESTRE.
        /// </summary>
        private int tabela_mestre;
        public int TABELA_MESTRE
        {
            get { return tabela_mestre; }
            set { tabela_mestre = value; }
        }
        /// <summary>
        /// Not read from ZTELAS itself; only the loaders that join ZTABELAS fill it, through the
        /// NOME_TB_MESTRE alias.
        /// </summary>
        private string nome_tb_mestre;
        public string NOME_TB_MESTRE
        {
            get { return nome_tb_mestre; }
            set { nome_tb_mestre = value; }
        }
        private string titulo_mestre;
        public string TITULO_MESTRE
        {
            get { return titulo_mestre; }
            set { titulo_mestre = value; }
        }
        /// <summary>
        /// Joined by Get_tela and Get_TelaByUser against ZTABELAS.COD to fill NOME_TB_DETALHE.
        /// </summary>
        private int tabela_detalhe;
        public int TABELA_DETALHE
        {
            get { return tabela_detalhe; }
            set { tabela_detalhe = value; }
        }
        private string nome_tb_detalhe;
        public string NOME_TB_DETALHE
        {
            get { return nome_tb_detalhe; }
            set { nome_tb_detalhe = value; }
        }
        private string titulo_detalhe;
        public string TITULO_DETALHE
        {
            get { return titulo_detalhe; }
            set { titulo_detalhe = value; }
        }

        private int menu;
        public int MENU
        {
            get { return menu; }
            set { menu = value; }
        }
        private string url;
        public string URL
        {
            get { return url; }
            set { url = value; }
        }

        private string filtro;
        private bool exibe_cadastro;
        private string help;
        private bool carrega_dados_filtro;
        private bool exibe_pesquisa;
        private bool fechar_cadastro;
	    private bool carrega_filtro;
        public bool TELA_DEFAULT
        {
            get { return tela_default; }
            set { tela_default = value; }
        }

        public bool CARREGA_FILTRO
        {
            get { return carrega_filtro; }
            set { carrega_filtro = value; }
        }
	    private bool tela_default;


        /// <summary>
        /// Get_TelaByUser fills this from ZCONTROLE_ACESSO.INCLUIR. The other loaders leave it
        /// false unless ZTELAS itself returns a column of that name.
        /// </summary>
        private bool permite_incluir;
        public bool PERMITE_INCLUIR
        {
            get { return permite_incluir; }
            set { permite_incluir = value; }
        }
	    
        private bool permite_alterar;
        public bool PERMITE_ALTERAR
        {
            get { return permite_alterar; }
            set { permite_alterar = value; }
        }
	    private bool permite_excluir;
        public bool PERMITE_EXCLUIR
        {
            get { return permite_excluir; }
            set { permite_excluir = value; }
        }
	    private List<ficha_tab_tabelas> fichasTabelasMestre;
        public List<ficha_tab_tabelas> FICHASTABELASMESTRE
        {
            get { return fichasTabelasMestre; }
            set { fichasTabelasMestre = value; }
        }

        private List<ficha_tab_campos> fichasCamposMestre;
        public List<ficha_tab_campos> FICHASCAMPOSMESTRE
        {
            get { return fichasCamposMestre; }
            set { fichasCamposMestre = value; }
        }


        private List<ficha_tab_tabelas> fichasTabelasDetalhe;
        public List<ficha_tab_tabelas> FICHASTABELASDETALHE
        {
            get { return fichasTabelasDetalhe; }
            set { fichasTabelasDetalhe = value; }
        }

      
        public string FILTRO
        {
            get { return filtro; }
            set { filtro = value; }
        }

        private List<EventoTela> eventosTela;
        public List<EventoTela> EVENTOSTELA
        {
            get { return eventosTela; }
            set { eventosTela = value; }
        }

        public bool EXIBE_CADASTRO
        {
            get { return exibe_cadastro; }
            set { exibe_cadastro = value; }
        }

        public bool EXIBE_PESQUISA
        {
            get { return exibe_pesquisa; }
            set { exibe_pesquisa = value; }
        }

        public bool FECHAR_CADASTRO
        {
            get { return fechar_cadastro; }
            set { fechar_cadastro = value; }
        }

        public string HELP
        {
            get { return help; }
            set { help = value; }
        }

        public bool CARREGA_DADOS_FILTRO
        {
            get { return carrega_dados_filtro; }
            set { carrega_dados_filtro = value; }
        }

        /// <summary>
        /// Returns every screen ordered by NOME, optionally narrowed by condicao. This query has no
        /// ZTABELAS join, so NOME_TB_MESTRE and NOME_TB_DETALHE stay null on the returned
        /// instances.
        /// </summary>
        public List<Tela> Get_alltelas(string conString = "", string condicao = "" )
        {
            System.Data.SqlClient.SqlDataReader retorno;
            Classes.Conexaobd conFunc = new Conexaobd();
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            var Lista = new List<Tela>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }

                comando.Connection = conFunc.Conexao;
                comando.CommandText = "SELECT * FROM ZTELAS ";

                // condicao is appended as SQL text after WHERE. For example, "MENU = 3" gives
                // SELECT * FROM ZTELAS  WHERE MENU = 3 ORDER BY NOME, with ORDER BY always added
                // last.
                if (!string.IsNullOrEmpty(condicao))
                {
                    comando.CommandText += string.Format(" WHERE {0}", condicao);
                }
                comando.CommandText += " ORDER BY NOME";

                conFunc.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    Tela newTela = new Tela();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // Null columns give empty text and are skipped, so the matching property
                        // keeps its default.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && newTela.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))//a Classe Contem o campo trazido na consulta
                        {
                            newTela.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(newTela, retorno[i], null);//Coloca o valor no Campo correspondente
                        }
                    }
                    Lista.Add(newTela);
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
            return Lista;
        }
        
        /// <summary>
        /// Loads one screen together with the names of its master and detail tables; the two LEFT
        /// JOINs keep the screen when either table code has no ZTABELAS row.
        /// </summary>
        public Tela Get_tela(int codTela, string conString="", string condicao = "")
        {
            System.Data.SqlClient.SqlDataReader retorno;
            Classes.Conexaobd conFunc = new Conexaobd();
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            Tela newTela = new Tela();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }

                comando.Connection = conFunc.Conexao;
                // WHERE 1=1 lets each optional filter below be appended with a leading AND,
                // whether or not an earlier filter was added.
                comando.CommandText = string.Format(@"SELECT T.*,TB.NOME AS NOME_TB_MESTRE,TB2.NOME AS NOME_TB_DETALHE                                                     
                                                     FROM ZTELAS AS T
                                                     LEFT JOIN ZTABELAS AS TB ON T.TABELA_MESTRE = TB.COD
                                                     LEFT JOIN ZTABELAS AS TB2 ON T.TABELA_DETALHE = TB2.COD WHERE 1=1");

                // A codTela of 0 or less adds no code filter. If condicao is also empty, every
                // screen is read into the same instance. Each row then overwrites it, so the last
                // row wins, except for columns that are null in that row, which keep earlier
                // values.
                if (codTela > 0)
                {
                    comando.CommandText += string.Format(" AND T.COD = {0}", codTela);
                }
                if (!string.IsNullOrEmpty(condicao))
                {
                    // condicao sees the joined tables as well, so a name that also exists in
                    // ZTABELAS, such as COD, needs the T prefix, as in T.COD = 4.
                    comando.CommandText += string.Format(" AND {0}", condicao);
                }

                conFunc.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && newTela.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))//a Classe Contem o campo trazido na consulta
                        {
                            newTela.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(newTela, retorno[i], null);//Coloca o valor no Campo correspondente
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
            return newTela;
        }

        /// <summary>
        /// Loads a screen with one user's include, edit and delete rights from ZCONTROLE_ACESSO.
        /// The aliases map those rights onto PERMITE_INCLUIR, PERMITE_ALTERAR and PERMITE_EXCLUIR.
        /// Because the WHERE tests CA.COD_USUARIO, a screen with no access row for that user yields
        /// no row. The instance then keeps its defaults: COD 0 and every permission false.
        /// </summary>
        public Tela Get_TelaByUser(int CodTela, int CodUser, string conString="")
        {
            System.Data.SqlClient.SqlDataReader retorno;
            Classes.Conexaobd conFunc = new Conexaobd();
            System.Data.SqlClient.SqlCommand comando = new System.Data.SqlClient.SqlCommand();
            Tela newTela = new Tela();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    conFunc.ConnectionString = conString;
                }
                comando.Connection = conFunc.Conexao;

                // Both codes are ints formatted into the text; for example, CodTela 12 and CodUser
                // 5 give WHERE T.COD = 12 AND CA.COD_USUARIO = 5.
                string query = string.Format(@"SELECT T.*,TB.NOME AS NOME_TB_MESTRE,TB2.NOME AS NOME_TB_DETALHE,
                                         CA.INCLUIR AS PERMITE_INCLUIR,CA.EDITAR AS PERMITE_ALTERAR,CA.EXCLUIR 
                                         AS PERMITE_EXCLUIR
                                         FROM ZTELAS AS T
                                         LEFT JOIN ZTABELAS AS TB ON T.TABELA_MESTRE = TB.COD
                                         LEFT JOIN ZTABELAS AS TB2 ON T.TABELA_DETALHE = TB2.COD
                                         LEFT JOIN ZCONTROLE_ACESSO AS CA ON T.COD = CA.COD_TELA
                                         WHERE T.COD = {0} AND CA.COD_USUARIO = {1}                             ", CodTela, CodUser);
                comando.CommandText = query;                
                conFunc.Conectar();
                retorno = comando.ExecuteReader();
                // If the user has several access rows for the screen, each row read overwrites the
                // permissions, leaving the values of the last one.
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && newTela.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))//a Classe Contem o campo trazido na consulta
                        {
                            newTela.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(newTela, retorno[i], null);//Coloca o valor no Campo correspondente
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
            return newTela;
        }

    }
}
