/*
 * Logging contract with debug, info and warning messages, plus failures given as exceptions or
 * text.
 */
using System;

namespace Mimedor.BralaVo.CrossCutting
{
    public interface ILog
    {
        void Debug(string message);
        void Failure(Exception exception);

        void Failure(string exceptionMessage);
        void Info(string message);
        void Warning(string message);
    }
}
