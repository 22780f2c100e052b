/*
 * Two price list kinds, COMUN and PORCENTAJE, numbered 0 and 1.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoPreciosLista
    {
        COMUN = 0,
        PORCENTAJE = 1
    }
}
