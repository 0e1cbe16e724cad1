/*
 * Exception for grammar rule errors; carries only the message text.
 */
using System;

namespace Jalromex.AI
{
    public class ScfgException : Exception
    {
        public ScfgException(string msg)
            : base(msg)
        {

        }
    }
}
