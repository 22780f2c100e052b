/*
 * Data contract for an unexpected error that carries only a message.
 */
namespace MileLio.Commons.Exceptions.Service
{
    using System.Runtime.Serialization;

    [DataContract]
    public class UnhandledFault
    {
        /// <summary>
        /// A null message is left out of the serialized output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Message { get; set; }

        public UnhandledFault(string message)
        {
            this.Message = message;
        }
    }
}
