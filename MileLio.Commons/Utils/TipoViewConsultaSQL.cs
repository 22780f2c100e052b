/*
 * Two view kinds, GRID and PIVOT_GRID; GRID is the zero default.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoViewConsultaSQL
    {
        GRID = 0,
        PIVOT_GRID = 1
    }
}
