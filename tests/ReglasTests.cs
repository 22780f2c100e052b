/*
 * Checks the rule parser through ContenedorObjetos.Evaluar. Each test builds a container with an
 * invoice object, a DateFunctions instance, three typed business variables and six item lines.
 * Rule text then reaches those through property paths, $ variables, method calls and the Cada
 * functions. Results are compared by type: numbers come back as decimal, text as string, dates as
 * DateTime and conditions as bool. Parse and lookup failures are checked through their message and
 * exception type.
 */
using System;
using System.Collections.Generic;
using MileLio.Commons.Utils;
using MileLio.ParserReglas;
using RuleFunctions;
using Xunit;

public class ReglasTests
{
    public class Cliente { public string Nombre { get; set; } }
    public class Linea { public string Codigo { get; set; } public double Precio { get; set; } }
    public class Factura
    {
        public decimal Total { get; set; }
        public DateTime Date { get; set; }
        public Cliente Cliente { get; set; }
        public int Cantidad { get; set; }
    }

    /// <summary>
    /// Builds fresh state for every call, so tests never share a container. The optional total lets
    /// one rule be tried against different invoice amounts.
    /// </summary>
    private static ContenedorObjetos Contenedor(decimal total = 150m)
    {
        var c = new ContenedorObjetos();
        // 2020-06-07 is a Sunday.
        c.setProperty("Factura", new Factura { Total = total, Date = new DateTime(2020, 6, 7, 18, 30, 0), Cliente = new Cliente { Nombre = "Ana" }, Cantidad = 3 });
        c.setProperty("DateFunctions", new DateFunctions());
        // MONTO_MINIMO is stored without the $ and $INICIO with it. Later tests read both as
        // $NAME, so either spelling is expected to resolve.
        c.setVariable("MONTO_MINIMO", "100.5", TipoVariableNegocio.NUMERICA);
        c.setVariable("$INICIO", "2020-06-01", TipoVariableNegocio.FECHA);
        c.setVariable("RUBRO", "Calzado", TipoVariableNegocio.TEXTO);
        // The two trailing arguments name the item properties used as the code and the price. The
        // six lines form groups of three ZAP01 at 40, two ZAP02 at 55.5 and one MED01 at 9.
        c.setItems(new List<Linea>
        {
            new Linea { Codigo = "ZAP01", Precio = 40 }, new Linea { Codigo = "ZAP01", Precio = 40 },
            new Linea { Codigo = "ZAP01", Precio = 40 }, new Linea { Codigo = "ZAP02", Precio = 55.5 },
            new Linea { Codigo = "ZAP02", Precio = 55.5 }, new Linea { Codigo = "MED01", Precio = 9 }
        }, "Codigo", "Precio");
        return c;
    }

    [Theory]
    [InlineData("2 < 3", true)] [InlineData("3 <= 3", true)] [InlineData("2 > 3", false)]
    [InlineData("3 >= 4", false)] [InlineData("2 <> 3", true)] [InlineData("2 = 2.0", true)]
    [InlineData("'abc' = 'ABC'", true)] [InlineData("'abc' < 'abd'", true)]
    [InlineData("Factura.Date > $INICIO", true)] [InlineData("true <> false", true)]
    public void Comparisons(string regla, bool esperado)
    {
        // The expectations include case-insensitive text equality ('abc' = 'ABC'), numeric
        // equality across forms (2 = 2.0) and date comparison against a FECHA variable.
        Assert.Equal(esperado, Contenedor().Evaluar(regla));
    }

    [Theory]
    [InlineData("true and false", false)] [InlineData("false or true", true)] [InlineData("not false", true)]
    [InlineData("NOT 1 = 2 AND 2 = 2", true)] [InlineData("true or true and false", true)] [InlineData("false and Falta.Algo", false)]
    public void LogicalOperators(string regla, bool esperado)
    {
        // "true or true and false" can only be true if and binds tighter than or. "false and
        // Falta.Algo" must return false rather than fail on the unknown name, so and stops after a
        // false left side.
        Assert.Equal(esperado, Contenedor().Evaluar(regla));
    }

    [Theory]
    [InlineData("1 + 2 * 3", 7)] [InlineData("(1 + 2) * 3", 9)] [InlineData("10 - 4 - 3", 3)]
    [InlineData("7 % 4", 3)] [InlineData("-2 * 3 + 10", 4)] [InlineData("7 / 2", 3.5)]
    public void ArithmeticKeepsPrecedence(string regla, double esperado)
    {
        // 10 - 4 - 3 = 3 requires left-to-right grouping, -2 * 3 + 10 = 4 requires a unary minus,
        // and 7 / 2 = 3.5 shows that division is not integer division.
        Assert.Equal((decimal)esperado, Contenedor().Evaluar(regla));
    }

    [Fact]
    public void LiteralsOfEachKind()
    {
        var c = Contenedor();
        Assert.Equal(12m, c.Evaluar("12"));
        Assert.Equal(12.5m, c.Evaluar("12.5"));
        Assert.Equal("un texto", c.Evaluar("'un texto'"));
        // Boolean keywords are accepted in upper case.
        Assert.Equal(true, c.Evaluar("TRUE"));
    }

    [Fact]
    public void BusinessVariablesOfTheThreeTypes()
    {
        var c = Contenedor();
        Assert.Equal(100.5m, c.Evaluar("$MONTO_MINIMO"));
        Assert.Equal(new DateTime(2020, 6, 1), c.Evaluar("$INICIO"));
        Assert.Equal("Calzado", c.Evaluar("$RUBRO"));
        // The numeric variable takes part in arithmetic: 150 - 100.5 = 49.5, which is greater than
        // 49.
        Assert.Equal(true, c.Evaluar("Factura.Total - $MONTO_MINIMO > 49"));
    }

