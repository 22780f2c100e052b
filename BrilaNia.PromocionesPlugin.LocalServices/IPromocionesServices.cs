using System.ServiceModel;
using BrilaNia.PromocionesPlugin.LocalServices.AdminServiceReference;
using Brilania.PromocionesCommons;
using BrilaNia.PromocionesPlugin.PromocionesUtils;

namespace BrilaNia.PromocionesPlugin.LocalServices
{
    /// <summary>
    /// Interfaz de servicios locales para plugin de promociones de impulso
    /// </summary>
    [ServiceContract]
    public interface IPromocionesServices
    {
        /// <summary>
        /// Devuelve las promociones válidas
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SecurityTokenExpiredExcepcion))]
        [FaultContract(typeof(SecurityTokenInvalidExcepcion))]
        [FaultContract(typeof(BusinessAppExcepcion))]
        [FaultContract(typeof(UnhandledAppExcepcion))]
        PromocionEnGrupo[] GetActivePromotions(string pos);

        /// <summary>
        /// examina un trabajo (que ya ha sido facturado) para ver si aplica alguna promoción. devuelve la lista de promociones aplicadas
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SecurityTokenExpiredExcepcion))] 
        [FaultContract(typeof(SecurityTokenInvalidExcepcion))] 
        [FaultContract(typeof(BusinessAppExcepcion))] 
        [FaultContract(typeof(UnhandledAppExcepcion))] 
        PromoAction[] AnalizeInvoice(Invoice invoice, long[] promotionsNOTApply, string pos);

        /// <summary>
        /// examina un trabajo (que ya ha sido facturado) para ver si aplica alguna promoción, y la aplica en caso afirmativo. devuelve la lista de promociones aplicadas
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SecurityTokenExpiredExcepcion))] 
        [FaultContract(typeof(SecurityTokenInvalidExcepcion))]
        [FaultContract(typeof(BusinessAppExcepcion))] 
        [FaultContract(typeof(UnhandledAppExcepcion))] 
        PromoAction[] ConfirmInvoice(Invoice invoice, long[] promotionsNOTApply, string pos);

        /// <summary>
        /// calcula la comisión de un trabajo para un empleado de una colaboración determinada
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SecurityTokenExpiredExcepcion))] 
        [FaultContract(typeof(SecurityTokenInvalidExcepcion))] 
        [FaultContract(typeof(BusinessAppExcepcion))] 
        [FaultContract(typeof(UnhandledAppExcepcion))] 
        double CalculateComission(Invoice invoice, string sellerEmployeeType, string pos);

        /// <summary>
        /// fuerza una actualización de toda la configuración del servicio
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SecurityTokenExpiredExcepcion))] 
        [FaultContract(typeof(SecurityTokenInvalidExcepcion))] 
        [FaultContract(typeof(BusinessAppExcepcion))] 
        [FaultContract(typeof(UnhandledAppExcepcion))] 
        void ForceRefreshConfiguration();

        /// <summary>
        /// fuerza el envío de facturas que no se pudieron enviar en su momento
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SecurityTokenExpiredExcepcion))]
        [FaultContract(typeof(SecurityTokenInvalidExcepcion))]
        [FaultContract(typeof(BusinessAppExcepcion))] 
        [FaultContract(typeof(UnhandledAppExcepcion))] 
        void ForceSendInvoices();
    }
}
