/*
 * Adapts the generic path search to asteroids: each step costs the distance between two asteroids,
 * the estimate to the goal uses that same distance, and constructor flags choose which neighbours
 * the search may expand.
 */
using System;
using System.Collections.Generic;
using Jalromex.AI;

namespace Eufloria
{
	class AsteroidPathSpec : PathSpec<Asteroid>
	{
		private Asteroid mStartAsteroid;
		int Owner;
		bool mWithinEmpire;			// Only neighbours within our empire ( for arrows )
		bool mObeySending;			// Only sending ok neighbours ( for pathing )

		public AsteroidPathSpec(Asteroid start, Asteroid end, bool withinEmpire, bool obeySending, int empire) : base(start, end)
		{
			mStartAsteroid = start;
			Owner = empire;
			mWithinEmpire = withinEmpire;
			mObeySending = obeySending;
		}

		public override bool AstarEndCondition(Asteroid currentNode)
		{
			return false;		// END NODE IS ALWAYS FIXED
		}

		public override float AstarGetCostFromParent(Asteroid fromNode, Asteroid toNode)
		{
			float len = fromNode.DistanceTo(toNode);

			return len;
		}

		/// <summary>
		/// The within-empire check comes first, so when both flags are set only neighbours sendable
		/// for Owner are returned; with neither flag, every neighbour is used.
		/// </summary>
		public override List<Asteroid> AstarGetNodeNeighbours(Asteroid node)
		{
			if (mWithinEmpire)
			{
				return node.GetSendableNeighbours(Owner, null);
			}

			if (mObeySending)
			{
				return node.GetSendableNeighbours(null);
			}

			return node.Neighbours;
		}

		/// <summary>
		/// Measured like the step cost, so estimates and accumulated costs share units.
		/// </summary>
		public override float AstarHeuristic(Asteroid currentNode)
		{
			return currentNode.DistanceTo(EndNode);
		}

		public override void RenderClosedNode(Asteroid node, Asteroid parent)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void RenderOpenNode(Asteroid node)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
