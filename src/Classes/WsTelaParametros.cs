/*
 * Holds one parameter row of a screen service and loads every ZWEBSERVICE_TELA_PARAMETROS row for
 * a given WSTELA code. Columns are mapped onto the upper-case properties by name. WsTela calls
 * this loader once for each service it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Classes
{
    public class WsTelaParametros
    {

        int cod;
        int wstela;
        string parametro;
        string campo;
        string valor_campo;
        bool parametro_tela;

        public int COD { get => cod; set => cod = value; }
        public int WSTELA { get => wstela; set => wstela = value; }
        public string PARAMETRO { get => parametro; set => parametro = value; }
        public string CAMPO { get => campo; set => campo = value; }
        public bool PARAMETRO_TELA { get => parametro_tela; set => parametro_tela = value; }
        public string VALOR_CAMPO { get => valor_campo; set => valor_campo = value; }

        /*
         * 
         * Verbos
         * 
         */


        /// <summary>
        /// Popula lista
        /// </summary>
        public List<WsTelaParametros> GetParametrosServicoTela(string conString = "", string codWsTela = "")
        {
            // Returns the parameters whose WSTELA equals codWsTela. When conString is empty, the
            // connection string Conexaobd was constructed with is left unchanged.
            SqlDataReader dr;
            Conexaobd con = new Conexaobd();
            SqlCommand cmdSQL = new SqlCommand();
            List<WsTelaParametros> list = new List<WsTelaParametros>();
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    con.ConnectionString = conString;
                }
                cmdSQL.Connection = con.Conexao;
                cmdSQL.CommandText = @"SELECT * FROM ZWEBSERVICE_TELA_PARAMETROS WHERE WSTELA=@codWsTela ";
                cmdSQL.Parameters.AddWithValue("@codWsTela", codWsTela);
                con.Conectar();
                dr = cmdSQL.ExecuteReader();

                while (dr.Read())
                {
                    WsTelaParametros p = new WsTelaParametros();

                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // DBNull and empty values are skipped, so the property keeps its default,
                        // for example false for PARAMETRO_TELA.
                        if (!string.IsNullOrEmpty(dr[i].ToString()))
                        {
                            // Matching is an exact comparison with the upper-cased column name,
                            // and SetValue assigns the raw value without conversion, so a
                            // mismatched type throws.
                            if (p.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(dr.GetName(i).ToUpper())))
                            {
                                p.GetType().GetProperty(dr.GetName(i).ToUpper()).SetValue(p, dr[i], null);
                            }
                        }
                    }
                    // Each row becomes a new object. With no rows, the caller gets an empty list,
                    // never null.
                    list.Add(p);
                }

            }
            catch (System.Exception e)
            {
                // Failures reach callers, including WsTela's loaders, as a plain Exception with
                // the original message, and the finally block disconnects first.
                throw new System.Exception(e.Message);
            }
            finally
            {
                con.Desconectar();
            }
            return list;
        }

    }
}
