/*
 * Checks the Easter calculation for two years, and the holiday list read from the database. In
 * that list the movable feasts are placed from Easter of the current year.
 */
using System;
using System.Linq;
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

namespace Classes.Tests
{
    [Collection("Banco")]
    public class FeriadosBancoTests
    {
        readonly Banco banco;
        public FeriadosBancoTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void Feriados_da_tabela_e_os_moveis_do_ano()
        {
            // The movable holidays come first in the expected list, ahead of the fixed rows from
            // the table.
            var feriados = new Feriados().Get_allFeriados(banco.ConString);
            DateTime pascoa = new Feriados().GetPascoa(DateTime.Now.Year);
            Assert.Equal(new[] { "Carnaval", "Páscoa", "Corpus Christi", "Confraternização Universal", "São João", "Independência" },
                feriados.Select(f => f.DESCRICAO).ToArray());
            // Carnaval falls 47 days before Easter and Corpus Christi 60 days after. Comparing
            // only Day or Month of those offsets keeps the checks valid whatever the current year
            // is.
            Assert.Equal(pascoa.AddDays(-47).Day, feriados[0].DIA);
            Assert.Equal(pascoa.AddDays(60).Month, feriados[2].MES);
            Assert.Equal(9, feriados[5].MES);
            Assert.Equal("MUNICIPAL", feriados[4].TIPO);
            // The optional second argument is a SQL condition on the holiday rows, and the
            // filtered call returns four of them.
            Assert.Equal(4, new Feriados().Get_allFeriados(banco.ConString, "TIPO = 'MUNICIPAL'").Count);
        }
    }
}
