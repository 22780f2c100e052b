/*
 * Tax registration kinds CUIT and RUT; CUIT is the zero default value.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoRegistroImpositivo
    {
        CUIT = 0,
        RUT = 1
    }
}
