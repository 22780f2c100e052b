/*
 * Four commission rule kinds numbered 0 to 3; FACTURA_VENDEDOR is the default.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoReglaComision
    {
        FACTURA_VENDEDOR = 0,
        MES_VENDEDOR = 1,
        FACTURA_ENCARGADO = 2,
        MES_ENCARGADO = 3
    }
}
