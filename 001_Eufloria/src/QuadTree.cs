using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.Drawing;

namespace Eufloria
{
	/// <summary>
	/// QuadTrees are used to group game entities spatially.
	/// Nodes are no longer subdivided once they reach mSmallestBox in size.
	/// Entities are stored at the deepest node whose bounding box contains them.
	/// </summary>
	class QuadTree
	{
		/// <summary>
		/// Side length in world units; children halve it until it is no larger than mSmallestBox,
		/// so a 1024 root gives 1024, 512, 256 with 256 as the leaf size.
		/// </summary>
		int mSize;
		Vector2i mTopLeft;
		QuadTree mParent;

		public BoundingBox2D BoundingBox;

		internal QuadTree Parent { get { return mParent; } }
		public QuadTree Child(int index)
		{
			return mChildren[index];
		}

		/// <summary>
		/// The size at which nodes are no longer subdivided.
		/// A bigger number stops more things descending deeper into the tree.
		/// </summary>
		static int mSmallestBox = 256;

		/// <summary>
		/// Leaf nodes keep all four slots null, which is why every traversal checks each child for
		/// null.
		/// </summary>
		QuadTree[] mChildren = new QuadTree[4];
		List<GameEntity> mEntities = new List<GameEntity>();
		internal List<GameEntity> Entities
		{
			get { return mEntities; }
			set { mEntities = value; }
		}
		public QuadTree(QuadTree parent, int size, Vector2i topLeft)
		{
			mParent = parent;
			mTopLeft = topLeft;
			mSize = size;
			BoundingBox = new BoundingBox2D((float)mTopLeft.X, (float)mTopLeft.Y, (float)mSize, (float)mSize);

			// Subdivision happens eagerly in the constructor, so the whole tree exists up front
			// and Clear only empties lists, never removes nodes.
			if (mSize > mSmallestBox)
			{
				int newSize = mSize / 2;
				for (int i = 0; i < 4; ++i)
				{
					// Bit 0 of the index picks the right half and bit 1 the lower half: 0
					// top-left, 1 top-right, 2 bottom-left, 3 bottom-right.
					int x = ((i & 1) == 0 ? 0 : 1);
					int y = ((i & 2) == 0 ? 0 : 1);

					Vector2i newTopLeft = topLeft + new Vector2i(x * newSize, y * newSize);
					mChildren[i] = new QuadTree(this, newSize, newTopLeft);
				}
			}
		}

		/// <summary>
		/// Finds a node containing the point: the deepest one below this node if the point
		/// lies inside it, otherwise the nearest ancestor that contains the point.
		/// </summary>
		public QuadTree Locate(Vector2f point)
		{
			// Starting from any node lets a caller reuse a previous result; a point outside the
			// whole tree gives null.
			if (BoundingBox.Contains(point))
				return LocateDown(point);
			else
				return LocateUp(point);
		}
		QuadTree LocateDown(Vector2f point)
		{
			// Children are tried in index order, so a point on a shared edge goes to the first
			// child that contains it.
			if (BoundingBox.Contains(point))
			{
				for (int i = 0; i < 4; ++i)
				{
					if (mChildren[i] != null)
					{
						QuadTree q = mChildren[i].LocateDown(point);
						if (q != null)
							return q;
					}
				}

				// Found the deepest node featuring this guy...
				return this;
			}
			else
				return null; // not me.  report this fact
		}

		QuadTree LocateUp(Vector2f point)
		{
			if (BoundingBox.Contains(point))
			{
				return this; // found it.  report this fact
			}

			if (mParent != null)
			{
				// have a look up there
				return mParent.LocateUp(point);
			}
			else
			{
				// Well we went right to the top and it just isn't in this whole tree
				return null;
			}
		}
		/// <summary>
		/// Gathers every entity in any intersecting node without testing the entities' own boxes,
		/// so the list can hold entities outside the box.
		/// </summary>
		public void Collide(BoundingBox2D box, List<GameEntity> list)
		{
			if (box.Intersects(BoundingBox))
			{
				foreach (GameEntity entity in mEntities)
				{
					list.Add(entity);
				}

				for (int i = 0; i < 4; ++i)
				{
					if (mChildren[i] != null)
						mChildren[i].Collide(box, list);
				}
			}
		}

		public bool Contains(BoundingBox2D box)
		{
			return BoundingBox.Contains(box);
		}
		public QuadTree Store(GameEntity entity, BoundingBox2D box)
		{
			// The returned node is where the entity now lives; null means it fits nowhere in the
			// tree and nothing was stored.
			if (BoundingBox.Contains(box))
				return StoreDown(entity, box);
			else
				return StoreUp(entity, box);
		}

