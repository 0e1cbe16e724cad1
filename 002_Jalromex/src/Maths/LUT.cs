using System;

using Jalromex.Core;

namespace Jalromex.Maths
{
  /// <summary>
  /// Arrays are considered to be ALMOST as fast as static arrays
  /// These are hundreds of times faster than using Math.Sin or Math.Cos
  /// functions and we can get a greater range of precision by 
  /// setting the LUTSize both these values. Make sure to set the LUTShift to be 
  /// the integer part of Log 2 LUTSize.
  /// </summary>
  public class LUT
  {
    static private float[] mLUT = null;
    private const int mLUTShift = 12; 
    /// <summary>
    /// Size must be a power of two so that masking with mLUTMask wraps the index; the quarter size
    /// must be mLUTSize / 4.
    /// </summary>
    private const int mLUTSize  = 8192;
    private const int mLUTMask  = 8191;

    private const int mLUTQuarterSize = 2048;

    static float mOffsetMultiplier;

    /// <summary>
    /// Must be called before Sin or Cos, or mLUT is null.
    /// </summary>
    public static void Init()
    {
      mLUT = new float[ mLUTSize ];
      double delta = Math.PI * 2.0 / (double)mLUTSize;

      for ( int i = 0; i < mLUTSize; i++ )
      {
        mLUT[ i ] = (float)Math.Sin( delta * i );
      }

      mOffsetMultiplier = ( float )(1.0 / delta);
    }

    public static float Sin( float angle )
    {
      // Truncation rounds toward zero and the mask wraps negative angles too, via two's
      // complement.
      int index = (int)( angle * mOffsetMultiplier) & mLUTMask; // sin( x + 0 ) = sin( x );

      return mLUT[ index ];
    }

    public static float Cos( float angle )
    {
      // Adds a quarter turn of table entries, since cos(x) = sin(x + PI/2).
      int index = ( int )( angle * mOffsetMultiplier + mLUTQuarterSize ) & mLUTMask; //Cos( x - 90 ) = sin( x );

      return mLUT[ index ];
    }
  }
}
