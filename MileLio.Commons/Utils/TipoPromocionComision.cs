/*
 * Separates PROMOCION from COMISION, numbered 0 and 1; PROMOCION is the default.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoPromocionComision
    {
        PROMOCION = 0,
        COMISION = 1
    }
}
