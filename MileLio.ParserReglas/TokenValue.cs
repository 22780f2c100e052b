/*
 * Defines an exception that reports the text passed to it, and a token holding its text with the
 * line, character and file where it begins.
 */
using System;

/// <summary>
/// Clase para indicar que no hay información
/// </summary>
public class NoHayInformacionException : Exception
{
    private string msg;

    public NoHayInformacionException(string txt)
    {
        msg = txt;
    }

    /// <summary>
    /// Overridden because the base constructor gets no message, so this returns the stored text
    /// instead.
    /// </summary>
    public override string Message
    {
        get
        {
            return msg;
        }
    }
}

namespace MileLio.ParserReglas
{
    public class TokenValue
    {
        public int lineBegin;
        public int charBegin;
        public string text;
        public string fileName;

        public TokenValue(string txt, int lb, int cb, string fn)
        {
            this.lineBegin = lb;
            this.charBegin = cb;
            this.text = txt;
            this.fileName = fn;
        }

        public TokenValue(string txt, int lb, int cb)
        {
            this.lineBegin = lb;
            this.charBegin = cb;
            this.text = txt;
            this.fileName = "";
        }


        /// <summary>
        /// Printing or concatenating a token yields only its text, without its position.
        /// </summary>
        public override string ToString()
        {
            return this.text;
        }
    }
}
