/*
 * Four control record kinds numbered 0 to 3; DOCUMENTO_NORMAL is the zero default.
 */
namespace MileLio.Commons.Utils
{
    public enum TipoRegistroControl
    {
        DOCUMENTO_NORMAL = 0,
        ANULACION_FORMUALRIO = 1,
        REIMPRESION_FORMULARIO = 2,
        FORMULARIO_FALTANTE = 3
    }
}
