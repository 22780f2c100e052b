/*
 * Evaluates a parsed rule tree recursively against a ContenedorObjetos. Literals give their
 * values, variable and property nodes read from the container, and operator nodes evaluate their
 * children and check each result's runtime type before combining them. Values read by reflection
 * pass through Normalizar, so integers from properties and method results add and compare as
 * decimals next to number literals. Missing data raises NoHayInformacionException, which
 * ProcesadorReglas treats as the rule not holding. Unknown names and mismatched types raise the
 * plain exceptions built by Lexer.ErrorSintaxis. The Cada forms bind each container item under the
 * name Item while they test their condition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace MileLio.ParserReglas
{
    /// <summary>
    /// A node of a parsed rule, evaluated against a ContenedorObjetos. Numbers evaluate as decimal,
    /// whatever their CLR type.
    /// </summary>
    public class Nodo
    {
        public TiposNodo Tipo { get; private set; }
        public TokenValue Token { get; private set; }
        /// <summary>
        /// Operands in order. For a Cada form they are the amount, then the condition. For a call
        /// they are its arguments, which Parser appends after construction.
        /// </summary>
        public List<Nodo> Hijos { get; private set; }

        /// <summary>
        /// Object name, then property names (and the method name last, for a call).
        /// </summary>
        public List<TokenValue> Ruta { get; set; }

        public Nodo(TiposNodo tipo, TokenValue token, params Nodo[] hijos)
        {
            this.Tipo = tipo;
            this.Token = token;
            this.Hijos = hijos.ToList();
        }

        public object Evaluar(ContenedorObjetos contenedor)
        {
            string texto = Token.text;
            switch (Tipo)
            {
                case TiposNodo.valor_int:
                case TiposNodo.valor_float:
                    // Both literal kinds become decimal, parsed in the invariant culture because
                    // the lexer only puts a dot between digits: 1.5 gives 1.5m and 3 gives 3m.
                    return decimal.Parse(texto, CultureInfo.InvariantCulture);
                case TiposNodo.valor_string:
                    return texto.Substring(1, texto.Length - 2);
                case TiposNodo.valor_bool:
                    return texto.Equals("true", StringComparison.OrdinalIgnoreCase);
                case TiposNodo.variableNegocio:
                    // Drops the $ before the lookup, so an undefined variable raises
                    // NoHayInformacionException rather than a syntax error.
                    return contenedor.GetVariable(texto.Substring(1));
                case TiposNodo.propiedad:
                    return LeerRuta(contenedor, Ruta.Count);
                case TiposNodo.llamadoFuncion:
                    // For a call the last path segment is the method name, so only the segments
                    // before it are read to get the target. DateFunctions.Hoy() reads just the
                    // DateFunctions object.
                    return Llamar(LeerRuta(contenedor, Ruta.Count - 1), contenedor);
                case TiposNodo.or:
                    // C# short-circuiting means the right operand is not evaluated when the left
                    // one already decides the result. A right side that would lack information
                    // then never throws.
                    return Logico(contenedor, 0) || Logico(contenedor, 1);
                case TiposNodo.and:
                    return Logico(contenedor, 0) && Logico(contenedor, 1);
                case TiposNodo.not:
                    return !Logico(contenedor, 0);
                case TiposNodo.opuesto:
                    return -Numero(contenedor, 0);
                case TiposNodo.mas:
                    return Numero(contenedor, 0) + Numero(contenedor, 1);
                case TiposNodo.menos:
                    return Numero(contenedor, 0) - Numero(contenedor, 1);
                case TiposNodo.por:
                    return Numero(contenedor, 0) * Numero(contenedor, 1);
                case TiposNodo.dividido:
                    return Numero(contenedor, 0) / Numero(contenedor, 1);
                case TiposNodo.mod:
                    return Numero(contenedor, 0) % Numero(contenedor, 1);
                case TiposNodo.startWith:
                    return Texto(contenedor, 0).StartsWith(Texto(contenedor, 1), StringComparison.OrdinalIgnoreCase);
                case TiposNodo.like:
                    // Builds an anchored regex: Regex.Escape leaves % and _ as they are, and they
                    // then become .* and a single dot. So 'AB%' gives ^AB.*$, which matches ABC,
                    // and also ab because case is ignored.
                    string patron = "^" + Regex.Escape(Texto(contenedor, 1)).Replace("%", ".*").Replace("_", ".") + "$";
                    return Regex.IsMatch(Texto(contenedor, 0), patron, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                case TiposNodo.Cada:
                case TiposNodo.CadaMismo:
                case TiposNodo.CadaSumaImporte:
                    return EvaluarCada(contenedor);
                default:
                    // Comparison kinds fall through to here.
                    return Comparar(contenedor);
            }
        }

        private object LeerRuta(ContenedorObjetos contenedor, int largo)
        {
            // Ruta[0] must be an object registered with setProperty. Each further name up to largo
            // segments is then read by reflection.
            object valor = contenedor.GetObjeto(Ruta[0]);
            for (int i = 1; i < largo; i++)
            {
                if (valor == null)
                    throw new NoHayInformacionException(string.Format("No hay información de '{0}'.", Ruta[i - 1].text));
                valor = LeerPropiedad(valor, Ruta[i]);
            }
            if (valor == null)
                throw new NoHayInformacionException(string.Format("No hay información de '{0}'.", Ruta[largo - 1].text));
            return valor;
        }

        internal static object LeerPropiedad(object objeto, TokenValue nombre)
        {
            // GetProperty matches the public property name with its exact case. A missing property
            // raises a plain exception, which ProcesadorReglas does not catch.
            var propiedad = objeto.GetType().GetProperty(nombre.text);
            if (propiedad == null)
                throw Lexer.ErrorSintaxis(nombre, "Propiedad desconocida");
            return Normalizar(propiedad.GetValue(objeto, null));
        }

        private object Llamar(object objeto, ContenedorObjetos contenedor)
        {
            // Arguments are evaluated first so that their count can pick the method. The first
            // public method with that name and parameter count is used, whatever its parameter
            // types.
            var argumentos = Hijos.Select(h => h.Evaluar(contenedor)).ToArray();
            var metodo = objeto.GetType().GetMethods()
                .FirstOrDefault(m => m.Name == Token.text && m.GetParameters().Length == argumentos.Length);
            if (metodo == null)
                throw Lexer.ErrorSintaxis(Token, "Función desconocida");
            var parametros = metodo.GetParameters();
            for (int i = 0; i < argumentos.Length; i++)
                argumentos[i] = Convert.ChangeType(argumentos[i], parametros[i].ParameterType, CultureInfo.InvariantCulture);
            // The int results of the DateFunctions methods come back as decimal here.
            return Normalizar(metodo.Invoke(objeto, argumentos));
        }

        /// <summary>
        /// Any CLR number becomes a decimal.
        /// </summary>
        private static object Normalizar(object valor)
        {
            if (valor == null)
                return null;
            var codigo = Type.GetTypeCode(valor.GetType());
            // SByte through Decimal covers the numeric TypeCodes. Enums report their underlying
            // code, so they are excluded explicitly and keep their enum type. Bool, char and
            // DateTime fall outside the range.
            if (codigo >= TypeCode.SByte && codigo <= TypeCode.Decimal && !(valor is Enum))
                return Convert.ToDecimal(valor, CultureInfo.InvariantCulture);
            return valor;
        }

        private T Operando<T>(ContenedorObjetos contenedor, int indice)
        {
            object valor = Hijos[indice].Evaluar(contenedor);
            // No conversion happens here: the value must already have type T. So 'A' + 1, or a
            // bool used as a number, fails and names the child's token.
            if (!(valor is T))
                throw Lexer.ErrorSintaxis(Hijos[indice].Token, "Tipo de operando inválido");
            return (T)valor;
        }

        private bool Logico(ContenedorObjetos contenedor, int indice)
        {
            return Operando<bool>(contenedor, indice);
        }

        private decimal Numero(ContenedorObjetos contenedor, int indice)
        {
            return Operando<decimal>(contenedor, indice);
        }

        private string Texto(ContenedorObjetos contenedor, int indice)
        {
            return Operando<string>(contenedor, indice);
        }

        private bool Comparar(ContenedorObjetos contenedor)
        {
            object izquierdo = Hijos[0].Evaluar(contenedor);
            object derecho = Hijos[1].Evaluar(contenedor);
            int resultado;
            // Strings compare without case. Other values need the same runtime type, so decimal
            // against decimal or DateTime against DateTime works, but a date against a number
            // fails.
            if (izquierdo is string && derecho is string)
                resultado = string.Compare((string)izquierdo, (string)derecho, StringComparison.OrdinalIgnoreCase);
            else if (izquierdo is IComparable && izquierdo.GetType() == derecho.GetType())
                resultado = ((IComparable)izquierdo).CompareTo(derecho);
            else
                throw Lexer.ErrorSintaxis(Token, "Tipo de operando inválido");

            // Booleans only allow = and <>. Any ordering comparison on them fails after CompareTo
            // has run.
            if (izquierdo is bool && Tipo != TiposNodo.igual && Tipo != TiposNodo.distinto)
                throw Lexer.ErrorSintaxis(Token, "Tipo de operando inválido");

            switch (Tipo)
            {
                case TiposNodo.menor: return resultado < 0;
                case TiposNodo.menorOIgual: return resultado <= 0;
                case TiposNodo.mayor: return resultado > 0;
                case TiposNodo.mayorOIgual: return resultado >= 0;
                case TiposNodo.distinto: return resultado != 0;
                // igual, and any other kind that reaches here, tests equality.
                default: return resultado == 0;
            }
        }

        /// <summary>
        /// Cada: whole times the amount fits in the count of items meeting the condition.
        /// CadaMismo: the same per article, summed. CadaSumaImporte: whole times the amount fits in
        /// the summed price of the items meeting the condition. Inside it, Item is the item at hand.
        /// </summary>
        private decimal EvaluarCada(ContenedorObjetos contenedor)
        {
            // The amount is evaluated once, before the loop, with no Item bound.
            decimal cantidad = Numero(contenedor, 0);
            var cumplen = new List<object>();
            foreach (object item in contenedor.Items)
            {
                // setProperty replaces the previous Item, so the condition sees the current item.
                // The name is removed once the loop ends.
                contenedor.setProperty("Item", item);
                if (Logico(contenedor, 1))
                    cumplen.Add(item);
            }
            contenedor.QuitarObjeto("Item");

            if (Tipo == TiposNodo.Cada)
                return Math.Floor(cumplen.Count / cantidad);
            if (Tipo == TiposNodo.CadaMismo)
                return cumplen.GroupBy(i => LeerPropiedad(i, new TokenValue(contenedor.PropiedadArticulo, Token.lineBegin, Token.charBegin)))
                    .Sum(g => Math.Floor(g.Count() / cantidad));
            // Prices are decimals after Normalizar, so the cast holds. Prices of 120 and 130 at an
            // amount of 100 give floor(250/100) = 2.
            var importe = cumplen.Sum(i => (decimal)LeerPropiedad(i, new TokenValue(contenedor.PropiedadPrecio, Token.lineBegin, Token.charBegin)));
            return Math.Floor(importe / cantidad);
        }
    }
}
