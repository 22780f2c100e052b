/*
 * Exception for coding errors; its message gets a fixed prefix ahead of the given text.
 */
namespace MileLio.Commons.Exceptions
{
    using System;
    using System.Diagnostics;

    public  class ErrorDeProgramacionException: System.Exception
    {
        public ErrorDeProgramacionException(string error)
            : base("ERROR DE PROGRAMACIÓN: " + error)
        {
            // Pauses an attached debugger as soon as the exception is built, before it is thrown.
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
         }
    }
}
