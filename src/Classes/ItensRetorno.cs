/*
 * Represents one field update attached to an event and loads all of an event's updates from
 * ZITENS_EVENTOS_CAMPOS. Get_allItens joins ZCAMPOS and ZTABELAS so that each item also carries
 * the names of its target field and table. It then maps the rows onto new ItensRetorno objects by
 * reflection. The Conexaobd it opens is closed in finally, and failures reach the caller as a
 * plain Exception holding the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    public class ItensRetorno
    {
        #region properties and atributos

            int cod;
            int evento;
            int tabela;
            /// <summary>
            /// NOME_TABELA and NOME_CAMPO are not columns of ZITENS_EVENTOS_CAMPOS; they come from
            /// the joins in Get_allItens.
            /// </summary>
            string nome_tabela;
            int campo_atualizar;
            bool atualizar_lista;
            string nome_campo;
            string variavel_retorno;

            public int COD
            {
                get { return cod; }
                set { cod = value; }
            }
            public int EVENTO
            {
                get { return evento; }
                set { evento = value; }
            }
            public int TABELA
            {
                get { return tabela; }
                set { tabela = value; }
            }
            public string NOME_TABELA
            {
                get { return nome_tabela; }
                set { nome_tabela = value; }
            }
            public int CAMPO_ATUALIZAR
            {
                get { return campo_atualizar; }
                set { campo_atualizar = value; }
            }
            public string NOME_CAMPO
            {
                get { return nome_campo; }
                set { nome_campo = value; }
            }
            public bool ATUALIZAR_LISTA
            {
                get { return atualizar_lista; }
                set { atualizar_lista = value; }
            }
            public string VARIAVEL_RETORNO
            {
                get { return variavel_retorno; }
                set { variavel_retorno = value; }
            }
        #endregion

            public List<ItensRetorno> Get_allItens(string codEvento, string conString = "")
            {
                SqlDataReader retorno;
                Conexaobd c = new Conexaobd();
                SqlCommand comando = new SqlCommand();
                List<ItensRetorno> L = new List<ItensRetorno>();
                try
                {   
                    if (!string.IsNullOrEmpty(conString))
                        c.ConnectionString = conString;
                    comando.Connection = c.Conexao;
                    // Inner joins drop any item whose CAMPO_ATUALIZAR or TABELA has no matching
                    // ZCAMPOS or ZTABELAS row, so the list can be shorter than the item table.
                    comando.CommandText = @"SELECT TB.NOME AS NOME_TABELA, C.NOME_CAMPO, IT.* FROM ZITENS_EVENTOS_CAMPOS AS IT
                                        JOIN ZCAMPOS C ON C.COD = IT.CAMPO_ATUALIZAR
                                        JOIN ZTABELAS TB ON TB.COD =  IT.TABELA
                                        WHERE IT.EVENTO = @COD";
                    // codEvento goes in as a string parameter and is compared with IT.EVENTO under
                    // SQL Server's implicit conversion rules.
                    comando.Parameters.AddWithValue("@COD", codEvento);
                    c.Conectar();
                    retorno = comando.ExecuteReader();
                    while (retorno.Read())
                    {
                        ItensRetorno r = new ItensRetorno();
                        for (int i = 0; i < retorno.FieldCount; i++)
                        {
                            // A value is copied when the upper-cased column name is a property,
                            // e.g. VARIAVEL_RETORNO, and the value is neither NULL nor empty;
                            // otherwise the default stays.
                            if (!string.IsNullOrEmpty(retorno[i].ToString()))
                                if (r.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                    r.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(r, retorno[i], null);
                        }
                        L.Add(r);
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
                // An event without items yields an empty list.
                return L;
            }
    }
}
