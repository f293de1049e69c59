/*
 * A sealed exception type that carries only a caller-supplied message.
 */
using System;

namespace CalsaBex.Application
{
    public sealed class GitStatusNotLoadedException : Exception
    {
        public GitStatusNotLoadedException(string message) : base(message)
        {
        }
    }
}
