/*
 * Checks the Jalromex.Maths types on small cases with hand-worked answers: vectors and angles,
 * rotation matrices and quaternions, bounding boxes, segments, circles and a frustum. None of it
 * touches the game, so this class is outside the Game collection.
 */
using System;
using System.Drawing;
using Jalromex.Maths;
using Xunit;

namespace Tests
{
    public class MathsTests
    {
        const float HalfPi = (float)(Math.PI / 2.0);

        [Fact]
        public void Vector3fArithmeticAndCrossProduct()
        {
            // (2,2,2) doubled is (4,4,4), and less (0,4,0) it gives (4,0,4), whose squared length
            // is 16 + 16 = 32.
            Vector3f v = (new Vector3f(1, 2, 3) + new Vector3f(1, 0, -1)) * 2 - new Vector3f(0, 4, 0);

            Assert.Equal(new Vector3f(4, 0, 4), v);
            Assert.Equal(32.0f, v.LengthSquared);
            Assert.Equal(Vector3f.UnitZ, Vector3f.CrossProduct(Vector3f.UnitX, Vector3f.UnitY));
            // With the middle argument as control point, t = 0.5 weights the three by 0.25, 0.5
            // and 0.25: (1,0,0) + (0,1,0) gives (1,1,0).
            Assert.Equal(new Vector3f(1, 1, 0), Vector3f.BezierLerp(Vector3f.Zero, new Vector3f(2, 0, 0), new Vector3f(0, 4, 0), 0.5f));
        }

        [Fact]
        public void Vector3fAngleConstructorAndDirectionAgree()
        {
            // The angle constructor yields the unit vector at that angle, which is (0,1) for a
            // quarter turn, here scaled to 3.
            Vector3f v = new Vector3f(HalfPi) * 3;

            Assert.Equal(0.0f, v.X, 5);
            Assert.Equal(3.0f, v.Y, 5);
            Assert.Equal(HalfPi, v.Direction, 5);
            v.Normalize();
            Assert.Equal(1.0f, v.Length, 5);
        }

        [Fact]
        public void NormalizingZeroVectorThrows()
        {
            Vector3f zero = Vector3f.Zero;
            Assert.Throws<MathsException>(() => zero.Normalize());
        }

        [Fact]
        public void Vector3fTransformTurnsYUpToZUp()
        {
            Matrix yzflip = Matrix.MakeRotation(Vector3f.UnitX, -HalfPi);
            Vector3f up = Vector3f.UnitY.Transform(yzflip);

            Assert.Equal(0.0f, up.Y, 5);
            Assert.Equal(1.0f, up.Z, 5);
        }

        [Fact]
        public void Vector2fPerpendicularRightGoesThroughVector3f()
        {
            // (x, y) becomes (y, -x).
            Assert.Equal(new Vector2f(1, -2), new Vector2f(2, 1).PerpendicularRight());
            // (100,120) normalizes to about (0.64,0.77), and both components are large enough to
            // give the diagonal (1,1).
            Assert.Equal(new Vector2i(1, 1), new Vector2f(100, 120).NormalizedVersion().GetEightWayGridDir());
        }

        [Fact]
        public void MatrixProductConcatenatesRotations()
        {
            Matrix quarter = Matrix.MakeRotation(Vector3f.UnitZ, HalfPi);
            // Two quarter turns make a half turn: cos pi = -1 on the diagonal and sin pi = 0 off
            // it.
            Matrix half = quarter * quarter;

            Assert.Equal(-1.0f, half[0, 0], 5);
            Assert.Equal(-1.0f, half[1, 1], 5);
            Assert.Equal(0.0f, half[0, 1], 5);
        }

