/*
 * Three arqueo value kinds numbered 0 to 2; TIPO_MEDIO_PAGO is default.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoValorArqueo
    {
        TIPO_MEDIO_PAGO = 0,
        COMPROBANTES_ENTRADA = 1,
        COMPROBANTES_SALIDA = 2
    }
}
