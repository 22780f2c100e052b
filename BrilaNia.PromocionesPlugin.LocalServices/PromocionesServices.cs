/*
 * Serves the local promotions operations. Each operation checks the calling point of sale against
 * the active cash registers held in the static state of PromocionesService. AnalizeInvoice runs an
 * invoice through the rule processor against the active promotion group. ConfirmInvoice reuses
 * that analysis and, when the company sends invoices and some action grants a discount, queues the
 * invoice as an XML file in a Send folder. CalculateComission takes its percentage from the active
 * commission group, filtered by employee type. Most operations turn exceptions into faults through
 * Util.GetFaultAndLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BrilaNia.PromocionesPlugin.PromocionesUtils;
using System.IO;
using MileLio.ParserReglas;
using MileLio.CommisionsEngine;
using RuleFunctions;
using Brilania.PromocionesCommons;
using BrilaNia.PromocionesPlugin.LocalServices.AdminServiceReference;
using MileLio.Commons.Utils;

namespace BrilaNia.PromocionesPlugin.LocalServices
{
    /// <summary>
    /// These attributes register the listed types with the data contract serializer, so they can
    /// travel as parameters, results or faults of the service contract.
    /// </summary>
    [KnownType(typeof(PromocionEnGrupo))]
    [KnownType(typeof(PromocionesGrupo))]
    [KnownType(typeof(LoginResult))]
    [KnownType(typeof(PromoAction))]
    [KnownType(typeof(Promocion))]
    [KnownType(typeof(PlanPagos))]
    [KnownType(typeof(SecurityTokenExpiredExcepcion))]
    [KnownType(typeof(SecurityTokenInvalidExcepcion))]
    [KnownType(typeof(UnhandledAppExcepcion))]
    [KnownType(typeof(BusinessAppExcepcion))]
    [KnownType(typeof(SerializableDictionary))]
    [KnownType(typeof(Caja))]
    [KnownType(typeof(Empresa))]
    [KnownType(typeof(Sucursal))]
    [KnownType(typeof(Invoice))]
    [KnownType(typeof(InvoiceArticle))]
    /// <summary>
    /// Servicio interno de promociones
    /// </summary>
    public class PromocionesServices : IPromocionesServices
    {

        /// <summary>
        /// Checks the point of sale first, then returns the promotions of the active group as they
        /// are held in shared state.
        /// </summary>
        public PromocionEnGrupo[] GetActivePromotions(string pos)
        {
            try
            {
                ValidatePOS(pos);

                var grupo = PromocionesService.GrupoPromocionesActivo;
                // No active group yields an empty array rather than null, so callers can iterate
                // the result directly.
                if (grupo == null) return new PromocionEnGrupo[0];

                return grupo.PromocionesEnGrupo;
            }
            catch (Exception e)
            {
                throw Util.GetFaultAndLog(e);
            }

        }

        /// <summary>
        /// Codes are compared in upper case, so "caja1" matches "CAJA1". A missing register list or
        /// no match throws, and the error text names the rejected code.
        /// </summary>
        private Caja ValidatePOS(string pos)
        {
            if (PromocionesService.CajasActivas == null || !PromocionesService.CajasActivas.Where(x => x.Codigo.ToUpper() == pos.ToUpper()).Any())
                throw new Exception(String.Format("La caja {0} no está habilitada.", pos));

            // If several registers share a code, the first match is the one returned.
            return PromocionesService.CajasActivas.Where(x => x.Codigo.ToUpper() == pos.ToUpper()).First();

        }

        /// <summary>
        /// Método que analiza una factura y genera el PromoAction para los distintos servicios.
        /// </summary>
        public PromoAction[] AnalizeInvoice(Invoice invoice, long[] promotionsNOTApply, string pos)
        {
            try
            {
                ValidatePOS(pos);

                if (invoice == null)
                    throw new ArgumentNullException("factura");

                // One timestamp is used for every validity check, so all variables are judged at
                // the same instant. A null ValidoHasta means the variable has no end date.
                DateTime d = DateTime.Now;
                //Crear contenedor variables negocio
                List<VariableNegocio> listaVariablesNegocio = PromocionesService.VariablesNegocio
                    .Where(v => v.ValidoDesde <= d && (v.ValidoHasta >= d || v.ValidoHasta == null))
                    .ToList();

                // The container joins the invoice with the current business variables.
                // DateFunctions is added under that name so rule expressions can use it.
                ContenedorObjetos contenedorObjetos = ProcesadorReglas.getInstance().CreateContenedorObjetos<VariableNegocio>(invoice, listaVariablesNegocio);
                contenedorObjetos.setProperty("DateFunctions", new DateFunctions());

                List<PromoAction> promosResult = new List<PromoAction>();

                if (PromocionesService.GrupoPromocionesActivo != null)
                {
                    // The promotions the caller excludes start the list, so they never apply.
                    List<long> deshabilitarPromo = new List<long>(promotionsNOTApply ?? new long[0]);

                    // Only enabled promotions are taken, in ascending Orden, so an earlier
                    // promotion can disable later ones before they run.
                    foreach (var promo in PromocionesService.GrupoPromocionesActivo.PromocionesEnGrupo
                        .Where(x => x.Promocion.Habilitada)
                        .OrderBy(x => x.Orden))
                    {
                        //si la promo no puede aplicar, continuamos.
                        if (deshabilitarPromo.Contains(promo.IDPromocion))
                            continue;

                        // A null result means the promotion's rules did not match. An empty list
                        // means they matched but produced no actions.
                        var ret = ProcesadorReglas.getInstance().ExecutePromo(promo.Promocion, invoice, contenedorObjetos);

                        //si el match de reglas no se cumple, sigo.  
                        if (ret == null)
                            continue;


                        // Only a promotion that produced actions disables the ones it lists. For
                        // example, if A (Orden 1) disables B (Orden 2) and A yields an action, B
                        // is skipped. A promotion already evaluated is not undone.
                        if (ret.Any())
                            deshabilitarPromo.AddRange(promo.PromocionesDeshabilita.Select(x => x.IDPromocion));

                        // Each action is stamped with its promotion id. The screen message is
                        // copied only for actions that ask to show it.
                        ret.ForEach(x => { x.PromoID = promo.IDPromocion; if (x.ShowMessage) x.Message = promo.Promocion.MensajePantalla; });

                        promosResult.AddRange(ret);

                    }
                }

                return promosResult.ToArray();
            }
            catch (Exception e)
            {
                throw Util.GetFaultAndLog(e);
            }
        }

        /// <summary>
        /// Método para enviar la factura a Promodevel
        /// </summary>
        public PromoAction[] ConfirmInvoice(Invoice invoice, long[] promotionsNOTApply, string pos)
        {
            try
            {
                // The null check runs before the point-of-sale check here, the reverse of
                // AnalizeInvoice. AnalizeInvoice then validates the register again.
                if (invoice == null)
                    throw new ArgumentNullException("factura");

                var caja = ValidatePOS(pos);

                var promosResult = AnalizeInvoice(invoice, promotionsNOTApply, pos);

                // An invoice is queued only when the company sends invoices and at least one
                // action has a positive discount. Other invoices are just analysed.
                if (PromocionesService.EmpresaEnviaFacturas)
                {
                    bool tieneDescuento = promosResult.Any(x => x.Discount > 0);

                    if (tieneDescuento)
                        AddFacturaToSend(invoice, promosResult, caja, promotionsNOTApply);
                }

                return promosResult;
            }
            catch (Exception e)
            {
                throw Util.GetFaultAndLog(e);
            }
        }

        /// <summary>
        /// Creates the Send folder on demand and writes one XML file per invoice number.
        /// InvoicePrivate carries the invoice fields plus the register and company ids taken from
        /// the validated register.
        /// </summary>
        private void AddFacturaToSend(Invoice invoice, PromoAction[] promosResult, Caja pos, long[] promotionsNOTApply)
        {
            if (invoice == null)
                throw new ArgumentNullException("factura");

            if (!Directory.Exists(Util.GetApplicationPath() + "Send\\"))
                Directory.CreateDirectory(Util.GetApplicationPath() + "Send\\");


            string filePath = GetSendFilePath(invoice);

            // An invoice whose file still waits in the folder cannot be queued again, so
            // confirming the same invoice number twice before sending raises a business fault.
            if (System.IO.File.Exists(filePath))
                throw Util.GetFault<BusinessAppExcepcion>(new BusinessAppExcepcion(String.Format("Invoice id {0} is pending for send.", invoice.InvoiceNumber)));

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(InvoicePrivate));

            var inv = new InvoicePrivate()
            {
                BranchID = invoice.BranchID,
                Client = invoice.Client,
                Date = invoice.Date,
                IDCaja = pos.IDCaja,
                IDEmpresa = pos.Sucursal.IDEmpresa,
                SellerID = invoice.SellerID,
                Total = invoice.Total,
                InvoiceNumber = invoice.InvoiceNumber
            };

            // Null items are dropped, and only the item fields listed here are kept.
            inv.Items = (from item in invoice.Items where item != null select new InvoiceItemPrivate() { ArticleCode = item.ArticleCode, InvoiceArticleID = item.InvoiceArticleID, IsReturnItem = item.IsReturnItem, ItemUnitPrice = item.ItemUnitPrice }).ToArray();
            // An id appears once per discount action, so a promotion with two discount actions is
            // listed twice.
            inv.PromocionesAplicadasList = (from x in promosResult where x.Discount > 0 select x.PromoID).ToArray();
            inv.PromocionesNOAplicadas = promotionsNOTApply;
            // The stored discount is the largest DISCOUNT action's value, not the sum. For
            // example, discounts 5 and 10 store 10.
            inv.PromoDiscount = (double)promosResult.Where(x => x.Action == PromoActionsEnum.DISCOUNT).MaxIfAny(x => x.Discount);

            using (var stream = new StreamWriter(filePath))
                serializer.Serialize(stream, inv);
        }

        /// <summary>
        /// Builds the file path from the invoice number and resolves it. The file's folder must
        /// equal the Send folder, compared without regard to case, so a number that resolves
        /// elsewhere is rejected. For example, "123" gives Send\Factura_123.xml and passes.
        /// </summary>
        private static string GetSendFilePath(Invoice invoice)
        {
            // Trailing separators are trimmed so the comparison with GetDirectoryName's result is
            // not thrown off by a final backslash.
            string sendFolder = Path.GetFullPath(Util.GetApplicationPath() + "Send\\").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string filePath = Path.GetFullPath(Path.Combine(sendFolder, "Factura_" + invoice.InvoiceNumber + ".xml"));
            string fileFolder = (Path.GetDirectoryName(filePath) ?? String.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            if (!String.Equals(fileFolder, sendFolder, StringComparison.OrdinalIgnoreCase))
                throw Util.GetFault<BusinessAppExcepcion>(new BusinessAppExcepcion(String.Format("Invoice id {0} is not valid.", invoice.InvoiceNumber)));

            return filePath;
        }

        /// <summary>
        /// Método para calcular comisiones de una factura
        /// </summary>
        public double CalculateComission(Invoice invoice, string sellerEmployeeType, string pos)
        {
            // Exceptions here reach the caller without going through GetFaultAndLog. With no
            // active commission group the result is 0.
            ValidatePOS(pos);

            if (invoice == null)
                throw new ArgumentNullException("factura");

            DateTime d = DateTime.Now;
           
            //Crear contenedor variables negocio
            List<VariableNegocio> listaVariablesNegocio = PromocionesService.VariablesNegocio
                .Where(v => v.ValidoDesde <= d && (v.ValidoHasta >= d || v.ValidoHasta == null))
                .ToList();

            ContenedorObjetos contenedorObjetos = ProcesadorReglas.getInstance().CreateContenedorObjetos<VariableNegocio>(invoice, listaVariablesNegocio);
            contenedorObjetos.setProperty("DateFunctions", new DateFunctions());

            if (PromocionesService.GrupoComisionesActivo != null)
            {
                //tipo empleado configurado para comisionar en promodevel
                var tipoEmpleadoComision = PromocionesService.TiposEmpleado.Where(x => x.Codigo.ToUpper() == sellerEmployeeType.ToUpper()).FirstOrDefault();

                // Candidates are promotions with no employee type or with the seller's type,
                // highest percentage first. For example, 5% and 3% arrive in that order.
                var promosOrderedByPtaje =
                    PromocionesService.GrupoComisionesActivo.PromocionesEnGrupo
                    .Where(x => x.IDTipoEmpleado == null || tipoEmpleadoComision == null || x.IDTipoEmpleado == tipoEmpleadoComision.IDTipoEmpleado)
                    .OrderByDescending(x => x.PtajeComision)
                    .ToList();


                var comision = ProcesadorReglas.getInstance().GetComsReglaThatApplies(invoice,promosOrderedByPtaje, listaVariablesNegocio);

                // The percentage of the returned rule is the result. No applicable rule gives 0.
                if (comision != null)
                    return comision.PtajeComision;
            }

            return 0;
        }

        /// <summary>
        /// Fuerza al proceso de sincronización de reglas desde PromodevelWS para que se inicie. 
        /// </summary>
        public void ForceRefreshConfiguration()
        {
            // Runs the configuration download at once, and reports its failure to the caller as a
            // fault.
            try { PromocionesService.DownloadConfiguration(); }
            catch (Exception e) { throw Util.GetFaultAndLog(e); }
        }



        /// <summary>
        /// Fuerza al proceso de envío de facturas a Promodevel a reiniciar
        /// </summary>
        public void ForceSendInvoices()
        {
            // Runs invoice sending at once, and reports its failure as a fault.
            try { PromocionesService.SendInvoices(); }
            catch (Exception e) { throw Util.GetFaultAndLog(e); }
        }
    }
}
