/*
 * Declares a drawing batch holding only a private enum of three OpenGL submission modes.
 */
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.Drawing
{
    class Batch
    {
        enum HardwareImplementation
        {
            ImmediateMode,
            VertexArray,
            VertexBufferObject
        }
    }
}
