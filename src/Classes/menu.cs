/*
 * Holds one ZMENU row and loads menus from that table. Get_allMenus builds its SQL from an
 * optional condition, reads through a fresh Conexaobd and maps each row onto a new menu by
 * reflection, returning the menus in ORDEM order. The connection is closed in finally even when
 * the query fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    public class menu
    {
        #region propriedades e atributos
        int cod;
        int menu_pai;
        string nome;
        int ordem;
        string url;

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
            public string URL
            {
                get { return url; }
                set { url = value; }
            }
        #endregion

        public List<menu> Get_allMenus(string conString = "", string condicao = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand comando = new SqlCommand();
            List<menu> L = new List<menu>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                    c.ConnectionString = conString;
                comando.Connection = c.Conexao;
                comando.CommandText = "SELECT * FROM ZMENU ";
                // condicao is inserted as raw SQL after WHERE, so it must be a whole predicate;
                // e.g. MENU_PAI = 3 gives SELECT * FROM ZMENU  WHERE MENU_PAI = 3 ORDER BY ORDEM.
                if (!string.IsNullOrEmpty(condicao))
                    comando.CommandText += string.Format(" WHERE {0}", condicao);
                comando.CommandText += " ORDER BY ORDEM";
                c.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    menu m = new menu();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // NULL or empty values are skipped, so a menu whose MENU_PAI is NULL keeps
                        // 0. Columns with no property of the same upper-cased name are ignored.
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
    }
}
