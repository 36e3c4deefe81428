/*
 * Holds one ZMENU_ITEM row and answers menu and access questions for a user from that table and
 * from the profile tables ZPERFIS_ITENS_PERSONALIZADOS and ZPERFIL_USUARIOS. An item is available
 * to a user when its COD appears as TELA for any profile linked to that user. Get_allMenuItens
 * lists items, optionally restricted that way, while PermiteAcesso and GetMenuItem look up a
 * URL_CUSTOM under the same restriction. Each method opens its own Conexaobd, closes it in finally
 * and rethrows failures as a plain Exception with the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    public class menuItem
    {
        #region propriedades e atributos
        int cod;
        int menu_pai;
        string nome;
        int ordem;
        string controle;
        string url_custom;
        string acesso_exclusivo;


            public int COD
            {
                get { return cod; }
                set { cod = value; }
            }
            public int MENU_PAI
            {
                get { return menu_pai; }
                set { menu_pai = value; }
            }
            public string NOME
            {
                get { return nome; }
                set { nome = value; }
            }
            public int ORDEM
            {
                get { return ordem; }
                set { ordem = value; }
            }
            public string CONTROLE
            {
                get { return controle; }
                set { controle = value; }
            }
            public string URL_CUSTOM
            {
                get { return url_custom; }
                set { url_custom = value; }
            }
            public string ACESSO_EXCLUSIVO
            {
                get { return acesso_exclusivo; }
                set { acesso_exclusivo = value; }
            }
            #endregion



        public List<menuItem> Get_allMenuItens(int codUsuario, string conString = "", string condicao = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand comando = new SqlCommand();
            List<menuItem> L = new List<menuItem>();
            menuItem m;
            string restrito = "";
            try
            {
                if (!string.IsNullOrEmpty(conString))
                    c.ConnectionString = conString;
                comando.Connection = c.Conexao;

                // A codUsuario of 0 or less applies no profile restriction, and the method lists
                // every item that passes condicao.
                if (codUsuario > 0)
                    restrito = string.Format(@" AND COD IN (SELECT TELA FROM ZPERFIS_ITENS_PERSONALIZADOS IT
                                    JOIN ZPERFIL_USUARIOS PU ON PU.PERFIL=IT.PERFIL WHERE PU.USUARIO = {0} ) ", codUsuario);
                // WHERE 1=1 lets both optional filters start with AND. For example, codUsuario 7
                // and condicao MENU_PAI = 2 give WHERE 1=1 AND COD IN (... PU.USUARIO = 7) AND
                // MENU_PAI = 2. With no ORDER BY, the row order is left to SQL Server.
                comando.CommandText = string.Format("SELECT * FROM ZMENU_ITEM WHERE 1=1 {0}", restrito);
                if (!string.IsNullOrEmpty(condicao))
                    comando.CommandText += string.Format(" AND {0}", condicao);
                c.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    m = new menuItem();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // Columns are copied only when their value is non-empty and their
                        // upper-cased name is a property name.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (m.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                m.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(m, retorno[i], null);
                    }
                    L.Add(m);
                }


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                c.Desconectar();
            }
            return L;
        }

        #region metodos de verificacao se o usuario tem acesso a determinada tela
        public bool PermiteAcesso(int codUsuario,string url,string conString = "")
        {
             Conexaobd c = new Conexaobd();
                bool retorno = false;
                SqlCommand comando = new SqlCommand();
                try
                {
                    if (!string.IsNullOrEmpty(conString))
                        c.ConnectionString = conString;                                       
                    comando.Connection = c.Conexao;

                    comando.CommandText = @"SELECT 1 FROM ZMENU_ITEM WHERE URL_CUSTOM = @URL 
                                    AND COD IN (SELECT TELA FROM ZPERFIS_ITENS_PERSONALIZADOS IT
                                    JOIN ZPERFIL_USUARIOS PU ON PU.PERFIL=IT.PERFIL WHERE PU.USUARIO = @USUARIO)";
                    // A null url is sent as an empty string, so it matches only items whose
                    // URL_CUSTOM is empty.
                    comando.Parameters.AddWithValue("@URL", url ?? "");
                    comando.Parameters.AddWithValue("@USUARIO", codUsuario);
                    c.Conectar();
                    // ExecuteScalar returns null when no row matches, so any matching item gives
                    // true and several matches give the same result. There is no codUsuario
                    // shortcut here, so a user with no profile always gets false.
                    retorno = comando.ExecuteScalar() != null;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    c.Desconectar();
                }
                return retorno;
        }
        public menuItem GetMenuItem(int codUsuario, string url, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand comando = new SqlCommand();
            menuItem m = new menuItem();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                    c.ConnectionString = conString;
                comando.Connection = c.Conexao;

                // TOP 1 reads at most one item even when several items share the URL; without
                // ORDER BY, which one is returned is not fixed.
                comando.CommandText = @"SELECT TOP 1 * FROM ZMENU_ITEM WHERE URL_CUSTOM = @URL 
                                    AND COD IN (SELECT TELA FROM ZPERFIS_ITENS_PERSONALIZADOS IT
                                    JOIN ZPERFIL_USUARIOS PU ON PU.PERFIL=IT.PERFIL WHERE PU.USUARIO = @USUARIO)";
                comando.Parameters.AddWithValue("@URL", url ?? "");
                comando.Parameters.AddWithValue("@USUARIO", codUsuario);

                c.Conectar();
                retorno = comando.ExecuteReader();
                // With no match the loop never runs, and the method returns a fresh menuItem with
                // COD 0 and null strings, never null.
                while (retorno.Read())
                {
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (m.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                m.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(m, retorno[i], null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                c.Desconectar();
            }
            return m;
        }
        #endregion
    }
}
