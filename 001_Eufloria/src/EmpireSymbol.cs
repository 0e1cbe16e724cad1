/*
 * Builds a small random emblem for a team and draws it. The constructor picks an effect and three
 * to five points from Game.LevelRandom. GetPoint turns each point into a pair: one corner for the
 * first outline, and a mirrored or half-turned twin for the second. Render joins neighbouring
 * corners of each outline into a closed loop of Wing sprites. The loop is drawn over a dark
 * translucent backdrop and coloured by the owner's faction.
 */
using System.Collections.Generic;
using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    /// <summary>
    /// One corner of an emblem outline, holding its unscaled offset from the emblem centre, a
    /// faction colour index and a stroke thickness.
    /// </summary>
    class EmpireSymbolLine
    {
        public Vector3f vert;
        public float mThickness;
        public int mColour;
        public EmpireSymbolLine(Vector3f vert, int colour, float thickness)
        {
            this.vert = vert;
            this.mColour = colour;
            this.mThickness = thickness;
        }
    }

    class EmpireSymbol
    {
        /// <summary>
        /// mLines and mLines2 grow together and are read with the same index, so entry i of mLines2
        /// is the twin of entry i of mLines.
        /// </summary>
        private List<EmpireSymbolLine> mLines = new List<EmpireSymbolLine>();
        private List<EmpireSymbolLine> mLines2 = new List<EmpireSymbolLine>();

        private enum Effect
        {
            MirrorX,
            Rotate180,
            NumEffects
        };

        private Effect mEffect;
        private int Owner;

        static int mMinSize = 10;
        static int mMaxSize = 15;

        public EmpireSymbol(int team)
        {
            Owner = team;

            System.Random rand = Game.LevelRandom;
            // mEffect must be set before the loop, because GetPoint reads it to place each twin.
            mEffect = (Effect)rand.Next((int)Effect.NumEffects);
            // Next(3) gives 0 to 2, so the emblem has 3, 4 or 5 corners.
            int num = 3 + rand.Next(3);
            float thickness = 0.0f;
            int colour = 0;
            for (int i = 0; i < num; ++i)
            {
                Vector3f vert, vert2;
                GetPoint(rand, out vert, out vert2, out colour, out thickness);
                mLines.Add(new EmpireSymbolLine(vert, colour, thickness));
                mLines2.Add(new EmpireSymbolLine(vert2, colour, thickness));
            }
        }

        public void Render(Vector3f position, float scale)
        {
            // The argument is inverted, so a larger scale draws a smaller emblem. With scale 2 the
            // factor is 0.5 and cscale is 0.5 * 17 * 2 = 17, giving a backdrop from 8.5 left to
            // 8.5 right of position.
            scale = 1.0f / scale;
            float cscale = scale * (mMaxSize + 2) * 2;
            Vector3f p = position;
            p.X -= cscale / 2;
            Vector3f p2 = position;
            p2.X += cscale / 2;

            float trans = 0.4f;
            Game.DrawSprite(Game.TextureIndex.Wing, p, p2, 
                new ColorF(0.0f, 0.0f, 0.0f, trans), new ColorF(0.0f, 0.0f, 0.0f, trans), cscale / 28, cscale / 28);
            
            for(int i = 0; i < mLines.Count; ++i)
            {
                int j = i + 1;
                // The last corner links back to the first, which closes the outline.
                if(j == mLines.Count)
                {
                    j = 0;
                }
                p = mLines[i].vert * scale;
                p2 = mLines[j].vert * scale;
                ColorF col = ColonyGame.GetFactionColour(Owner, mLines[i].mColour);
                ColorF col2 = ColonyGame.GetFactionColour(Owner, mLines[j].mColour);

                if(Owner == 0)
                {
                    col = new ColorF(0f, 0f, 0f, 0.9f);
                    col2 = new ColorF(0f, 0f, 0f, 0.9f);
                }

                float thickness = mLines[i].mThickness * scale;
                float thickness2 = mLines[j].mThickness * scale;

                Game.DrawSprite(Game.TextureIndex.Wing, p + position, p2 + position, col, col2, thickness, thickness2);
                p = mLines2[i].vert * scale;
                p2 = mLines2[j].vert * scale;
                // The twin outline reuses the first outline's colours and thicknesses, since
                // GetPoint gave each pair the same values.
                Game.DrawSprite(Game.TextureIndex.Wing, p + position, p2 + position, col, col2, thickness, thickness2);
            }
        }

        void GetPoint(System.Random r, out Vector3f vert, out Vector3f vert2, out int colour, out float thickness)
        {
            float angle = (float)(r.NextDouble() * System.Math.PI * 2);
            // Random.Next excludes its bound, so with sizes 10 and 15 the distance is 10 to 14.
            float dist = mMinSize + r.Next(mMaxSize - mMinSize);
            vert = new Vector3f(angle);
            vert *= dist;
            thickness = 0.1f + (float)r.NextDouble() * 0.1f;
            // Next(1, 3) yields 1 or 2, so colour index 0 is never picked.
            colour = r.Next(1, 3);
            switch(mEffect)
            {
                case Effect.Rotate180:
                    vert2 = new Vector3f(angle + Utils.PI);
                    vert2 *= dist;
                    break;
                case Effect.MirrorX:
                default:
                    vert2 = vert;
                    vert2.X = -vert2.X;
                    break;
            }
        }
    }
}
