using System.Collections.Generic;
using System.Linq;
using Brilania.PromocionesCommons;
using BrilaNia.PromocionesPlugin.LocalServices.AdminServiceReference;
using MileLio.ParserReglas;
using RuleFunctions;

namespace MileLio.CommisionsEngine
{
    /// <summary>
    /// Evalúa las reglas de promociones y comisiones sobre una factura.
    /// </summary>
    public class ProcesadorReglas
    {
        private static readonly ProcesadorReglas instance = new ProcesadorReglas();

        public static ProcesadorReglas getInstance()
        {
            return instance;
        }

        /// <summary>
        /// A container holding the invoice as Factura, each business variable, and the invoice
        /// items for the Cada forms. Callers add DateFunctions.
        /// </summary>
        public ContenedorObjetos CreateContenedorObjetos<T>(Invoice invoice, List<T> variablesNegocio) where T : VariableNegocio
        {
            var contenedor = new ContenedorObjetos();
            contenedor.setProperty("Factura", invoice);
            foreach (var variable in variablesNegocio)
                contenedor.setVariable(variable.Nombre, variable.Valor, variable.Tipo);
            contenedor.setItems(invoice.Items, "ArticleCode", "ItemUnitPrice");
            return contenedor;
        }

        /// <summary>
        /// Null when the rule does not hold or meets no information. A discount gives one DISCOUNT
        /// action when its amount is above zero and none otherwise; a gift gives one GIFT action.
        /// </summary>
        public List<PromoAction> ExecutePromo(Promocion promocion, Invoice invoice, ContenedorObjetos contenedor)
        {
            try
            {
                if (!(bool)contenedor.Evaluar(promocion.Regla))
                    return null;

                var action = new PromoAction
                {
                    PromoID = promocion.IDPromocion,
                    ShowMessage = !string.IsNullOrWhiteSpace(promocion.MensajePantalla)
                };
                if (promocion.TipoPromocion == TipoPromocion.REGALO)
                {
                    action.Action = PromoActionsEnum.GIFT;
                    return new List<PromoAction> { action };
                }

                action.Action = PromoActionsEnum.DISCOUNT;
                action.Discount = (decimal)contenedor.Evaluar(promocion.Descuento);
                return action.Discount > 0 ? new List<PromoAction> { action } : new List<PromoAction>();
            }
            catch (NoHayInformacionException)
            {
                return null;
            }
        }

        /// <summary>
        /// The first commission whose rule holds, or null.
        /// </summary>
        public PromocionEnGrupo GetComsReglaThatApplies(Invoice invoice, List<PromocionEnGrupo> comisiones, List<VariableNegocio> variablesNegocio)
        {
            var contenedor = CreateContenedorObjetos(invoice, variablesNegocio);
            contenedor.setProperty("DateFunctions", new DateFunctions());
            return comisiones.FirstOrDefault(c => Cumple(c.Promocion.Regla, contenedor));
        }

        private static bool Cumple(string regla, ContenedorObjetos contenedor)
        {
            try
            {
                return (bool)contenedor.Evaluar(regla);
            }
            catch (NoHayInformacionException)
            {
                return false;
            }
        }
    }
}
