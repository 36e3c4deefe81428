/*
 * Checks that enum members convert to their description texts and back, through both the generic
 * Enum<T> helper and EnumUtil.
 */
using System;
using Classes;
using Xunit;

namespace Classes.Tests
{
    public class EnumTests
    {
        [Fact]
        public void Descricao_de_um_enum_nos_dois_sentidos()
        {
            Assert.Equal("Data e Hora", Enum<Mascara>.Description(Mascara.DataHora));
            Assert.Equal("Jurídica", EnumUtil.stringValueOf(tipo_pessoa.Juridica));
            Assert.Equal(UF.SP, EnumUtil.enumValueOf("São Paulo", typeof(UF)));
            // Lookup by text needs the exact description, accent included, so the unaccented
            // spelling throws.
            Assert.Throws<ArgumentException>(() => EnumUtil.enumValueOf("Sao Paulo", typeof(UF)));
        }
    }
}
