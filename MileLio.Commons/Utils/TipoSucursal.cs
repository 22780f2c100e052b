/*
 * Four values numbered 0 to 3; EXCLUSIVO is what an unset field holds.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoSucursal
    {
        EXCLUSIVO = 0,
        OTRO = 1,
        OUTLET = 2,
        MULTIMARCA = 3
    }
}
