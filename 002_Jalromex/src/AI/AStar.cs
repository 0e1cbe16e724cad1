/*
 * Queues path-finding requests and runs them one at a time through a single AstarSolver, spending
 * an iteration budget that the caller passes to each Update call. Enqueue returns an id and
 * appends a Pending element to a list. Update moves the head of that list into the current slot,
 * marks it Processing, and steps the solver until the path finishes or the budget runs out. When
 * the path finishes, the element is stored in a dictionary by its id. Callers poll CheckStatus and
 * fetch the node list with Claim, and Discard drops a request from whichever stage holds it.
 */
using System;
using System.Collections.Generic;

using Jalromex.Core;

namespace Jalromex.AI
{
  /// <summary>
  /// AstarQueueElement - a class for storing individual queue requests plus their status.
  /// Essentially just lightweight container class with some processing functions.
  /// </summary>
  /// <typeparam name="NODE"></typeparam>
  internal class AstarQueueElement<NODE> where NODE : class
  {
    private uint mPathId;
    public uint Id
    {
      get
      {
        return mPathId;
      }
    }

    private PathSpec<NODE> mPathSpec;
    public PathSpec<NODE> Spec
    {
      get
      {
        return mPathSpec;
      }
    }

    private List<NODE> mPathNodes;
    public List<NODE> Result
    {
      get
      {
        return mPathNodes;
      }
    }
    /// <summary>
    /// A null result marks the request CompletedFailure, and any non-null list (even an empty one)
    /// marks it CompletedSuccess, so Result is null both for failures and for requests not yet
    /// finished.
    /// </summary>
    public void SetResult( List<NODE> result )
    {
      mPathNodes = result;
      if ( result != null )
      {
        Status = PathStatus.CompletedSuccess;
      }
      else
      {
        Status = PathStatus.CompletedFailure;
      }
    }

    private PathStatus mStatus;
    public PathStatus Status
    {
      get
      {
        return mStatus;
      }
      set
      {
        mStatus = value;
      }
    }

    public AstarQueueElement( uint id, PathSpec<NODE> pathSpec )
    {
      mPathId   = id;
      mPathSpec = pathSpec;
      mStatus   = PathStatus.Created;
    }
  }

  /// <summary>
  /// AstarManager - this class provides the higher level functionality over
  /// the AstarSolver, using the managed queue class.
  /// </summary>
  /// <typeparam name="NODE"></typeparam>
  public class AstarManager<NODE> where NODE : class
  {
    private uint mNextId = 0;
    /// <summary>
    /// Ids wrap around: once uint.MaxValue has been handed out the counter restarts at 0, so the
    /// sequence runs ..., MaxValue, 0, 1.
    /// </summary>
    private uint NextId()
    {
      uint ret = mNextId;
      if ( mNextId == uint.MaxValue )
        mNextId = 0;
      else
        mNextId++;

      return ret;
    }

    private AstarSolver< NODE > mSolver = new AstarSolver< NODE >();
    private AstarQueueElement< NODE > mCurrentItem = null;

    private List< AstarQueueElement< NODE > > mPendingRequests 
      = new List< AstarQueueElement< NODE > >();
    private Dictionary< uint, AstarQueueElement< NODE > > mCompletedRequests
      = new Dictionary<uint, AstarQueueElement<NODE>>();

    public AstarManager()
    {
    }

    public uint Enqueue( PathSpec< NODE > pathSpec )
    {
      uint id = NextId();
      AstarQueueElement< NODE > elem = new AstarQueueElement< NODE >( id, pathSpec );
      // Status goes from Created (set in the constructor) to Pending here, to Processing in
      // Update, and to a completed state through SetResult.
      elem.Status = PathStatus.Pending;
      mPendingRequests.Add( elem );

      return id;
    }

