/*
 * Wraps an exception so that its Message is kept and StackTrace holds the messages and stack
 * traces of the whole inner-exception chain.
 */
using System;
using System.Text;

namespace Mimedor.BralaVo.Agent.NodeIpcProxies
{
    public class SerializableException : Exception
    {
        public override string StackTrace { get; }

        public SerializableException(Exception e) : base(e.Message)
        {
            StackTrace = FlattenException(e);
        }

        /// <summary>
        /// Walks from the outer exception inward and appends a message line and a stack-trace line
        /// for each level. A two-level chain gives four lines, and a null exception gives an empty
        /// string.
        /// </summary>
        public static string FlattenException(Exception exception)
        {
            var stringBuilder = new StringBuilder();

            while (exception != null)
            {
                stringBuilder.AppendLine(exception.Message);
                stringBuilder.AppendLine(exception.StackTrace);

                exception = exception.InnerException;
            }

            return stringBuilder.ToString();
        }
    }
}
