using System;
using System.Collections.Generic;

namespace Jalromex.AI
{
    #region AstarWorkingNode

    // Wrapper for a graph node that keeps track of the A* data for that node
    public class AstarWorkingNode<NODE> where NODE : class
    {
        #region Data values
        // the actual graph node
        private NODE mNode;
        // the node we arrive from
        private AstarWorkingNode<NODE> mParentWN;
        // the cost between the parent node and the current node
        private float mCostFromParent;
        // a (fixed) heuristic for the estimated cost from current node to the goal
        private float mEstCostToGoal;
        // the cost of the path from the start to here
        private float mCostFromStart;
        // number of nodes in the path from start to here
        private int mPathLengthToHere;
        #endregion Data values

        #region Properties
        public NODE Node
        {
            get { return mNode; }
        }
        public AstarWorkingNode<NODE> ParentWN
        {
            get { return mParentWN; }
        }
        public float CostFromParent
        {
            get { return mCostFromParent; }
        }
        public float EstCostToGoal
        {
            get { return mEstCostToGoal; }
        }
        public float CostFromStart
        {
            get { return mCostFromStart; }
        }
        public int PathLengthToHere
        {
            get { return mPathLengthToHere; }
        }
        // return the total estimated cost of the path to pass through this node
        public float TotalCost
        {
            // This is f = g + h, the key the open list is ordered by.
            get { return CostFromStart + EstCostToGoal; }
        }
        #endregion Properties

        #region Construction / Destruction
        public AstarWorkingNode(NODE node, AstarWorkingNode<NODE> parentWN, float costFromParent, float estimatedCostToGoal)
        {
            mNode = node;
            mParentWN = parentWN;
            mCostFromParent = costFromParent;
            mEstCostToGoal = estimatedCostToGoal;
            if (mParentWN != null)
            {
                // If there's a parent, the number of nodes to here is 1 more than the parent
                mPathLengthToHere = mParentWN.PathLengthToHere + 1;
                // Cost so far is extra cost from parent plus parent cost
                mCostFromStart = mParentWN.CostFromStart + mCostFromParent;
            }
            else
            {
                mPathLengthToHere = 1;
                mCostFromStart = 0.0f;
            }
        }
        #endregion Construction / Destruction

    }; // end class AstarWorkingNode
    #endregion AstarWorkingNode

    #region PathSpec

    // Utility class describing a path to be found; you can derive this to override the virtual functions
    public abstract class PathSpec<NODE> where NODE : class
    {
        #region Virtual Methods
        // Does the given node satisfy the conditions required to make it the 'goal' node?
        // Only used when EndNode is null
        public abstract bool AstarEndCondition(NODE currentNode);
        // Give the heuristic score for a node
        public abstract float AstarHeuristic(NODE currentNode);
        // Return the non-null neighbours of the given node that are valid for pathfinding
        public abstract System.Collections.Generic.List<NODE> AstarGetNodeNeighbours(NODE node);
        // Return the cost travelling from one node to another. Return float.MaxValue if it is impassable.
        public abstract float AstarGetCostFromParent(NODE fromNode, NODE toNode);
        #endregion Virtual Methods

        #region Virtual methods for debug/visualisation
        public abstract void RenderOpenNode(NODE node);
        public abstract void RenderClosedNode(NODE node, NODE parent);
        #endregion Virtual methods for debug/visualisation

        #region Data members
        // the start of the path
        private NODE mStartNode;
        // the end of the path
        private NODE mEndNode;
        #endregion Data members

        #region Properties
        // the start node of the path
        public NODE StartNode
        {
            get { return mStartNode; }
        }
        // the end node of the path
        public NODE EndNode
        {
            get { return mEndNode; }
        }
        #endregion Properties

        #region Construction / Destruction
        public PathSpec()
        {
            mStartNode = null;
            mEndNode = null;
        }
        // long constructor includes specification of start and end nodes
        public PathSpec(NODE start, NODE end)
        {
            mStartNode = start;
            mEndNode = end;
        }
        #endregion Construction / Destruction

    }; // end class PathSpec
    #endregion PathSpec

    #region AstarSolver

    // A reusable class for calculating A* paths.
    // This can process a single path very fast without pausing, by specifying how many 'steps' of AStar
    // should be undertaken per call. Alternatively you may call it with a fairly low number of steps to
    // spread the load across multiple frames.
    // To use:
    // 1. Call RequestPath with your path specification (derivation of PathSpec class)
    // 2. Call Process until the result is ready
    // 3. Call GetFinishedPath to obtain the path (each node for you to do what you like), which will
    //        return IDLE once again.
    public class AstarSolver<NODE> where NODE : class
    {
        public enum Status
        {
            IDLE,
            PROCESSING,
            RESULT_READY
        };

