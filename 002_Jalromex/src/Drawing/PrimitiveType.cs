/*
 * Internal list of primitive kinds, from points to quads, for drawing code.
 */
using SdlDotNet.Graphics;
using Tao.OpenGl;

namespace Jalromex.Drawing
{
   internal enum PrimitiveType
    {
        Points,
        Lines,
        LineStrips,
        Triangles,
        TriangleStrips,
        TriangleFans,
        Quads

    }
}
