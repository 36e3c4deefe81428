/*
 * Loads the expenses of one monthly period by calling the GETDESPESAS table function with the
 * first and last day of that month, mapping each result row onto a Despesa by column name.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using System.Reflection;
using System.Linq;

namespace Classes
{
    public class Despesa
    {
        private string descricao_despesa;

        public string DESCRICAO_DESPESA
        {
            get { return descricao_despesa; }
            set { descricao_despesa = value; }
        }
        private decimal vr_despesa;

        public decimal VR_DESPESA
        {
            get { return vr_despesa; }
            set { vr_despesa = value; }
        }
        private string comp_despesa;

        public string COMP_DESPESA
        {
            get { return comp_despesa; }
            set { comp_despesa = value; }
        }
        
        public List<Despesa> Get_Despesas(string competencia, string conString = "")
        {
            SqlDataReader retorno;
            Conexaobd c = new Conexaobd();
            SqlCommand sqlc = new SqlCommand();
            List<Despesa> retVar = new List<Despesa>();
            Despesa despesa;
            // competencia is read as month/year in pt-BR order, so "03/2024" becomes "01/03/2024",
            // 1 March 2024. This runs before the try block, so a malformed value throws its own
            // FormatException unwrapped and no connection is opened.
            DateTime dataInicioComp = DateTime.Parse(string.Format("01/{0}", competencia), new System.Globalization.CultureInfo("pt-BR"));
            // Last day of the month: 1 Feb 2024 plus one month is 1 Mar, and minus one day gives
            // 29 Feb. The time part stays midnight.
            DateTime dataFinalComp = dataInicioComp.AddMonths(1).AddDays(-1);
            try
            {
                if (!string.IsNullOrEmpty(conString))
                {
                    c.ConnectionString = conString;
                }

                sqlc.Connection = c.Conexao;

                sqlc.CommandText = @"SELECT * FROM GETDESPESAS(@INICIO,@FIM) AS TB
                                                    ORDER BY TB.DESCRICAO_DESPESA";
                sqlc.Parameters.AddWithValue("@INICIO", dataInicioComp);
                sqlc.Parameters.AddWithValue("@FIM", dataFinalComp);

                c.Conectar();
                retorno = sqlc.ExecuteReader();
                while (retorno.Read())
                {
                    despesa = new Despesa();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // Non-empty columns whose upper-cased name is a property name are assigned
                        // directly, so VR_DESPESA needs a decimal column.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()))
                            if (despesa.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                                despesa.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(despesa, retorno[i], null);
                    }
                    retVar.Add(despesa);
                }
                return retVar;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs whether the query succeeded or threw.
                c.Desconectar();
            }
        }
    }
}