        #region Data members
        // debug read access
        public List<AstarWorkingNode<NODE>> mOpenList;
        public List<AstarWorkingNode<NODE>> mClosedList;
        // fields
        private PathSpec<NODE> mPathSpec;
        private Status mCurrentStatus;
        private List<NODE> mPath;
        #endregion Data members

        #region Properties
        public Status CurrentStatus
        {
            get { return mCurrentStatus; }
        }
        #endregion Properties

        #region Construction / Destruction
        public AstarSolver()
        {
            mCurrentStatus = Status.IDLE;
        }

        #endregion Construction / Destruction

        #region Public Interface
        // Request a path
        public void RequestPath(PathSpec<NODE> pathSpec)
        {
            // Any earlier request is replaced and its lists dropped; an unread result is lost.
            mPathSpec = pathSpec;
            mCurrentStatus = Status.PROCESSING;
            mClosedList = new List<AstarWorkingNode<NODE>>();
            mOpenList = new List<AstarWorkingNode<NODE>>();
            // Put the start node on the open list with no parent and a zero cost for the first node
            // The cost parameter is ignored
            float h = mPathSpec.AstarHeuristic(mPathSpec.StartNode);
            // The start node gets path length 1 and cost 0, whatever cost is passed.
            AstarWorkingNode<NODE> startWN = new AstarWorkingNode<NODE>(mPathSpec.StartNode, null, 0.0f, h);
            // A start node that already meets the goal gives a single-node path at once
            if ((mPathSpec.EndNode != null) ? (mPathSpec.EndNode == mPathSpec.StartNode) : mPathSpec.AstarEndCondition(mPathSpec.StartNode))
            {
                mClosedList.Add(startWN);
                FinishProcessing(startWN);
                return;
            }
            mOpenList.Add(startWN);
        }
        // Process the astar algorithm, indicate the max number of iterations to run each call
        // return true if path found, false if still processing or no path
        public bool Process(int iterations)
        {
            return Process(ref iterations);
        }
        /// <summary>
        /// Returns true once a result is ready, whether a path was found or not. Calling with no
        /// pending request does no work and returns false.
        /// </summary>
        public bool Process(ref int iterations)
        {
            // Process the AStar algorithm
            while (iterations > 0 && mCurrentStatus == Status.PROCESSING)
            {
                // Grab the best node from the open list, put it on the closed list
                AstarWorkingNode<NODE> best = mOpenList[0];
                mOpenList.RemoveAt(0);
                mClosedList.Add(best);
                // Every expansion, the last one included, is taken off the caller's iterations.
                --iterations;
                // Check if it's the end node for success, in which case we terminate immediately
                bool bGoal = false;
                // The goal is tested when a node is expanded rather than when it is generated, so
                // the returned path is the cheapest one when the heuristic never overestimates.
                if (mPathSpec.EndNode != null)
                {
                    // Two different ways to interpret the end point; if you specify an
                    // actual end node, we'll just check for that node
                    if (mPathSpec.EndNode == best.Node)
                    {
                        bGoal = true;
                    }
                }
                else
                {
                    // If you leave the end node null in the PathSpec, we rely on the
                    // AstarEndCondition callback for movable end targets
                    if (mPathSpec.AstarEndCondition(best.Node))
                    {
                        bGoal = true;
                    }
                }
                if (bGoal)
                {
                    // success, the node is already on the closed list
                    // indicate path is available
                    FinishProcessing(best);
                    return true;
                }
                // Check all possible neighbour nodes
                List<NODE> neighbours = mPathSpec.AstarGetNodeNeighbours(best.Node);
                foreach (NODE nb in neighbours)
                {
                    // cost from parent to child is also cost so far, plus cost to arrive at child node

                    // Check of this is a valid neighbour - allows validity type to be overridden
                    float costFromParent = mPathSpec.AstarGetCostFromParent(best.Node, nb);
                    // float.MaxValue marks an impassable step; such neighbours are skipped
                    // entirely and never reach the open list.
                    if (costFromParent < float.MaxValue)
                    {

                        // Check if it's already visited (on closed list)
                        // If it's on the open list, we also need to wait until we find out if it's on the path
                        if (FindInList(mClosedList, nb) == null)
                        {
                            AstarWorkingNode<NODE> foundOpen = FindInList(mOpenList, nb);

                            // calculate heuristic h(n) for this node
                            float h = mPathSpec.AstarHeuristic(nb);
                            // Create the working node, with a pointer to parent and costs
                            AstarWorkingNode<NODE> newNode = new AstarWorkingNode<NODE>(nb, best, costFromParent, h);

                            if (foundOpen == null)
                            {
                                // no existing open node, this path must be the best way there
                                // Add to open node list in order
                                SortedInsertIntoOpenList(newNode);
                            }
                            else
                            {
                                // Is the new path better than the existing?
                                float costFromStart = newNode.CostFromStart;
                                float prevCostFromStart = foundOpen.CostFromStart;

                                // The existing node is kept on a tie, so the first route found to
                                // a node wins among equal costs.
                                if (costFromStart < prevCostFromStart)
                                {
                                    // Inserting before removing keeps the list sorted without
                                    // re-sorting; both steps are linear scans.
                                    SortedInsertIntoOpenList(newNode);
                                    // Delete the old node from the open list (the new one is better)
                                    mOpenList.Remove(foundOpen);
                                }
                                else
                                {
                                    // discard the new node
                                }
                            }
                        } // end if closed list find
                    } // end node enterable check
                } // end foreach neighbour

                // If we get here we're still mid-process
                if (mOpenList.Count == 0)
                {
                    // We're at a dead end, must be no way back
                    FinishProcessingFailure();
                    // Returns true on failure too; callers must check GetFinishedPath for null to
                    // tell failure from success.
                    return true;

                }
            } // for processing iterations
            // If we didn't find a path in these iterations, return true when path is finally available
            return mCurrentStatus == Status.RESULT_READY;
        }

