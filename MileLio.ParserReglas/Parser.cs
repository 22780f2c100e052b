/*
 * Turns the tokens from Lexer into a tree of Nodo by recursive descent, with one method per
 * precedence level that calls the next tighter level for its operands. The parser keeps a single
 * position in the token list: Actual reads the current token, and Consumir moves past it, checking
 * it when a text is expected. Parse requires the whole input to be used, which depends on the
 * empty end token being last. Binary levels loop and so build left-associative trees, while
 * comparisons take at most one operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MileLio.ParserReglas
{
    /// <summary>
    /// Recursive-descent parser of a rule. Precedence, lowest first: or; and; not; comparisons,
    /// startWith and like; + and -; *, / and %; unary minus; parentheses. Keywords ignore case.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Keyed by token text without case, so LIKE and startwith also match.
        /// </summary>
        private static readonly Dictionary<string, TiposNodo> Comparaciones = new Dictionary<string, TiposNodo>(StringComparer.OrdinalIgnoreCase)
        {
            { "=", TiposNodo.igual }, { "<>", TiposNodo.distinto }, { "<", TiposNodo.menor }, { "<=", TiposNodo.menorOIgual },
            { ">", TiposNodo.mayor }, { ">=", TiposNodo.mayorOIgual }, { "startWith", TiposNodo.startWith }, { "like", TiposNodo.like }
        };
        private static readonly Dictionary<string, TiposNodo> FormasCada = new Dictionary<string, TiposNodo>(StringComparer.OrdinalIgnoreCase)
        {
            { "Cada", TiposNodo.Cada }, { "CadaMismo", TiposNodo.CadaMismo }, { "CadaSumaImporte", TiposNodo.CadaSumaImporte }
        };
        /// <summary>
        /// Words that cannot begin a property path.
        /// </summary>
        private static readonly string[] PalabrasReservadas = { "or", "and", "not", "startWith", "like" };

        private readonly List<TokenValue> tokens;
        /// <summary>
        /// Index of the current token. Only Consumir advances it.
        /// </summary>
        private int posicion;

        private Parser(List<TokenValue> tokens)
        {
            this.tokens = tokens;
        }

        public static Nodo Parse(string texto)
        {
            var parser = new Parser(Lexer.Tokens(texto));
            var nodo = parser.ParseOr();
            // Anything left before the end token is reported here, such as the second < in 1 < 2 <
            // 3.
            if (parser.Actual.text != "")
                throw Lexer.ErrorSintaxis(parser.Actual, "Token inesperado");
            return nodo;
        }

        private TokenValue Actual
        {
            get { return tokens[posicion]; }
        }

        private bool Es(string texto)
        {
            return string.Equals(Actual.text, texto, StringComparison.OrdinalIgnoreCase);
        }

        private TokenValue Consumir(string esperado)
        {
            if (esperado != null && !Es(esperado))
                throw Lexer.ErrorSintaxis(Actual, "Se esperaba '" + esperado + "'");
            // Returns the consumed token, which becomes the node's token for error positions.
            return tokens[posicion++];
        }

        private Nodo ParseOr()
        {
            var nodo = ParseAnd();
            while (Es("or"))
                nodo = new Nodo(TiposNodo.or, Consumir(null), nodo, ParseAnd());
            return nodo;
        }

        private Nodo ParseAnd()
        {
            var nodo = ParseNot();
            while (Es("and"))
                nodo = new Nodo(TiposNodo.and, Consumir(null), nodo, ParseNot());
            return nodo;
        }

        private Nodo ParseNot()
        {
            // not calls itself, so not not x works. It binds looser than comparisons, so not a = b
            // means not (a = b).
            if (Es("not"))
                return new Nodo(TiposNodo.not, Consumir(null), ParseNot());
            return ParseComparacion();
        }

        private Nodo ParseComparacion()
        {
            var nodo = ParseSuma();
            TiposNodo tipo;
            if (Comparaciones.TryGetValue(Actual.text, out tipo))
                nodo = new Nodo(tipo, Consumir(null), nodo, ParseSuma());
            return nodo;
        }

        private Nodo ParseSuma()
        {
            var nodo = ParseProducto();
            while (Es("+") || Es("-"))
                nodo = new Nodo(Es("+") ? TiposNodo.mas : TiposNodo.menos, Consumir(null), nodo, ParseProducto());
            return nodo;
        }

        private Nodo ParseProducto()
        {
            var nodo = ParseUnario();
            while (Es("*") || Es("/") || Es("%"))
                nodo = new Nodo(Es("*") ? TiposNodo.por : Es("/") ? TiposNodo.dividido : TiposNodo.mod, Consumir(null), nodo, ParseUnario());
            return nodo;
        }

        private Nodo ParseUnario()
        {
            if (Es("-"))
                return new Nodo(TiposNodo.opuesto, Consumir(null), ParseUnario());
            return ParsePrimario();
        }

        private Nodo ParsePrimario()
        {
            var token = Actual;
            string texto = token.text;
            if (texto == "(")
            {
                Consumir("(");
                var nodo = ParseOr();
                Consumir(")");
                return nodo;
            }
            if (texto.StartsWith("'"))
                return new Nodo(TiposNodo.valor_string, Consumir(null));
            // A lone $ is not a variable and falls through to the unexpected-token check below.
            if (texto.StartsWith("$") && texto.Length > 1)
                return new Nodo(TiposNodo.variableNegocio, Consumir(null));
            if (texto != "" && char.IsDigit(texto[0]))
                return new Nodo(texto.Contains(".") ? TiposNodo.valor_float : TiposNodo.valor_int, Consumir(null));
            if (Es("true") || Es("false"))
                return new Nodo(TiposNodo.valor_bool, Consumir(null));

            TiposNodo forma;
            // Cada forms are checked before names, so Cada, CadaMismo and CadaSumaImporte cannot
            // be object names. Each takes exactly an amount and a condition.
            if (FormasCada.TryGetValue(texto, out forma))
            {
                Consumir(null);
                Consumir("(");
                var cantidad = ParseOr();
                Consumir(",");
                var condicion = ParseOr();
                Consumir(")");
                return new Nodo(forma, token, cantidad, condicion);
            }

            // The end token, operators, literals and reserved words cannot start a path.
            if (texto == "" || !(char.IsLetter(texto[0]) || texto[0] == '_') || PalabrasReservadas.Contains(texto, StringComparer.OrdinalIgnoreCase))
                throw Lexer.ErrorSintaxis(token, "Token inesperado");

            var ruta = new List<TokenValue> { Consumir(null) };
            while (Es("."))
            {
                Consumir(".");
                // Each dot must be followed by a name.
                if (Actual.text == "" || !(char.IsLetter(Actual.text[0]) || Actual.text[0] == '_'))
                    throw Lexer.ErrorSintaxis(Actual, "Se esperaba un nombre");
                ruta.Add(Consumir(null));
            }
            if (!Es("("))
                return new Nodo(TiposNodo.propiedad, token) { Ruta = ruta };

            // A call needs an object to be called on, so a bare name followed by ( fails.
            if (ruta.Count < 2)
                throw Lexer.ErrorSintaxis(token, "Función desconocida");
            // The node's token is the method name that Nodo.Llamar looks up.
            var llamado = new Nodo(TiposNodo.llamadoFuncion, ruta[ruta.Count - 1]) { Ruta = ruta };
            Consumir("(");
            if (!Es(")"))
            {
                // Arguments are full expressions, appended to Hijos in order.
                llamado.Hijos.Add(ParseOr());
                while (Es(","))
                {
                    Consumir(",");
                    llamado.Hijos.Add(ParseOr());
                }
            }
            Consumir(")");
            return llamado;
        }
    }
}
