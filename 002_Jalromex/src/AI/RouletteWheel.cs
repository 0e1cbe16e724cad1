using System;
using System.Collections.Generic;

namespace Jalromex.AI
{
  public class RouletteSlice<T>
  {
    float mStartingWeight;
    float mWeight;

    T mValue;

    bool mDegrades;

    public RouletteSlice( float weight, T value )
    {
      mWeight = mStartingWeight = weight;
      mValue = value;
      mDegrades = false;
    }

    public RouletteSlice(float weight, T value, bool degrade)
    {
      mWeight = mStartingWeight = weight;
      mValue = value;
      mDegrades = degrade;
    }

    public float GetWeight()
    {
      return mWeight;
    }

    public T GetValue()
    {
      return mValue;
    }

    /// <summary>
    /// Degrading slices lose one unit of weight per pick and can fall to zero, which
    /// removes them from later spins.
    /// </summary>
    public void OnOcurrance()
    {
      if (mDegrades)
      {
        mWeight = Math.Max(0.0f, mWeight - 1.0f); 
      }
    }

    public void ResetWeight()
    {
      mWeight = mStartingWeight;
    }

    /// <summary>
    /// Increase both the starting weight and the current weight of this
    /// RouletteSlice by the increase ammount.
    /// </summary>
    /// <param name="increase"></param>
    internal void IncreaseWeight( float increase )
    {
      mStartingWeight += increase;
      ResetWeight();
    }
  }

  public class RouletteWheel<T>
  {
    List<RouletteSlice<T>> mSlices = new List<RouletteSlice<T>>();
    Random mRandom;
    /// <summary>
    /// Only the sum of starting weights; Spin recomputes the live total instead because weights
    /// degrade.
    /// </summary>
    float mTotalCircumference;

    public RouletteWheel()
    {
      mRandom = new Random();
      Init();
    }

    public RouletteWheel( Random rng )
    {
      mRandom = rng;
      Init();
    }

    /// <summary>
    /// Dictionary keys make each value appear at most once.
    /// </summary>
    public RouletteWheel(Random rng, Dictionary<T, float> slices)
    {
      mRandom = rng;
      Init();

      foreach(var kvp in slices)
      {
        AddSlice(kvp.Key, kvp.Value);
      }
    }

    /// <summary>Returns the current number of slices.</summary>
    /// <returns></returns>
    public int NumSlices()
    { 
      return mSlices.Count;
    }

    /// <summary>
    /// Add a slice to the RouletteWheel.
    /// </summary>
    /// <param name="value"></param>
    public void AddSlice( T value )
    {
      AddSlice(value, 1.0f, false);
    }

    /// <summary>
    /// Add a slice to the RouletteWheel with non-default weight (but not fully powered)
    /// </summary>
    /// <param name="value"></param>
    /// <param name="weight"></param>
    public void AddSlice( T value, float weight )
    {
      AddSlice( value, weight, false );
    }

    /// <summary>
    /// Add a slice to the RouletteWheel with full power.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="weight"></param>
    /// <param name="degrade"></param>
    public void AddSlice( T value, float weight, bool degrade )
    {
      mSlices.Add( new RouletteSlice<T>( weight, value, degrade ) );
      mTotalCircumference += weight;
    }

    /// <summary>
    /// Add a slice to the RouletteWheel, or if a slice with this value is already there, grow its
    /// weight by the given weight instead.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="weight"></param>
    public void AddOrGrowSlice( T value, float weight )
    {
      foreach (RouletteSlice<T> slice in mSlices)
      {
        if (EqualityComparer<T>.Default.Equals(slice.GetValue(), value))
        {
          slice.IncreaseWeight( weight );
          mTotalCircumference += weight;
          return;
        }
      }
      AddSlice( value, weight );
    }

    /// <summary>
    /// Spin the wheel.
    /// </summary>
    /// <returns></returns>
    public T Spin()
    {
      if (mSlices.Count > 0)
      {
        double arrow = mRandom.NextDouble() * GetTotalCircumference();

        foreach (RouletteSlice<T> slice in mSlices)
        {
          arrow -= slice.GetWeight();
          // Zero arrow picks the first slice even if its weight is zero.
          if (arrow <= 0.0f)
          {
            slice.OnOcurrance();
            return slice.GetValue();
          }
        }

        // Can be reached if all weights are zero or negative and the arrow stays positive.
        throw new Exception("RouletteWheel.Spin got to the end of the vector - shouldn't happen!");
      }
      else
      {
        throw new Exception("RouletteWheel with no slices being spun!");
      }
    }

    /// <summary>
    /// Queries the current circumference off the wheel.
    /// </summary>
    /// <returns></returns>
    private double GetTotalCircumference()
    {
      double total = 0.0f;

      foreach (RouletteSlice<T> slice in mSlices)
      {
        total += slice.GetWeight();
      }

      return total;
    }
    
    /// <summary>Returns the "value" of the slice referenced by a particular index. Useful for finding
    /// out what a certain slice actually is. So either use an array of "entries" or use a switch statement.</summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public T GetSlice( int index )
    {
      return mSlices[ index ].GetValue();
    }

    /// <summary>
    /// Clears all slices; called by each constructor.
    /// </summary>
    public void Init()
    {
      mTotalCircumference = 0;
      mSlices.Clear();
    }

    /// <summary>
    /// This method is candidate to be observer event for game time measured in rounds.
    /// </summary>
    public void ResetWeights()
    {
      foreach (RouletteSlice<T> slice in mSlices)
      {
        slice.ResetWeight();
      }
    }

    public override string ToString()
    {
      string separator = " | ";
      int separatorLength = separator.Length;

      string repr = "";
      foreach (RouletteSlice<T> slice in mSlices)
      {
        repr += slice.GetValue().ToString() + " (" + slice.GetWeight().ToString() + ")";
        repr += separator;
      }
      // Trims the trailing separator; an empty wheel gives an empty string.
      if (repr.Length >= separatorLength)
        repr = repr.Remove(repr.Length - separatorLength);

      return repr;
    }
  }
  
}
