/*
 * A map editor tab pane keeps the level, camera, layer index and owning editor that it was built
 * with. While its tab is selected, Draw works out the inner view rectangle and the camera's world
 * offset for it. MapEditorActionMoveEntity records an entity's old and new coordinates so that an
 * editor can apply, undo and redo the move.
 */
using System;
using System.Linq;
using Jalromex.UI;
using Jalromex.World;
using Jalromex.Input;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.Graphics;
using Jalromex.Maths;
using Jalromex.Entities;
using Jalromex.Core;

namespace Jalromex.Editors
{
    class MapEditorTabPane : TabPane
    {
        MapEditor mMapEditor = null;
        Level mLevel = null;
        Camera2D mCamera = null;
        /// <summary>
        /// The layer index; a value below 0 or not below the level's layer count takes the branch
        /// that covers every layer.
        /// </summary>
        int mLayer = -1;
        bool mStealFocus = false;

        public MapEditorTabPane(UI.UI ui, Widget parent, Rectangle rect,
            Level level, Camera2D camera, int layer, MapEditor editor)
            : base(ui, parent, rect)
        {
            mLevel = level;
            mCamera = camera;
            mLayer = layer;
            mMapEditor = editor;
        }

        public override void Update()
        {
            base.Update();
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            if (mStealFocus && Selected)
            {
            }

            // The result is exactly what the base tab pane reports.
            bool handled = base.HandleInput(keys, mouse);

            if (Selected)
            {
                if (ViewPane.Contains((Point)mouse.Position))
                {
                }
            }

            return handled;
        }

        public override void Draw()
        {
            base.Draw();
            // Nothing of the level is drawn unless this tab is the selected one.
            if (Selected)
            {
                if (mLevel != null)
                {
                    bool drawCollision = false;
                    // With no editor attached, collision drawing stays off.
                    if (mMapEditor != null)
                        drawCollision = mMapEditor.DrawCollision;

                    // The view is inset by Border + 1 on every side; for example, a Border of 2
                    // and a Width of 100 give x = WorldPosition.X + 3 and a width of 100 - 6 = 94.
                    Rectangle rect = new Rectangle(WorldPosition.X + Manager.BaseWindowImage.Border + 1, WorldPosition.Y + Manager.BaseWindowImage.Border + 1,
                                                   Width - (Manager.BaseWindowImage.Border + 1) * 2, Height - (Manager.BaseWindowImage.Border + 1) * 2);

                    // calculate world position offset
                    Vector2i off = mCamera.GetWorldOrigin(rect.Size);
                    // The camera origin is computed for the view's size, then shifted by the
                    // view's top-left corner into screen coordinates.
                    off.X += rect.X;
                    off.Y += rect.Y;

                    if (mLayer < 0 || mLayer >= mLevel.Grid.NumLayers)
                    {
                        for (int i = 0; i < mLevel.Grid.NumLayers; i++)
                        {
                            if (i == mLevel.Grid.NumLayers - 1)
                            {
                                drawCollision = true;
                            }
                            else
                            {
                                drawCollision = false;
                            }
                        }
                        throw new Exception("Need to fix this to use z level drawing");
                    }
                    else
                    {
                        throw new Exception("Need to fix this to use z level drawing");
                    }
                }
            }
        }
    }

    /// <summary>
    /// An undoable editor action that moves one entity between two integer positions.
    /// </summary>
    class MapEditorActionMoveEntity : MapEditorAction
    {
        int mPreviousX;
        int mPreviousY;
        int mNewX;
        int mNewY;
        Entity mEntity = null;

        public MapEditorActionMoveEntity(Entity entity, int newX, int newY, Level level)
            : base("Move Entity", level)
        {
            // The starting position is captured at construction, so the action should be built
            // before the entity moves; building it does not move anything.
            mPreviousX = entity.X;
            mPreviousY = entity.Y;
            mNewX = newX;
            mNewY = newY;
            mEntity = entity;
        }

        public override void Do()
        {
            // Sets the entity to the new coordinates, and Redo repeats this step.
            mEntity.Position = new Vector2f(mNewX, mNewY);
        }

        public override void Undo()
        {
            // Restores the integer X and Y that were read when the action was created.
            mEntity.Position = new Vector2f(mPreviousX, mPreviousY);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