    [Fact]
    public void PropertyPathsAndFunctionCalls()
    {
        var c = Contenedor();
        Assert.Equal("Ana", c.Evaluar("Factura.Cliente.Nombre"));
        // An int property comes back as decimal 3, like every number.
        Assert.Equal(3m, c.Evaluar("Factura.Cantidad"));
        // The container's invoice falls on a Sunday, which DiaSemana reports as 7.
        Assert.Equal(7m, c.Evaluar("DateFunctions.DiaSemana(Factura.Date)"));
        Assert.Equal(18m, c.Evaluar("DateFunctions.Hora(Factura.Date)"));
        // Functions nest: Hoy() feeds Anio(), and month times 100 plus day folds two calls into
        // one number.
        Assert.Equal(true, c.Evaluar("DateFunctions.Anio(DateFunctions.Hoy()) >= 2020 and DateFunctions.Mes(Factura.Date) * 100 + DateFunctions.Dia(Factura.Date) = 607"));
    }

    [Theory]
    [InlineData("Cada(2, Item.Codigo startWith 'zap')", 2)]
    [InlineData("CadaMismo(2, Item.Codigo like 'ZAP%')", 2)]
    [InlineData("CadaMismo(3, true)", 1)]
    [InlineData("CadaSumaImporte(100, Item.Precio >= 40)", 2)]
    [InlineData("Cada(1, Item.Codigo = 'NADA')", 0)]
    public void CadaForms(string regla, int esperado)
    {
        // With the six lines, the expected values fit floor division. Cada(2, …): five codes start
        // with zap, 5 / 2 = 2. CadaMismo(2, …) counts per code: ZAP01 3 / 2 = 1 plus ZAP02 2 / 2 =
        // 1, giving 2. CadaMismo(3, true): only ZAP01 reaches 3, giving 1. CadaSumaImporte(100,
        // …): 3 × 40 + 2 × 55.5 = 231, and 231 / 100 = 2.
        Assert.Equal((decimal)esperado, Contenedor().Evaluar(regla));
    }

    [Theory]
    [InlineData("'Zapato' startWith 'zap'", true)] [InlineData("'Zapato' startWith 'pato'", false)]
    [InlineData("'Zapato' like 'z_p%O'", true)] [InlineData("'Zapato' like 'zap'", false)] [InlineData("'axb' like 'a.b'", false)]
    public void StartWithAndLike(string regla, bool esperado)
    {
        // startWith ignores case. like ignores case and must match the whole text, with _ for one
        // character and % for any run. A dot is literal, so 'axb' does not match 'a.b'.
        Assert.Equal(esperado, Contenedor().Evaluar(regla));
    }

    [Theory]
    [InlineData("1 +\n  * 2", "'*'", 2, 3)]
    [InlineData("Factura.Total > 1 )", "')'", 1, 19)]
    [InlineData("Nada.Total > 1", "'Nada'", 1, 1)]
    [InlineData("Factura.Falta = 1", "'Falta'", 1, 9)]
    [InlineData("DateFunctions.Ayer()", "'Ayer'", 1, 15)]
    [InlineData("1 + 'a' > 0", "''a''", 1, 5)]
    [InlineData("Cada(2 Item.Codigo)", "'Item'", 1, 8)]
    public void ErrorsGiveTheTokenLineAndColumn(string regla, string token, int linea, int columna)
    {
        var ex = Assert.ThrowsAny<Exception>(() => Contenedor().Evaluar(regla));
        Assert.Contains(string.Format("{0} en línea {1}, columna {2}", token, linea, columna), ex.Message);
    }

    [Fact]
    public void MissingInformationGivesNoHayInformacion()
    {
        var c = Contenedor();
        c.setProperty("Vacia", new Factura());
        // An unknown variable and a null step in a property path both give
        // NoHayInformacionException rather than a parse error.
        Assert.Throws<NoHayInformacionException>(() => c.Evaluar("$NO_EXISTE > 1"));
        Assert.Throws<NoHayInformacionException>(() => c.Evaluar("Vacia.Cliente.Nombre = 'x'"));
    }

    [Theory]
    [InlineData(150, true)]
    [InlineData(90, false)]
    public void RuleOfPromotionFollowsTheData(double total, bool esperado)
    {
        // With 150 the total passes the 100.5 minimum, and 90 fails it. The zap groups give ZAP01
        // 1 + ZAP02 1 = 2, which is at least 1.
        var c = Contenedor((decimal)total);
        // The replacement reports the Sunday as 6, so "<> 7" holds and only the total decides the
        // result.
        c.setProperty("DateFunctions", new SaturdayFunctions());
        Assert.Equal(esperado, c.Evaluar("not (Factura.Total < $MONTO_MINIMO) and CadaMismo(2, Item.Codigo like 'zap%') >= 1 and DateFunctions.DiaSemana(Factura.Date) <> 7"));
    }

    public class SaturdayFunctions : DateFunctions
    {
        /// <summary>
        /// new hides DiaSemana rather than overriding it. The test therefore only passes if the
        /// evaluator finds the method on the object's runtime type.
        /// </summary>
        public new int DiaSemana(DateTime d) { return base.DiaSemana(d.AddDays(-1)); }
    }
}