    public void Discard( uint id )
    {
      // The current item is checked first. Discarding it aborts the solver's work and drops the
      // element without storing it, so its status becomes NotFound and Update starts the next
      // pending request.
      if ( mCurrentItem != null && mCurrentItem.Id == id )
      {
        mSolver.AbortPath();
        mCurrentItem = null;
      }
      else if ( mCompletedRequests.ContainsKey( id ) )
      {
        mCompletedRequests.Remove( id );
      }
      else
      {
        for ( int i = 0; i < mPendingRequests.Count; i++ )
        {
          if ( mPendingRequests[ i ].Id == id )
          {
            mPendingRequests.RemoveAt( i );
            break;
          }
        }
      }
    }

    //Allows access to particular queue element.
    private AstarQueueElement< NODE > Access( uint id, out int queuePos )
    {
      // queuePos stays -1 unless the id is found in the pending list, where it is the index (0
      // means next to run).
      queuePos = -1;
      AstarQueueElement< NODE > ret = null;

      if ( mCurrentItem != null && mCurrentItem.Id == id )
      {
        ret = mCurrentItem;
      }
      else if ( mCompletedRequests.ContainsKey( id ) )
      {
        ret = mCompletedRequests[ id ];
      }
      else
      {
        for ( int i = 0; i < mPendingRequests.Count; i++ )
        {
          AstarQueueElement< NODE > elem = mPendingRequests[ i ];
          if ( elem.Id == id )
          {
            queuePos = i;
            ret      = elem;
            break;
          }
        }  
      }

      return ret;
    }

    public List< NODE > Claim( uint id, bool removeCompleted )
    {
      List< NODE > result = null;

      // Only completed requests can be claimed. For pending, current, discarded or unknown ids
      // this returns null, as it also does for a failed path, so only CheckStatus can tell these
      // cases apart. With removeCompleted false the element stays and can be claimed again.
      if ( mCompletedRequests.ContainsKey( id ) )
      {
        AstarQueueElement< NODE > elem = mCompletedRequests[ id ];
        result = elem.Result;

        if ( removeCompleted )
        {
          mCompletedRequests.Remove( id );
        }
      }

      return result;
    }

    public PathStatus CheckStatus( uint id )
    {
      int pos;
      return CheckStatus( id, out pos );
    }

    public PathStatus CheckStatus( uint id, out int queuePos )
    {
      AstarQueueElement< NODE > element = Access( id, out queuePos );
      
      if ( element != null )
      {
        return element.Status;
      }
      else
      {
        return PathStatus.NotFound;
      }
    }

    /// <summary>
    /// iterations is passed by ref to Process, so whatever budget the solver leaves unspent goes to
    /// the next pending request in the same loop. The loop exits when the budget reaches zero or
    /// there is no work left.
    /// </summary>
    public void Update( int iterations )
    {
      while ( iterations > 0 ) //while still have iterations to perform...
      {
        if ( mCurrentItem == null )//get next item if we're not processing.
        {
          if ( mPendingRequests.Count > 0 )
          {
            mCurrentItem = mPendingRequests[ 0 ];
            mPendingRequests.RemoveAt( 0 );

            // A newly taken request must find the solver IDLE, because the solver holds the state
            // of only one path at a time.
            if ( mSolver.CurrentStatus != AstarSolver<NODE>.Status.IDLE )
              throw new System.Exception( "AstarSolver in an inconsistent state - logic error" );
          }
          else
          {
            break; //nothing to do, so return control to client program
          }
        }

        if ( mCurrentItem != null )
        {
          mCurrentItem.Status = PathStatus.Processing;
          // A path is requested only when the solver is idle. If an earlier Update left this same
          // item partly solved, the solver keeps its state and Process resumes it instead of
          // restarting.
          if ( mSolver.CurrentStatus == AstarSolver<NODE>.Status.IDLE )
          {
            //note that solver will store request internally
            mSolver.RequestPath( mCurrentItem.Spec );
          }
          bool result = mSolver.Process( ref iterations );
          if ( result )//solved
          {
            // SetResult decides success or failure by whether GetFinishedPath returned null.
            mCurrentItem.SetResult( mSolver.GetFinishedPath() );
            mCompletedRequests.Add( mCurrentItem.Id, mCurrentItem );
            mCurrentItem = null;
          }
        }
      }
    }

  }
}
