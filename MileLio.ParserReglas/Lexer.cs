using System;
using System.Collections.Generic;

namespace MileLio.ParserReglas
{
    /// <summary>
    /// Splits the text of a rule into tokens. Text literals keep their quotes and business
    /// variables their $, so the parser tells them by their first character. The last token is
    /// always an empty one marking the end.
    /// </summary>
    public class Lexer
    {
        private static readonly string[] Operadores = { "<=", ">=", "<>", "<", ">", "=", "+", "-", "*", "/", "%", "(", ")", ",", "." };

        public static List<TokenValue> Tokens(string texto)
        {
            var tokens = new List<TokenValue>();
            int i = 0, linea = 1, columna = 1;
            while (i < texto.Length)
            {
                char c = texto[i];
                if (char.IsWhiteSpace(c))
                {
                    if (c == '\n') { linea++; columna = 0; }
                    i++; columna++;
                    continue;
                }
                int inicio = i;
                if (c == '\'')
                {
                    i = texto.IndexOf('\'', i + 1) + 1;
                    if (i == 0)
                        throw ErrorSintaxis(new TokenValue(texto.Substring(inicio), linea, columna), "Texto sin cerrar");
                }
                else if (char.IsDigit(c))
                {
                    while (i < texto.Length && char.IsDigit(texto[i])) i++;
                    if (i + 1 < texto.Length && texto[i] == '.' && char.IsDigit(texto[i + 1]))
                        do i++; while (i < texto.Length && char.IsDigit(texto[i]));
                }
                else if (char.IsLetter(c) || c == '_' || c == '$')
                {
                    do i++; while (i < texto.Length && (char.IsLetterOrDigit(texto[i]) || texto[i] == '_'));
                }
                else
                {
                    string op = Array.Find(Operadores, o => string.CompareOrdinal(texto, i, o, 0, o.Length) == 0);
                    if (op == null)
                        throw ErrorSintaxis(new TokenValue(c.ToString(), linea, columna), "Carácter inesperado");
                    i += op.Length;
                }
                tokens.Add(new TokenValue(texto.Substring(inicio, i - inicio), linea, columna));
                columna += i - inicio;
            }
            tokens.Add(new TokenValue("", linea, columna));
            return tokens;
        }

        /// <summary>
        /// An error at a token, giving the token, its line and its column.
        /// </summary>
        public static Exception ErrorSintaxis(TokenValue token, string motivo)
        {
            return new Exception(string.Format("{0}: '{1}' en línea {2}, columna {3}.", motivo, token.text, token.lineBegin, token.charBegin));
        }
    }
}
