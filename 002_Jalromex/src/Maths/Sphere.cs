/*
 * A value-type sphere made of a centre and a radius, with point-containment and sphere-overlap
 * tests that compare squared distances so no square root is needed.
 */
namespace Jalromex.Maths
{
    public struct Sphere
    {
        float mRadius;
        public float Radius { get { return mRadius; } set { mRadius = value; } }

        Vector3f mPosition;
        public Vector3f Position { get { return mPosition; } set { mPosition = value; } }
        public float X { get { return mPosition.X; } set { mPosition.X = value; } }
        public float Y { get { return mPosition.Y; } set { mPosition.Y = value; } }
        public float Z { get { return mPosition.Z; } set { mPosition.Z = value; } }

        public Sphere(Vector3f position, float radius) { mPosition = position; mRadius = radius; }
        public Sphere(float x, float y, float z, float radius) { mPosition = new Vector3f(x, y, z); mRadius = radius; }
        public Sphere(Sphere rhs) { mPosition = rhs.mPosition; mRadius = rhs.mRadius; }

        /// <summary>
        /// The test uses a strict &lt;, so a point exactly on the surface is outside: radius 2 and
        /// a point at distance 2 give 4 &lt; 4, which is false.
        /// </summary>
        public bool Contains(Vector3f point) { return ((point - mPosition).LengthSquared < mRadius * mRadius); }
        /// <summary>
        /// Overlap needs the centre distance to be below the sum of the radii; radii 1 and 2 with
        /// centres 3 apart give 9 &lt; 9, which is false, so touching spheres do not intersect.
        /// </summary>
        public bool Intersects(Sphere other) { float R = other.Radius + mRadius; return ((other.Position - mPosition).LengthSquared < R * R); }
    }
}
