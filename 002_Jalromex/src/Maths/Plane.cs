/*
 * Plane stored as ax + by + cz + d = 0, where the sign from Side tells which side a point lies on.
 */
using System;

namespace Jalromex.Maths
{
  public struct Plane
  {
    public float a;
    public float b;
    public float c;
    public float d;

    public float Side(Vector3f v)
    {
      float e = v.X * a + v.Y * b + v.Z * c + d;
      return e;
    }

    public float GetX(float Y, float Z)
    {
      return -(b * Y + c * Z + d) / a;
    }

    public float GetY(float X, float Z)
    {
      return -(a * X + c * Z + d) / b;
    }

    /// <summary>
    /// After this, (a,b,c) has unit length, so Side returns a signed distance.
    /// </summary>
    public void Normalise()
    {
      float s = (float)System.Math.Sqrt(a * a + b * b + c * c);
      a /= s;
      b /= s;
      c /= s;
      d /= s;
    }
  }
}
