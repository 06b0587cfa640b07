/*
 * Exception raised by DABatchConsumer for serialization and upload failures, optionally wrapping
 * the underlying cause.
 */
using System;

namespace ETModel
{
    public class DAException : Exception
    {
        public DAException(string message) : base(message)
        {

        }

        public DAException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
