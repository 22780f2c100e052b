/*
 * Serializable data contract that carries a business error message and its ExceptionType across a
 * service boundary.
 */
namespace MileLio.Commons.Exceptions.Service
{
    using System.Runtime.Serialization;

    [DataContract]
    public class BusinessFault
    {
        /// <summary>
        /// With EmitDefaultValue false, a null message or a default enum value is left out of the
        /// serialized output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Message { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ExceptionType ExceptionType { get; set; }

        public BusinessFault(string message, ExceptionType type)
        {
            this.Message = message;
            this.ExceptionType = type;
        }
  }
}    
