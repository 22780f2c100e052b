using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MileLio.Commons.Utils;

namespace MileLio.ParserReglas
{
    /// <summary>
    /// What a rule is evaluated against: the objects it names, the business variables ($NAME) and
    /// the items that the Cada forms walk.
    /// </summary>
    public class ContenedorObjetos
    {
        private readonly Dictionary<string, object> objetos = new Dictionary<string, object>();
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        internal IEnumerable Items { get; private set; }
        internal string PropiedadArticulo { get; private set; }
        internal string PropiedadPrecio { get; private set; }

        public ContenedorObjetos()
        {
            Items = new object[0];
        }

        public void setProperty(string name, object value)
        {
            objetos[name] = value;
        }

        /// <summary>
        /// NUMERICA is read as a decimal and FECHA as a date, both in the invariant culture; TEXTO
        /// stays as text. A leading $ in the name is ignored.
        /// </summary>
        public void setVariable(string name, string value, TipoVariableNegocio tipo)
        {
            object valor = value;
            if (tipo == TipoVariableNegocio.NUMERICA)
                valor = decimal.Parse(value, CultureInfo.InvariantCulture);
            else if (tipo == TipoVariableNegocio.FECHA)
                valor = DateTime.Parse(value, CultureInfo.InvariantCulture);
            variables[name.TrimStart('$')] = valor;
        }

        public void setItems(IEnumerable items, string articleProperty, string priceProperty)
        {
            Items = items ?? new object[0];
            PropiedadArticulo = articleProperty;
            PropiedadPrecio = priceProperty;
        }

        /// <summary>
        /// Parses and evaluates a rule: a bool, decimal, string, DateTime or the object read.
        /// </summary>
        public object Evaluar(string regla)
        {
            return Parser.Parse(regla).Evaluar(this);
        }

        internal object GetVariable(string name)
        {
            object valor;
            if (!variables.TryGetValue(name, out valor))
                throw new NoHayInformacionException(string.Format("No hay información de la variable '${0}'.", name));
            return valor;
        }

        internal void QuitarObjeto(string name)
        {
            objetos.Remove(name);
        }

        internal object GetObjeto(TokenValue name)
        {
            object valor;
            if (!objetos.TryGetValue(name.text, out valor))
                throw Lexer.ErrorSintaxis(name, "Objeto desconocido");
            return valor;
        }
    }
}
