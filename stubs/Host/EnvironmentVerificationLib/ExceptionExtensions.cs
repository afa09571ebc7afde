// Stand-in for the test platform's environment library: which exceptions a caller may catch and go on after.
using System;
using System.Threading;

namespace VelreFen.Contest.EnvironmentVerificationLib
{
    public static class ExceptionExtensions
    {
        /// <summary>False for the exceptions after which the process cannot go on safely (out of memory, thread abort, ...).</summary>
        public static bool CanSwallow(this Exception exception) =>
            !(exception is OutOfMemoryException || exception is ThreadAbortException || exception is StackOverflowException
              || exception is AccessViolationException || exception is ThreadInterruptedException);
    }
}
