/*
 * Internal exception for drawing errors that wraps only a message string.
 */
using System;

namespace Jalromex.Drawing
{
    class DrawingException : Exception
    {
        public DrawingException(string s)
            : base(s)
        {

        }
    }
}
