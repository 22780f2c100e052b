/*
 * Three variable kinds, TEXTO, NUMERICA and FECHA, numbered 0 to 2.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoVariableNegocio
    {
        TEXTO = 0,
        NUMERICA = 1,
        FECHA = 2
    }
}
