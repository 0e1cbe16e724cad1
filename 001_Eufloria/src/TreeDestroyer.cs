/*
 * Walks a tree and, for each element, emits faction-coloured wing particles scattered along it
 * before handing the element back to the base walker.
 */
using System;
using Jalromex.Maths;

namespace Eufloria
{
    /// <summary>
    /// This class walks a tree and generates particle effects along its elements
    /// </summary>
    class TreeDestroyer : TreeWalker
    {
        ColonyGame mGame;
        int mOwner;

        public TreeDestroyer(TreeElement baseElement, int owner)
            : base(baseElement)
        {
            mGame = Game.Instance.ColonyGame;
            mOwner = owner;
        }

        public override void ProcessElement(TreeElement element)
        {
            Vector3f delta = element.End - element.Start;
            // One particle is made per 3 units of length, rounded down and capped at 6: length 10
            // gives 3 particles, and length 2 gives none.
            int count = System.Math.Min(6, (int)(delta.Length / 3));
            
            for(int i = 0; i < count; i++)
            {
                // Each particle gets a random direction, a speed of 10 to 70 and a start point
                // anywhere on the segment; both colours use a faction colour index from 2 to 4.
                Vector3f dir = new Vector3f((float)(Game.GameRandom.NextDouble() * Math.PI * 2));
                dir *= 10 + (float)Game.GameRandom.NextDouble() * 60;

                Vector3f pos = element.Start + delta * (float)(Game.GameRandom.NextDouble());
                mGame.Particle(ParticleType.Wing, pos, dir, ColonyGame.GetFactionColour(mOwner, Game.GameRandom.Next(2, 5)), ColonyGame.GetFactionColour(mOwner, Game.GameRandom.Next(2, 5)));
            }
            base.ProcessElement(element);
        }
    }
}
