namespace MileLio.Commons.Exceptions
{
    using System;

    /// <summary>
    /// Error of a business rule, whose message can be shown to the user.
    /// </summary>
    public class BusinessException : Exception
    {
        public ExceptionType ExceptionType { get; private set; }

        public BusinessException(string message, Exception innerException, ExceptionType type)
            : base(message, innerException)
        {
            this.ExceptionType = type;
        }
    }
}
