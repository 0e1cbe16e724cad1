/*
 * Editor operation with a name and do, undo and redo steps.
 */
using System;
using Jalromex.Maths;

namespace Jalromex.Editors
{
    internal interface Action
    {
        string GetName();
        void Do();
        void Undo();
        void Redo();
    }
}
