using System;
using System.Runtime.Serialization;

namespace BrilaNia.PromocionesPlugin.PromocionesUtils
{
    /// <summary>
    /// Clase base de operación de los dataContracts que se mostraran en las alertas
    /// </summary>
    [DataContract]
    public class AppFault
    {
        [DataMember]
        public string Message { get; set; }
        public AppFault() { }

        public AppFault(string message) 
        {
            this.Message = message;
        }
    }

    /// <summary>
    /// Indica que el Token de seguridad que el cliente eviao no es el esperado, esto puede a que el cliente viene con un viejo token, que aun no ha reiniciado.
    /// </summary>
    [DataContract]
    public class SecurityTokenInvalidExcepcion : AppFault
    {
        /// <summary>
        /// Fixed user-facing text; the client must restart to get a new token.
        /// </summary>
        public SecurityTokenInvalidExcepcion() : base("Código de seguridad inválido. Debe reiniciar la aplicación.") { }
    }

    /// <summary>
    /// Indica que el Token de seguridad que el cliente envio ha expirado y debe reiniciar la app.
    /// </summary>
    [DataContract]
    public class SecurityTokenExpiredExcepcion : AppFault
    {
        public SecurityTokenExpiredExcepcion() : base("La sesión ha expirado.Debe reiniciar la aplicación.") { }
    }

    /// <summary>
    /// Error generado por regla de negocio y en este caso el Message debe mostrarse amigablemente al usuario
    /// </summary>
    [DataContract]
    public class BusinessAppExcepcion : AppFault
    {
        public BusinessAppExcepcion() { }
        public BusinessAppExcepcion(string message) : base(message) { }
    }

    /// <summary>
    /// Error no esperado con el Message original del error
    /// </summary>
    [DataContract]
    public class UnhandledAppExcepcion : AppFault
    {

        /// <summary>
        /// Only the inner exception's message crosses the wire. A null inner exception becomes an
        /// empty string, not null.
        /// </summary>
        [DataMember]
        public string InnerExcepcionMessage { get; set; }
        public UnhandledAppExcepcion() { }
        public UnhandledAppExcepcion(string message) : base(message) { }
        public UnhandledAppExcepcion(string message, Exception inner) : base(message) 
        {
            this.InnerExcepcionMessage = inner != null ? inner.Message : "";
        }
    }
}
