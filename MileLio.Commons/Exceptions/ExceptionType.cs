namespace MileLio.Commons.Exceptions
{
    /// <summary>
    /// Kind of a business exception, sent with BusinessFault.
    /// </summary>
    public enum ExceptionType
    {
        ERROR = 0
    }
}
