/*
 * Lists SQL query parameter kinds with explicit integers, so each value holds regardless of
 * declaration order.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoParametroConsultaSQL
    {
        STRING = 0,
        BOOL = 1,
        INT = 2,
        DECIMAL = 3,
        ENTIDAD = 4,
        FECHA_DESDE = 5,
        LONG = 6,
        FECHA_HASTA = 7
    }
}
