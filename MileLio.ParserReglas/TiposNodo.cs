/*
 * Lists the kinds of expression node: comparisons, logical and arithmetic operators, typed
 * literals, variable, call and property references, and further matching kinds.
 */
namespace MileLio.ParserReglas
{
    public enum TiposNodo
    {
       /// <summary>
       /// Declaration order fixes each member's underlying value, starting from 0 here.
       /// </summary>
       menor
        , menorOIgual 
        , mayor 
        , mayorOIgual 
        , distinto 
        , igual 
        , or 
        , and
        , not 
        , opuesto 
        , menos 
        , mas 
        , por 
        , dividido 
        , mod 
        , variableNegocio 
        , llamadoFuncion 
        , propiedad 
        , valor_float 
        , valor_int 
        , valor_string 
        , valor_bool
        , Cada
        , CadaMismo
        , CadaSumaImporte
        , startWith
        , like
        
    }
}
