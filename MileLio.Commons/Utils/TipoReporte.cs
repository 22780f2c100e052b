/*
 * Nine report kinds numbered 0 to 8 with explicit values; DOCUMENTO is the zero default.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoReporte
    {
        DOCUMENTO = 0,
        VENTAS = 1,
        PRODUCTO = 2,
        CAJA = 3,
        PEDIDOS_REMITOS = 4,
        STOCK = 5,
        OTROS = 6,
        LISTADO_REMITOS = 7,
        LISTADO_FACTURAS = 8
    }
}