		/// <summary>
		/// An entity straddling a child boundary fits no child and stays at this node, so large or
		/// boundary-crossing entities collect higher up.
		/// </summary>
		QuadTree StoreDown(GameEntity entity, BoundingBox2D box)
		{
			if (BoundingBox.Contains(box))
			{
				for (int i = 0; i < 4; ++i)
				{
					if (mChildren[i] != null)
					{
						QuadTree q = mChildren[i].StoreDown(entity, box);
						if (q != null)
							return q;
					}
				}

				// Found the deepest node featuring this guy...
				mEntities.Add(entity);
				return this; // so report this fact
			}

			else
				return null; // not me.  report this fact			
		}

		QuadTree StoreUp(GameEntity entity, BoundingBox2D box)
		{
			// Going up, the first ancestor that fully contains the box keeps the entity, without
			// trying that ancestor's other children.
			if (BoundingBox.Contains(box))
			{
				mEntities.Add(entity);
				return this; // found it.
			}

			if (mParent != null)
			{
				// have a look up there
				return mParent.StoreUp(entity, box);
			}
			else
			{
				// Well we went right to the top and it just isn't in this whole tree
				return null;
			}
		}

		public void Clear()
		{
			for (int i = 0; i < 4; ++i)
			{
				if (mChildren[i] != null)
					mChildren[i].Clear();
			}

			mEntities.Clear();
		}

		public void Render(float scale, BoundingBox2D cameraFrustum)
		{
			// A node fully inside the camera draws its whole branch without further frustum tests;
			// a partly visible one draws its own entities and tests each child.
			if (cameraFrustum.Contains(BoundingBox))
			{
				Render(scale, true);
			}
			else if (cameraFrustum.Intersects(BoundingBox))
			{
				Render(scale, false);

				for (int i = 0; i < 4; i++)
				{
					if (mChildren[i] != null)
						mChildren[i].Render(scale, cameraFrustum);
				}
			}
		}

		/// <summary>
		/// Renders all entities stored in the tree akin to Render(false)
		/// Optionally renders the whole tree recursively.
		/// </summary>
		public void Render(float scale, bool recurse)
		{
			int e = mEntities.Count;
			if (e > 0)
			{
				for (int i = 0; i < e; ++i)
				{
					mEntities[i].Render(scale);
				}
			}

			// Keep traversing the branches
			if (recurse)
			{
				for (int i = 0; i < 4; i++)
				{
					if (mChildren[i] != null)
						mChildren[i].Render(scale, true);
				}
			}
		}

		public void DebugRender(float scale, BoundingBox2D cameraFrustum)
		{
			if (cameraFrustum.Contains(BoundingBox))
			{
				DebugRender(scale, true);
			}
			else if (cameraFrustum.Intersects(BoundingBox))
			{
				DebugRender(scale, false);

				for (int i = 0; i < 4; i++)
				{
					if (mChildren[i] != null)
						mChildren[i].DebugRender(scale, cameraFrustum);
				}
			}
		}

		public void DebugRender(float scale, bool recurse)
		{
			// Colour ramps with the count in steps of four: red fills over 0 to 4 entities, green
			// over 4 to 8, blue over 8 to 12, so 6 entities give (1, 0.5, 0).
			float e = mEntities.Count;
			if (e > 0)
			{
				float max = 4f;
				float r = e / max;
				float g = (e - max) / max;
				float b = (e - max * 2) / max;

				if (r > 1.0f)
					r = 1.0f;
				if (g > 1.0f)
					g = 1.0f;
				if (b > 1.0f)
					b = 1.0f;

				if (g < 0.0f)
					g = 0.0f;
				if (b < 0.0f)
					b = 0.0f;

				// Draw a big circle at the centre, coloured by the number of entities stored here
				Game.DrawSprite(Game.TextureIndex.CircleFill, 
					new Vector3f(mTopLeft.X + mSize / 2, mTopLeft.Y + mSize / 2, 0f), 
					mSize / 2,
					1.0f, new ColorF(r, g, b, 0.2f));


				// Link the entities to the node centre in blue
				for (int i = 0; i < e; ++i)
				{
					// Line width is divided by scale so it keeps the same on-screen thickness at
					// any zoom.
					Game.DrawLine(mEntities[i].Position, 
						new Vector3f(BoundingBox.Center, 0f), 
						new ColorF(0f, 0f, 0.5f, 0.5f), 1.0f / scale);
				}
			}

			// Keep traversing the branches
			if (recurse)
			{
				for (int i = 0; i < 4; i++)
				{
					if (mChildren[i] != null)
						mChildren[i].DebugRender(scale, true);
				}
			}
		}
	}
}
