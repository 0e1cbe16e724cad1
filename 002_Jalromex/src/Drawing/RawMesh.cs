using System.Collections.Generic;

namespace Jalromex.Drawing
{
    /// <summary>
    /// Each array holds three indices, one per corner, into separate position, UV and normal lists.
    /// </summary>
    public class RawTriangle
    {
        public int[] mVerts = new int[3];
        public int[] mUVs = new int[3];
        public int[] mNorms = new int[3];
    }

    public class RawMesh
    {
        /// <summary>
        /// Left null until filled by the code that builds the mesh.
        /// </summary>
        public List<RawTriangle> mTrianglesByIndex;

        /// <summary>
        /// The name of the material this mesh is mapped to
        /// "" if none
        /// </summary>
        public string mMaterialName = "";
    }
}
