/*
 * Promotion rule kinds REGALO and DESCUENTO; REGALO is the zero default value.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoReglaPromocion
    {
        REGALO = 0,
        DESCUENTO = 1
    }
}
