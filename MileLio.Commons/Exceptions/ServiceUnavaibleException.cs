/*
 * Business exception that wraps a failed service call with a fixed resource message and the ERROR
 * type.
 */
namespace MileLio.Commons.Exceptions
{
    using System;
    using MileLio.Commons.Properties;

    public class ServiceUnavaibleException : BusinessException
    {
        public ServiceUnavaibleException(Exception ex): base(ExceptionsMsgs.ServiceUnavailable, ex, ExceptionType.ERROR)
        {
        }

    }
}
