/*
 * Ten rounding modes numbered 0 through 9; NINGUNO, at 0, is what an unset field of this type
 * holds.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoRedondeo
    {
        NINGUNO = 0,
        CENTECIMAS = 1,
        MEDIAS_DECIMAS = 2,
        DECIMAS = 3,
        CUARTOS = 4,
        MEDIOS_ENTEROS = 5,
        ENTEROS = 6,
        DECENAS = 7,
        CENTENAS = 8,
        ENTERO_ANTERIOR = 9
    }
}
