/*
 * Records one user access in ZLOG_ACESSO. SalvaLog builds an INSERT from the object's own public
 * properties by reflection and runs it in a transaction on a single connection. It returns the
 * identity value the database assigned, and rolls back and rethrows on any failure.
 */
using System;
using System.Reflection;
using System.Data.SqlClient;

namespace Classes
{
    public class logAcesso 
    {
        #region atributos

        private int cod;
        private int usuario;
        private DateTime data;
        private TimeSpan hora;

	    #endregion

        #region propriedades
        public int COD
        {
            get { return cod; }
            set { cod = value; }
        }

        public  int USUARIO
        {
            get { return usuario; }
            set { usuario = value; }
        }

        public DateTime DATA
        {
            get { return data; }
            set { data = value; }
        }
        public TimeSpan HORA
        {
            get { return hora; }
            set { hora = value; }
        }

        #endregion

        /// <summary>
        /// Inserts only when COD is 0 or less. With a positive COD nothing is written, the empty
        /// transaction is committed and 0 is returned.
        /// </summary>
        public int SalvaLog(string conString)
        {
            int result = 0;
            Conexaobd conexao = new Conexaobd();
            if (!string.IsNullOrEmpty(conString))
            {
                conexao.ConnectionString = conString;
            }
            string campos = "";
            string valores = "";
            string codLog = (COD <= 0 ? "" : COD.ToString());
            string tabela = "ZLOG_ACESSO";

            conexao.Conectar();
            SqlTransaction transacao = conexao.Conexao.BeginTransaction();
            SqlCommand comandos = new SqlCommand("", conexao.Conexao, transacao);

            try
            {
                if (String.IsNullOrEmpty(codLog))
                {
                    foreach (PropertyInfo prop in GetType().GetProperties())
                    {
                        // COD is left out so the database generates it. Empty values are skipped,
                        // but on this class USUARIO, DATA and HORA are value types whose text is
                        // never empty, so all three are written.
                        if (!prop.Name.ToUpper().Equals("COD") && !String.IsNullOrEmpty(prop.GetValue(this, null).ToString()))
                        {
                            campos += string.Format("{0},", prop.Name);
                            if (prop.PropertyType.Name.Equals("DateTime"))
                            {
                                // DATA is written as yyyy-MM-dd only, with no time part; the time
                                // travels separately in HORA, whose text looks like 14:05:30.
                                DateTime d = DateTime.Parse(prop.GetValue(this, null).ToString());
                                valores += string.Format("'{0}',", d.ToString("yyyy-MM-dd"));
                            }
                            else
                            {
                                valores += string.Format("'{0}',", prop.GetValue(this, null).ToString());
                            }
                        }
                    }
                    // Drops the trailing comma, so "USUARIO,DATA,HORA," becomes
                    // "USUARIO,DATA,HORA"; the same is done for the values.
                    campos = campos.Remove(campos.Length - 1);
                    valores = valores.Remove(valores.Length - 1);
                    // SELECT SCOPE_IDENTITY() in the same batch returns the identity produced by
                    // this INSERT, which ExecuteScalar hands back for conversion to int.
                    comandos.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2}) SELECT SCOPE_IDENTITY()", tabela, campos,valores);
                    result = Convert.ToInt32(comandos.ExecuteScalar());

                }
                transacao.Commit();
            }
            catch (Exception ex)
            {
                transacao.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                comandos.Dispose();
                conexao.Desconectar();
            }
            return result;
        }
    }
}
