/*
 * Reads data type definitions from ZTIPOS_DADOS. GetTiposDados returns the selectable types sorted
 * by name and always uses the default Conexaobd connection. Get_TipoDado looks up one type by code
 * and accepts an optional connection string. Both copy each non-null column into the property
 * named by the column in upper case, so NULL columns leave the field defaults in place.
 * Get_TipoDado returns a filled-in new object even when no row matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;

namespace Classes
{
    public class Tipos_dados
    {
        /// <summary>
        /// These defaults survive when a column is NULL: zero sizes, null strings, false EDITAVEL,
        /// and null TAMANHO_PADRAO and CASAS_DECIMAIS.
        /// </summary>
        private int cod = 0;
        private string tipo = null;
        private string nome = null;
        private int tamanho = 0;
        /// <summary>
        /// This is nullable so that a NULL column stays distinct from a real zero. A boxed int from
        /// the reader still assigns to int?.
        /// </summary>
        private int? tamanho_padrao = null;
        private int? casas_decimais = null;
        private Boolean editavel = false;
        private Boolean identy;
        private Boolean selecionavel;
        private string usabilidade = null;


        //Propriedades
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public string TIPO
        {
            get { return tipo; }
            set { tipo = value; }
        }
       
        public string NOME
        {
            get { return nome; }
            set { nome = value; }
        }

        public int TAMANHO
        {
            get { return tamanho; }
            set { tamanho = value; }
        }

        public int? TAMANHO_PADRAO
        {
            get { return tamanho_padrao; }
            set { tamanho_padrao = value; }
        }

        public int? CASAS_DECIMAIS
        {
            get { return casas_decimais; }
            set { casas_decimais = value; }
        }

        public Boolean EDITAVEL
        {
            get { return editavel; }
            set { editavel = value; }
        }

        public Boolean IDENTY
        {
            get { return identy; }
            set { identy = value; }
        }

        public Boolean SELECIONAVEL
        {
            get { return selecionavel; }
            set { selecionavel = value; }
        }

        public string USABILIDADE
        {
            get { return usabilidade; }
            set { usabilidade = value; }
        }

        //Metodos
        public List<Classes.Tipos_dados> GetTiposDados()
        {
            // This method takes no connection string, so it always works on whatever connection
            // Conexaobd gives by default.
            SqlDataReader retorno;
            Classes.Conexaobd database = new Classes.Conexaobd();
            SqlCommand comando = new SqlCommand();
            List<Classes.Tipos_dados> dados = new List<Tipos_dados>();
            try
            {
                comando.Connection = database.Conexao;
                // Only rows with SELECIONAVEL = 1 are returned, ordered by NOME, so every item in
                // the list ends up with SELECIONAVEL true.
                comando.CommandText = "SELECT * FROM ZTIPOS_DADOS WHERE SELECIONAVEL=1 ORDER BY NOME";
                database.Conectar();
                retorno = comando.ExecuteReader();
                while (retorno.Read())
                {
                    Classes.Tipos_dados item = new Tipos_dados();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // A column named Nome becomes NOME and matches. A NULL column reads as
                        // DBNull, whose ToString is empty, so the field keeps its default.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && item.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {                          
                            item.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(item, retorno[i], null);
                        }
                    }
                    dados.Add(item);
                }
                // When nothing is selectable, the result is an empty list.
                return dados;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                database.Desconectar();
            }
        }

        /// <summary>
        /// Never returns null. When no row has the code, the object keeps its defaults, so a miss
        /// shows as COD 0 with null NOME.
        /// </summary>
        public Tipos_dados Get_TipoDado(int cod,String conString="")
        {
            SqlDataReader retorno;
            Classes.Conexaobd database = new Classes.Conexaobd();
            SqlCommand comando = new SqlCommand();
            Tipos_dados dado = new Tipos_dados();
            try
            {

                if (!string.IsNullOrEmpty(conString))
                    database.ConnectionString = conString;

                comando.Connection = database.Conexao;
                comando.CommandText = "SELECT * FROM ZTIPOS_DADOS WHERE COD = @COD";
                // The code is sent as a parameter rather than formatted into the text.
                comando.Parameters.AddWithValue("@COD", cod);
                database.Conectar();
                retorno = comando.ExecuteReader();
                // Because this is a while rather than an if, several returned rows would each be
                // written over the same object. A later row's NULL column keeps the earlier row's
                // value.
                while (retorno.Read())
                {

                   
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && dado.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {
                            dado.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(dado, retorno[i], null);
                        }
                    }
                    
                }
                return dado;
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception with only the original message.
                throw new Exception(ex.Message);
            }
            finally
            {
                database.Desconectar();
            }
        }
       
    }
}
