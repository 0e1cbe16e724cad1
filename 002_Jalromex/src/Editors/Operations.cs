/*
 * Groups editor actions into one undoable Operation and defines an action that changes one tile's
 * data in a tileset. AddAction runs each action as it is added; Undo walks the list backwards,
 * while Do and Redo walk it forwards. The tile action reads the tile's prior data when it is
 * constructed. It then writes either that snapshot or the new tile back through Set.
 */
namespace Jalromex.Editors
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Jalromex.World;

    internal class Operation : Action
    {
        private List<Action> mActions;
        private string mName = "";

        public Operation(string name)
        {
            this.mName = name;
            this.mActions = new List<Action>();
        }

        public void AddAction(Action action)
        {
            // The action runs before it is recorded, so an action whose Do throws is never added.
            action.Do();
            this.mActions.Add(action);
        }

        public void Do()
        {
            Debug.WriteLine("Operation call to Do() for sub-action");
            int cnt = this.mActions.Count;
            for (int i = 0; i < cnt; i++)
            {
                this.mActions[i].Do();
            }
        }

        public void Undo()
        {
            Debug.WriteLine("Operation call to Undo() for sub-action");
            int cnt = this.mActions.Count;

            // Reverse order restores state step by step: actions A then B are undone as B then A.
            for (int i = cnt - 1; i >= 0; i--)
            {
                this.mActions[i].Undo();
            }
        }

        public void Redo()
        {
            Debug.WriteLine("Operation call to Redo() for sub-action");
            int cnt = this.mActions.Count;
            for (int i = 0; i < cnt; i++)
            {
                this.mActions[i].Redo();
            }
        }

        public string GetName()
        {
            return this.mName;
        }

        public int Count
        {
            get { return this.mActions.Count; }
        }
    }

    #region Level Editor Actions
    /// <summary>
    /// Modify tileset data
    /// </summary>
    internal class MapEditorActionModifyTilesetData : MapEditorAction
    {
        private int mTileIndex;
        private LevelTile mPreviousTile;
        private LevelTile mNewTile;
        private TileSet mTileSet;

        public MapEditorActionModifyTilesetData(TileSet tileset,
            int gridX, int gridY, LevelTile newTile, Level level)
            : base("Modify tileset collision", level)
        {
            this.mTileSet = tileset;
            // Row-major index: gridX 3 and gridY 2 on a tileset 10 wide give 2 * 10 + 3 = 23.
            this.mTileIndex = gridY * tileset.Width + gridX;
            this.mPreviousTile = new LevelTile();
            // The prior data is captured here, so the action must be built before the tile is
            // changed.
            this.mPreviousTile.Set(tileset.GetTileData(this.mTileIndex));
            this.mNewTile = newTile;
        }

        public override void Do()
        {
            // Writes into the tile already held by the tileset rather than replacing it.
            this.mTileSet.GetTileData(this.mTileIndex)
                .Set(this.mNewTile);
        }

        public override void Undo()
        {
            this.mTileSet.GetTileData(this.mTileIndex)
                .Set(this.mPreviousTile);
        }

        public override void Redo()
        {
            this.Do();
        }
    }
    #endregion
}
