/*
 * Pairs an upper-cased column name with its value as text; WsTela.ExecutaView fills a list of
 * these.
 */
namespace Classes
{
   public class ValoresView
    {
        string campo;
        string valor;

        public string CAMPO { get => campo; set => campo = value; }
        public string VALOR { get => valor; set => valor = value; }

        public ValoresView(string campo,string valor)
        {
            this.CAMPO = campo;
            this.VALOR = valor;
        }

    }
}
