/*
 * Shows a set of entities as a palette, laid out left to right in rows within the window, and
 * highlights the one under the mouse. Draw repositions each entity every frame, and HandleInput
 * tests the mouse against the boxes those positions give.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Debugging;
using Jalromex.Drawing;
using Jalromex.Entities;
using Jalromex.Input;
using Jalromex.UI;

namespace Jalromex.Editors
{
	class MapEditorSpriteWindow : Window
	{
		List<Entity> mEntities = new List<Entity>();
		/// <summary>
		/// -1 means none; HandleInput resets it on every call the base class does not handle.
		/// </summary>
		int mHighlightedEntity = -1;
		int mSelectedEntity = -1;

		public MapEditorSpriteWindow( Jalromex.UI.UI ui, Widget parent, Rectangle rect )
			: base( ui, parent, rect )
		{
		}

		public void AddEntity( Entity entity )
		{
			mEntities.Add( entity );
		}

		public override bool HandleInput( KeyboardStateRecorder keys, MouseStateRecorder mouse )
		{
			bool handled = base.HandleInput( keys, mouse );

			if ( !handled )
			{
				mHighlightedEntity = -1;

				Rectangle entityBox;

				// The loop doesn't stop at a hit, so where boxes overlap the last matching entity
				// wins.
				for ( int i = 0; i < mEntities.Count; i++ )
				{
					Entity entity = mEntities[i];

					entityBox = entity.Box();
					if ( entityBox.Contains( (Point)mouse.Position ) )
					{
						mHighlightedEntity = i;
					}
				}
			}
			return handled;
		}

		public override void Draw()
		{
			base.Draw();

			Rectangle localBox = WorldRect;

			ColorF c = new ColorF( 1f, 1f, 1f, 1f );

			int xMargin = 4;
			int yMargin = 14;

			int maxHeightInRow = 0;

			Rectangle box;

			for ( int i = 0; i < mEntities.Count; i++ )
			{
				Entity entity = mEntities[i];
				entity.X = localBox.X + xMargin + entity.Box().Width;
				entity.Y = localBox.Y + yMargin + entity.Box().Height;

				box = entity.Box();
				if ( box.Height > maxHeightInRow )
					maxHeightInRow = box.Height;

				// Wraps when a box crosses 8 pixels short of the right edge: x restarts at 4 and y
				// moves down by the tallest entity seen in the row.
				if ( box.Right > localBox.Right - 8 )
				{
					xMargin = 4;
					yMargin += maxHeightInRow;
					maxHeightInRow = 0;
					entity.X = localBox.X + xMargin + entity.Box().Width;
					entity.Y = localBox.Y + yMargin + entity.Box().Height;
					box = entity.Box();
				}
				entity.Draw( localBox.X + xMargin + box.Width, localBox.Y + yMargin + box.Height, 0f, 1f, c.GetColor() );

				if ( i == mHighlightedEntity )
				{
					VectorRenderer.DrawRectNow( box, Color.FromArgb( 128, 128, 128, 128 ) );
				}
				if ( i == mSelectedEntity )
				{
					VectorRenderer.DrawRectNow( box, Color.FromArgb( 255, 255, 255, 255 ) );
				}

				// Advances by the width plus an 8-pixel gap: a 32-wide entity at xMargin 4 puts
				// the next at 44.
				xMargin += box.Width;
				xMargin += 8;
			}
			Batcher.Instance.Flush();
		}
	}
}
