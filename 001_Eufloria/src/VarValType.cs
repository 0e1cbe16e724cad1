/*
 * Tags a variable value as none, string, int or float.
 */
using System;

namespace Eufloria
{
    public enum VarValType
    {
        None,
        String,
        Int,
        Float
    }
}