        [Fact]
        public void QuaternionFromMatrixGivesAxisAngleAndSlerps()
        {
            Quaternion q = new Quaternion(Matrix.MakeRotation(Vector3f.UnitZ, HalfPi));
            Vector3f axis = Vector3f.Zero;
            float angle = 0;
            q.ToAxisAngle(ref axis, ref angle);

            Assert.Equal(1.0f, axis.Z, 5);
            Assert.Equal(HalfPi, angle, 5);

            Quaternion identity = Quaternion.Identity;
            Quaternion halfway = Quaternion.Slerp(ref identity, ref q, 0.5f);
            halfway.ToAxisAngle(ref axis, ref angle);
            // Halfway from identity to a quarter turn is an eighth turn, pi/4.
            Assert.Equal(HalfPi / 2, angle, 5);
            Assert.Equal(1.0f, q.ToMatrix4()[0, 1], 5);
        }

        [Fact]
        public void BoundingBox3DExpandsToContainLine()
        {
            BoundingBox3D box = new BoundingBox3D();
            Segment3f line = new Segment3f(new Vector3f(1, 2, 3), new Vector3f(-1, 0, 5));
            box.ExpandToContainLine(line);

            Assert.Equal(new Vector3f(-1, 0, 3), box.Mins);
            Assert.Equal(new Vector3f(1, 2, 5), box.Maxs);
            Assert.True(box.Contains(line));
            // The second box differs only in its first number, 0 against 1, and that change is
            // expected to lose the overlap with this box, whose maximum X is 1.
            Assert.True(box.Intersects(new BoundingBox3D(0, 1, 4, 5, 5, 5)));
            Assert.False(box.Intersects(new BoundingBox3D(1, 1, 4, 5, 5, 5)));
        }

        [Fact]
        public void BoundingBox2DIntersectsCrossingSegmentOnly()
        {
            BoundingBox2D box = new BoundingBox2D(new Vector2i(0, 0), new Vector2i(10, 10));

            Assert.True(box.Intersects(new Segment2f(new Vector2f(-5, 5), new Vector2f(15, 5))));
            Assert.False(box.Intersects(new Segment2f(new Vector2f(-5, -5), new Vector2f(15, -5))));
            // The corner (10,0) counts as inside, so the edges are inclusive.
            Assert.True(box.Contains(new Vector2i(10, 0)));
        }

        [Fact]
        public void SegmentsCrossAtIntersectionPoint()
        {
            Segment2f a = new Segment2f(new Vector2f(0, 0), new Vector2f(2, 0));
            Vector2f point = Vector2f.Zero;

            Assert.True(a.Intersects(new Segment2f(new Vector2f(1, -1), new Vector2f(1, 1)), ref point));
            Assert.Equal(new Vector2f(1, 0), point);
            Assert.False(a.Intersects(new Segment2f(new Vector2f(0, 1), new Vector2f(2, 1))));
        }

        [Fact]
        public void CircleIntersectsRectangleAndPushesOut()
        {
            Circle circle = new Circle(0, 0, 5);
            Vector2f correction = Vector2f.Zero;
            float penetration;

            // The rectangle's nearest point to the centre is (3,0), 3 away. Penetration 16 is 25 -
            // 9, the squared radius less the squared distance. The correction is the 2-unit
            // overlap along -X.
            Assert.True(circle.Intersects(new RectangleF(3, -1, 4, 2), ref correction, out penetration));
            Assert.Equal(16.0f, penetration, 4);
            Assert.Equal(new Vector2f(-2, 0), correction);
            // Centres 10 apart with radii summing to 10 only touch, which is expected not to
            // count.
            Assert.False(circle.Intersects(new Circle(10, 0, 5)));
        }

        [Fact]
        public void FrustumFromIdentityIsUnitCube()
        {
            Frustum frustum = new Frustum();
            // From this matrix the frustum is the cube -1 to 1. z = 2 lies outside it, but
            // ContainsXY ignores z.
            frustum.GenerateFrom(new Matrix());
            float x1 = 0, x2 = 0;
            frustum.GetXBounds(0, 0, ref x1, ref x2);

            Assert.True(frustum.Contains(new Vector3f(0.5f, -0.5f, 1)));
            Assert.False(frustum.Contains(new Vector3f(0, 0, 2)));
            Assert.True(frustum.ContainsXY(new Vector3f(0, 0, 2)));
            Assert.Equal(-1.0f, x1);
            Assert.Equal(1.0f, x2);
        }
    }
}
