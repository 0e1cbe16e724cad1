/*
 * Loads a triangulated OBJ file into per-material submeshes and draws them through OpenGL.
 * SketchupModel.LoadObj reads the material data, then parses vertices, normals, texture
 * coordinates and triangle faces, grouping the faces into one RawMesh per usemtl. It expands every
 * face corner into its own Vertex and turns the whole array by a fixed rotation. Each group
 * becomes a GLTriangleMesh sharing that array, and the model is compiled into a display list. Draw
 * does nothing until loading has finished; after that it calls the list, or draws the submeshes
 * directly when display lists are off.
 */
namespace Jalromex.Drawing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Tao.OpenGl;
    using Jalromex.Core;
    using Jalromex.Drawing.Primitives;
    using Jalromex.Maths;

    public class GLModel
    {
        /// <summary>
        /// When true, Draw replays the compiled list; when false, it issues the submesh draw calls
        /// every frame.
        /// </summary>
        protected bool mUsingDisplayLists = true;
        /// <summary>
        /// -1 means no list exists; BuildDisplayList deletes any previous list before making a new
        /// one, so at most one list is held.
        /// </summary>
        protected int mList = -1;
        /// <summary>
        /// Set only at the end of a successful LoadObj; until then Draw returns without drawing.
        /// </summary>
        protected bool mInitialised = false;
        protected GLTriangleMesh[] mSubmeshes = null;
        protected ModelMaterialData mMaterialData = new ModelMaterialData();

        /// <summary>
        /// The base class loads nothing and reports failure; SketchupModel supplies the parser.
        /// </summary>
        public virtual bool LoadObj(string file) { return false; }

        protected static string ExtractPathFromFilename(string file)
        {
            // A name with no '/' or '\\' is taken to be in the current folder.
            int index = file.LastIndexOfAny(new char[2] { '/', '\\' });
            // Example: "models/car.obj" gives "models/", while "car.obj" gives "./"; the found
            // separator is dropped and '/' appended.
            string path = index < 0 ? "." : file.Substring(0, index);
            path = path + '/';
            return path;
        }

        public void OnVideoResize()
        {
            if (this.mUsingDisplayLists)
            {
                // The list is recompiled from the submeshes; with display lists off there is
                // nothing to rebuild.
                this.BuildDisplayList();
            }
        }

        public void BuildDisplayList()
        {
            if (this.mList != -1)
            {
                Gl.glDeleteLists(this.mList, 1);
            }

            this.mList = Gl.glGenLists(1);
            // GL_COMPILE records the submesh draw calls into the list without executing them, so
            // nothing appears until glCallList runs.
            Gl.glNewList(this.mList, Gl.GL_COMPILE);
            this.GLDraw();
            Gl.glEndList();
        }

        private void ReleaseVBOs()
        {
        }

        public void Draw(float rotation, Vector3f position)
        {
            // glRotatef takes degrees about the Z axis; because it comes before glTranslatef, the
            // model is moved to position and the result is then turned about the origin. Push and
            // pop leave the caller's matrix unchanged.
            Gl.glPushMatrix();
            Gl.glRotatef(rotation, 0.0f, 0.0f, 1.0f);
            Gl.glTranslatef(position.X, position.Y, position.Z);
            this.Draw();
            Gl.glPopMatrix();
        }

        public virtual void Draw()
        {
            if (mInitialised)
            {
                Gl.glPushMatrix();
                if (this.mUsingDisplayLists)
                {
                    if (this.mList == -1)
                    {
                        // Built lazily when no list exists yet.
                        this.BuildDisplayList();
                    }

                    Gl.glCallList(this.mList);
                }
                else
                {
                    this.GLDraw();
                }
                Gl.glPopMatrix();
            }
        }

        /// <summary>
        /// Draws each submesh in array order; a model with zero submeshes draws nothing.
        /// </summary>
        private void GLDraw()
        {
            // Draw the raw vertex arrays
            for (int i = 0; i < this.mSubmeshes.Length; i++)
            {
                this.mSubmeshes[i].GLDraw();
            }
        }
    }

    public class SketchupModel : GLModel
    {
        public override bool LoadObj(string file)
        {
            // The folder part is passed to the material loader along with the file name.
            string pathLocation = ExtractPathFromFilename(file);

            // Load the group
            if (!System.IO.File.Exists(file))
            {
                return false;
            }

            // Materials load before any geometry is parsed; a missing file is the only case that
            // returns false.
            this.mMaterialData.Load(pathLocation, file);

            List<Vector3f> vertices = new List<Vector3f>();
            List<Vector3f> normals = new List<Vector3f>();
            List<Vector2f> uvs = new List<Vector2f>();

            RawMesh newMesh = new RawMesh { mTrianglesByIndex = new List<RawTriangle>() };
            List<RawMesh> meshes = new List<RawMesh>();

            string[] lines = System.IO.File.ReadAllLines(file);
            foreach (string line in lines)
            {
                // Any line holding '#' anywhere is skipped whole, so data followed by a trailing
                // comment is lost too.
                if (line.Contains("#"))
                {
                    continue;
                }

                char[] seperator = new char[1]{ ' ' };
                // Only spaces separate fields; empty chunks from repeated spaces are dropped, and
                // a blank line yields no chunks.
                string[] chunks = line.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
                if (chunks.Length <= 0) continue;
                else if (chunks[0] == "usemtl")
                {
                    // Each usemtl closes the open mesh and starts a new one that takes its
                    // material; the last mesh is added after all lines are read.
                    if (newMesh != null && newMesh.mTrianglesByIndex.Count > 0)
                    {
                        meshes.Add(newMesh);
                    }
                    newMesh = new RawMesh { mTrianglesByIndex = new List<RawTriangle>() };
                    // Faces read before the first usemtl stay in a mesh with no material name.
                    newMesh.mMaterialName = chunks[1];
                }
                else if (chunks[0] == "v")
                {
                    float[] point = new float[3];
                    for (int i = 0; i < point.Length; i++)
                    {
                        // The invariant culture makes "1.5" parse the same in every locale; a
                        // value that fails to parse is written as 0 by TryParse.
                        float.TryParse(chunks[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out point[i]);
                    }
                    // Z is negated to flip handedness: "v 1 2 3" becomes (1, 2, -3). Normals get
                    // the same flip.
                    vertices.Add(new Vector3f(point[0], point[1], -point[2]));
                }
                else if (chunks[0] == "vn")
                {
                    float[] normal = new float[3];
                    for (int i = 0; i < normal.Length; i++)
                    {
                        float.TryParse(chunks[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out normal[i]);
                    }
                    normals.Add(new Vector3f(normal[0], normal[1], -normal[2]));
                }
                else if (chunks[0] == "vt")
                {
                    float[] tex = new float[3];
                    // The bound on chunks.Length lets a "vt" line with only two values parse; only
                    // u and v are kept.
                    for (int i = 0; i < tex.Length && i + 1 < chunks.Length; i++)
                    {
                        float.TryParse(chunks[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out tex[i]);
                    }
                    uvs.Add(new Vector2f(tex[0], tex[1]));
                }
                else if (chunks[0] == "f")
                {
                    // Only faces with exactly three corners are kept; quads and larger polygons
                    // are dropped.
                    if (chunks.Length == 4)
                    {
                        RawTriangle tri = new RawTriangle();
                        for (int i = 1; i < chunks.Length; i++)
                        {
                            // A corner such as "5/3/2" gives vertex 4, UV 2 and normal 1 after the
                            // 1-based to 0-based step; a corner with no '/' is skipped, leaving
                            // that corner's default indices.
                            string[] vertexInfo = chunks[i].Split(new char[1]{'/'});
                            if (vertexInfo.Length >= 2)
                            {
                                if (int.TryParse(vertexInfo[0], out tri.mVerts[i - 1]))
                                {
                                    tri.mVerts[i - 1]--;
                                }
                                // int.TryParse writes 0 on failure, so "5//2" sets UV index 0 with
                                // no decrement, pointing at the first vt entry.
                                if (int.TryParse(vertexInfo[1], out tri.mUVs[i - 1]))
                                {
                                    tri.mUVs[i - 1]--;
                                }
                                // For "5/3" there is no third field, so the normal index keeps its
                                // default.
                                if (vertexInfo.Length >= 3 && int.TryParse(vertexInfo[2], out tri.mNorms[i - 1]))
                                {
                                    tri.mNorms[i - 1]--;
                                }
                            }
                        }
                        newMesh.mTrianglesByIndex.Add(tri);
                    }
                }
            }

            // Flushes the mesh still open at end of file.
            if (newMesh != null && newMesh.mTrianglesByIndex.Count > 0)
            {
                meshes.Add(newMesh);
            }

            // Create the final vertices, one for each face corner with the normal and UV that the
            // face gives it; the corner's index then points at its vertex. A face with no normals
            // keeps the default normal.
            List<Vertex> corners = new List<Vertex>();
            foreach (RawMesh mesh in meshes)
            {
                foreach (RawTriangle tri in mesh.mTrianglesByIndex)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Vertex corner = new Vertex();
                        corner.VertexPos = vertices[tri.mVerts[i]];
                        // Example: with two vn lines, a normal index of 2 fails this check, so
                        // that corner keeps the default normal.
                        if (tri.mNorms[i] < normals.Count)
                            corner.Normal = normals[tri.mNorms[i]];
                        corner.TexCoord[0] = uvs[tri.mUVs[i]];
                        corner.Color = new ColorF(System.Drawing.Color.White);
                        // The OBJ index is replaced by the corner's place in the new array: the
                        // first triangle gets 0, 1, 2 and the second 3, 4, 5, so OBJ vertices
                        // shared between faces are duplicated per corner.
                        tri.mVerts[i] = corners.Count;
                        corners.Add(corner);
                    }
                }
            }
            Vertex[] mVertices = corners.ToArray();

            // The rotation runs after expansion, so each corner is transformed exactly once.
            this.TransformVertexCoordinatesFromSketchup(ref mVertices);

            // Create the final triangle list
            this.mSubmeshes = new GLTriangleMesh[meshes.Count];
            for (int i = 0; i < meshes.Count; i++)
            {
                // Every submesh receives the full vertex array and picks its own corners through
                // the rewritten indices.
                this.mSubmeshes[i] = new GLTriangleMesh(this.mMaterialData, meshes[i], mVertices);
            }

            this.mInitialised = true;
            // The list is compiled at load whatever mUsingDisplayLists holds.
            this.BuildDisplayList();
            return true;
        }

        private void TransformVertexCoordinatesFromSketchup(ref Vertex[] mVertices)
        {
            Vector4f.UnitTests();
            // The same rotation is rebuilt for each vertex, combining -π/2 about X with +π/2 about
            // Z; only the position is transformed, not the normal.
            for (int i = 0; i < mVertices.Length; i++)
            {
                float halfPI = (float)(Math.PI * 0.5);
                Matrix coords1 = new Matrix();
                coords1.Rotate(Vector3f.UnitX, -halfPI);
                Matrix coords2 = new Matrix();
                coords2.Rotate(Vector3f.UnitZ, halfPI);
                Matrix mat = coords2 * coords1;
                mVertices[i].VertexPos = mVertices[i].VertexPos.Transform(mat);
            }
        }
    }
}
