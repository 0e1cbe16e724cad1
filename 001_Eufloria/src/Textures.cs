/*
 * Declares an empty Textures class with no members.
 */
using Jalromex.Core;
using Jalromex.Maths;

using Tao.OpenGl;


namespace Eufloria
{
    class Textures
    {
    }
}
