/*
 * Editor action that removes one entity from a given grid layer of the level. Undo puts the same
 * instance back on that layer, and Redo simply repeats Do.
 */
using Jalromex.Entities;
using Jalromex.World;
using Jalromex.Maths;

namespace Jalromex.Editors
{
  class MapEditorActionDeleteEntity : MapEditorAction
  {
    int mLayer;
    Entity mEntityToDelete = null;

    public MapEditorActionDeleteEntity(Entity entityToDelete, int layer, Level level) : base("Delete Entity", level)
    {
      mEntityToDelete = entityToDelete;
      mLayer = layer;
    }

    public override void Do()
    {
      Level.Grid.Layer(mLayer).RemoveEntity(mEntityToDelete);
    }

    public override void Undo()
    {
      Level.Grid.Layer(mLayer).AddEntity(mEntityToDelete);
    }

    public override void Redo()
    {
      Do();
    }
  }
}