        // Have a peek to see whether a path is sitting ready
        public bool IsAnythingReady()
        {
            return mCurrentStatus == Status.RESULT_READY;
        }
        // only call this if you get IsAnythingReady
        public List<NODE> GetFinishedPath()
        {
            // Reading the result resets the status to IDLE, so a ready path can be collected only
            // once.
            if (mCurrentStatus == Status.RESULT_READY)
            {
                mCurrentStatus = Status.IDLE;
                return mPath;
            }
            else
            {
                throw new Exception("Path not ready");
            }
        }
        // stop processing the path
        public void AbortPath()
        {
            // Leaves the lists in place, so Render still shows the abandoned search.
            mCurrentStatus = Status.IDLE;
        }
        #endregion Public Interface   

        #region Private members
        // Insert a node into the open list according to its total cost
        private void SortedInsertIntoOpenList(AstarWorkingNode<NODE> newNode)
        {
            // Find position
            float myCost = newNode.TotalCost;
            for (int i = 0; i < mOpenList.Count; ++i)
            {
                AstarWorkingNode<NODE> compare = mOpenList[i];
                float compareCost = compare.TotalCost;
                // A strict less-than places a new node after existing nodes of equal cost, so
                // among ties the older node is expanded first.
                if (myCost < compareCost)
                {
                    mOpenList.Insert(i, newNode);
                    return; // so as not to hit the add below
                }
            }
            // If we got to here it must be the worst
            mOpenList.Add(newNode);
        }
        // Find a working node in a list
        private AstarWorkingNode<NODE> FindInList(List<AstarWorkingNode<NODE>> list, NODE node)
        {
            foreach (AstarWorkingNode<NODE> n in list)
            {
                // Reference comparison; the search is linear in the list size, so large searches
                // cost roughly quadratic time overall.
                if (n.Node == node)
                {
                    return n;
                }
            }
            return null;
        }
        // This does all the work when we fail to find a path
        private void FinishProcessingFailure()
        {
            // A null path with RESULT_READY is how failure is reported.
            mCurrentStatus = Status.RESULT_READY;
            mPath = null;

        }
        private void FinishProcessing(AstarWorkingNode<NODE> lastInPath)
        {
            mCurrentStatus = Status.RESULT_READY;
            // if we're here then working.path contains the best route, so just copy it
            // read route backwards
            int numNodesInPath = lastInPath.PathLengthToHere;
            // PathLengthToHere equals the number of parent links plus one, so the capacity matches
            // the final count exactly.
            mPath = new List<NODE>(numNodesInPath);
            // Copy
            int numLeft = numNodesInPath - 1;
            AstarWorkingNode<NODE> wn = lastInPath;
            while (wn != null)
            {
                // Insert path nodes at the start of the SP route so we end up with start->end
                mPath.Insert(0, wn.Node);
                wn = wn.ParentWN;
                --numLeft;
            }

        }
        #endregion Private members  

        #region Debug rendering
        // render debug visualisation
        public void Render()
        {
            if (mPathSpec != null)
            {
                // Open and closed lists are null until the first RequestPath; the mPathSpec check
                // covers that, since both are set together.
                foreach (AstarWorkingNode<NODE> awn in mOpenList)
                {
                    mPathSpec.RenderOpenNode(awn.Node);
                }
                foreach (AstarWorkingNode<NODE> awn in mClosedList)
                {
                    // The start node has no parent, so null is passed as its parent.
                    mPathSpec.RenderClosedNode(awn.Node, (awn.ParentWN != null) ? awn.ParentWN.Node : default(NODE));
                }
            }
        }
        #endregion Debug rendering

    }; // end class AstarSolver
    #endregion AstarSolver
}
