/*
 * Loads a user row from ZUSUARIOS into a Usuario object and changes a user's password. Each method
 * opens its own Conexaobd and can point it at a caller-given connection string. Each then runs one
 * parameterized command and disconnects in a finally block. Get_Usuario copies each non-null
 * column into the public property whose name equals the column name in upper case, so the table's
 * column names decide which properties get filled. AlterarSenha changes only a row whose user name
 * and current password both match.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;

namespace Classes
{
    /// <summary>
    /// Holds one ZUSUARIOS row. Each private field backs an upper-case property, which the
    /// reflection loop in Get_Usuario finds by column name.
    /// </summary>
    public class Usuario
    {
        private int cod = 0;
        private int cod_pessoa;
        private int cod_Filial;
        private string nome = null;
        private string usuario = null;
        private string senha = null;
        private string email = null;
        private Boolean ativo = false;
        private Boolean log = false;
        private Boolean alterar_senha_login = false;
        private Boolean filtrar_tela = false;

        //Propriedades
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public int COD_PESSOA
        {
            get { return cod_pessoa; }
            set { cod_pessoa = value; }
        }

        public int COD_FILIAL
        {
            get { return cod_Filial; }
            set { cod_Filial = value; }
        }

        public String NOME
        {
            get { return nome; }
            set { nome = value; }
        }

        public String USUARIO
        {
            get { return usuario; }
            set { usuario = value; }
        }

        public String SENHA
        {
            get { return senha; }
            set { senha = value; }
        }

        public String EMAIL
        {
            get { return email; }
            set { email = value; }
        }

        public Boolean ATIVO
        {
            get { return ativo; }
            set { ativo = value; }
        }

        public Boolean LOG
        {
            get { return log; }
            set { log = value; }
        }


        public Boolean ALTERAR_SENHA_LOGIN
        {
            get { return alterar_senha_login; }
            set { alterar_senha_login = value; }
        }

        public Boolean FILTRAR_TELA
        {
            get { return filtrar_tela; }
            set { filtrar_tela = value; }
        }


        //Metodos
        public Usuario Get_Usuario(String usuario,String conString = "")
        {
            SqlDataReader retorno;
            Classes.Conexaobd database = new Classes.Conexaobd();
            SqlCommand comando = new SqlCommand();
            // user starts as null, so a user name with no row gives null rather than an empty
            // object.
            Classes.Usuario user = null;
            try
            {
                comando.Connection = database.Conexao;
                comando.CommandText = "SELECT * FROM ZUSUARIOS WHERE USUARIO = @USUARIO ";
                // A null user name is sent as an empty string, so the parameter always carries a
                // value.
                comando.Parameters.AddWithValue("@USUARIO", usuario ?? string.Empty);

                if (!string.IsNullOrEmpty(conString))
                    database.ConnectionString = conString;

                database.Conectar();
                retorno = comando.ExecuteReader();
                // This is an if, not a while, so only the first matching row is read and any
                // others are ignored.
                if (retorno.Read())
                {
                    user = new Usuario();
                    for (int i = 0; i < retorno.FieldCount; i++)
                    {
                        // A column named Email becomes EMAIL and matches the EMAIL property. A
                        // NULL column reads as DBNull, whose ToString is empty, so it is skipped
                        // and the field keeps its default; for example, ATIVO stays false.
                        if (!string.IsNullOrEmpty(retorno[i].ToString()) && user.GetType().GetProperties().ToList().Exists(x => x.Name.Equals(retorno.GetName(i).ToUpper())))
                        {                      
                            // The reader's value is passed to SetValue as is, so the column type
                            // has to fit the property type, such as a bit column for a Boolean
                            // property.
                            user.GetType().GetProperty(retorno.GetName(i).ToUpper()).SetValue(user, retorno[i], null);
                        }
                    }
                }
                return user;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception with only the original message, so the
                // SqlException type and the original stack trace do not reach them.
                throw new Exception(ex.Message);
            }
            finally
            {
                // This runs whether the query succeeded or threw.
                database.Desconectar();
            }
        }

        /// <summary>
        /// Returns true when at least one row matched both usuario and the current senha and was
        /// updated. A wrong current password or an unknown user affects 0 rows and gives false, not
        /// an exception.
        /// </summary>
        public bool AlterarSenha(string usuario,string senha,string novaSenha, String conString = "")
        {
           
            Classes.Conexaobd database = new Classes.Conexaobd();
            SqlCommand comando = new SqlCommand();
            bool sucesso=false;
            try
            {
                if (!string.IsNullOrEmpty(conString))
                    database.ConnectionString = conString;

                comando.Connection = database.Conexao;
                // ALTERAR_SENHA_LOGIN is reset to 0 in the same statement, so the flag and the
                // password change together or not at all.
                comando.CommandText = "UPDATE ZUSUARIOS SET SENHA = @NOVASENHA, ALTERAR_SENHA_LOGIN = 0 WHERE USUARIO = @USUARIO AND SENHA = @SENHA";
                comando.Parameters.AddWithValue("@NOVASENHA", novaSenha ?? string.Empty);
                comando.Parameters.AddWithValue("@USUARIO", usuario ?? string.Empty);
                comando.Parameters.AddWithValue("@SENHA", senha ?? string.Empty);
                database.Conectar();
                if (comando.ExecuteNonQuery()>0)
                {
                    sucesso = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                database.Desconectar();
            }

            return sucesso;
        }
    }
}
