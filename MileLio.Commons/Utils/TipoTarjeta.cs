/*
 * Card kinds CREDITO and DEBITO; an unset field defaults to CREDITO.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoTarjeta
    {
        CREDITO = 0,
        DEBITO = 1
    }
}
