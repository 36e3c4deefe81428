using System;
using Classes;
using Xunit;

namespace Classes.Tests
{
    public class FeriadosTests
    {
        [Fact]
        public void Pascoa_e_o_domingo_depois_da_lua_cheia_mesmo_quando_ela_cai_num_domingo()
        {
            // 2025: a lua cheia pascal da tabela (13/04) é um domingo; a Páscoa é o domingo seguinte.
            Assert.Equal(new DateTime(2025, 4, 20), new Feriados().GetPascoa(2025));
            Assert.Equal(new DateTime(2026, 4, 5), new Feriados().GetPascoa(2026));
        }
    }
}
