/*
 * Exception for maths errors, carrying only a message.
 */
using System;

namespace Jalromex.Maths
{
    public class MathsException : Exception
    {
        public MathsException(string s) : base(s) {}
    }

}
