using System;
using System.Collections.Generic;
using Jalromex.Maths;

namespace Eufloria
{
	class QuadTreeEntitySearch
	{
		/// <summary>
		/// Unlike QuadTree.Collide, entities in partly overlapping nodes are tested against the box
		/// one by one, so only intersecting entities are added.
		/// </summary>
		public static void Collide(BoundingBox2D box, List<GameEntity> list, QuadTree node)
		{
			if (node != null)
			{
				// Cool, this is a couple more questions but saves a lot of checks. 
				// Basically, if the node is smaller than the box, we need lots of checks.
				// On the other hand, if the node is *inside* the box, we can 
				// profitably insert the whole branch.
				if (box.Contains(node.BoundingBox))
				{
					list.AddRange(node.Entities);
					for (int i = 0; i < 4; ++i)
					{
						QuadTree child = node.Child(i);
						if (child != null)
							QuadTreeEntitySearch.Search(list, child);
					}
				}
				else
				{
					foreach (GameEntity entity in node.Entities)
					{
						if (entity.BoundingBox.Intersects(box))
							list.Add(entity);
					}

					for (int i = 0; i < 4; ++i)
					{
						QuadTree child = node.Child(i);
						if (child != null)
							QuadTreeEntitySearch.Collide(box, list, child);
					}
				}
			}
		}

		/// <summary>
		/// Adds every entity in the branch with no spatial test.
		/// </summary>
		public static void Search(List<GameEntity> list, QuadTree node)
		{
			if (node != null)
			{
				list.AddRange(node.Entities);

				for (int i = 0; i < 4; ++i)
				{
					QuadTree child = node.Child(i);
					if (child != null)
						QuadTreeEntitySearch.Search(list, child);
				}
			}
		}
	}
}
