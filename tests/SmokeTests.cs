using System.Linq;
using Xunit;
namespace Classes.Tests
{
    [Collection("Banco")]
    public class SmokeTests
    {
        readonly Banco banco;
        public SmokeTests(Banco banco) { this.banco = banco; }
        [Fact]
        public void Tabelas()
        {
            var l = new tabela().Get_alltabelas(banco.ConString);
            Assert.Equal(new[] { "ZCAMPOS", "ZSISTEMA", "ZTABELAS" }, l.Select(t => t.NOME).ToArray());
            var d = new Conexaobd().Get_alltabelas();
            Assert.Equal(3, d.Count);
            var t1 = new tabela().Get_tabelaByName("ZSISTEMA", banco.ConString);
            Assert.Equal(new System.DateTime(2026,3,5), t1.DATA_CRIACAO);
        }
    }
}
