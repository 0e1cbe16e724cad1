/*
 * Turtle-draws an L-system into a list of 2D points: 'F' steps forward, '+' and '-' turn by 0.6
 * radians, and '[' and ']' save and restore state to form branches. Points with Z of -1 mark
 * breaks between strokes. Once the generator is Completed, Render caches the list as an array and
 * draws a line between consecutive points when both are real.
 */
using System;
using System.Collections.Generic;

using Jalromex.Core;

using Jalromex.Maths;


namespace Eufloria.Generation
{
    class TestInterpreter : LSystemInterpreter
    {
        List<Vector3f> mPoints = new List<Vector3f>();
        Vector3f[] mDrawArray;
        /// <summary>
        /// Last character interpreted, used to merge runs of 'F' into a single segment.
        /// </summary>
        char mPrevCommand = ' ';

        


        public TestInterpreter(LSystem system) : base(system) { }


        public override void Reset()
        {
            base.Reset();
            mPoints.Clear();
            mDrawArray = null;

            // Also runs from the base constructor; mPoints is already created because field
            // initializers run before the base constructor.
            mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0));  
        }

        protected override void ResetCurrentState()
        {
            base.ResetCurrentState();
            mCurrentState.X = 400;
            mCurrentState.Y = 450;
            // An angle of pi points along negative X, so with distance 2 the first 'F' moves from
            // (400, 450) to (398, 450).
            mCurrentState.Angle = (float)Math.PI;
            mCurrentState.Distance = 2;
        }

        /// <summary>
        /// Interprets the character, based on context from previous characters.
        /// Overridden to do meaningful stuff.
        /// </summary>
        protected override void Interpret(char c)
        {
            switch(c)
            {
                case 'F':
                    mCurrentState.X += (float)(Math.Cos(mCurrentState.Angle) * mCurrentState.Distance);
                    mCurrentState.Y += (float)(Math.Sin(mCurrentState.Angle) * mCurrentState.Distance);

                    // A run of 'F' moves the last point instead of adding one, so a straight run
                    // becomes one segment.
                    if (mPrevCommand == 'F')
                        mPoints[mPoints.Count - 1] = new Vector3f(mCurrentState.X, mCurrentState.Y, 0);
                    else
                        mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0));
                    break;

                case '+':
                    mCurrentState.Angle += 0.6f;
                    break;

                case '-':
                    mCurrentState.Angle -= 0.6f;
                    break;

                case '[':
                    // The marker before the pushed position stops the previous stroke from joining
                    // the start of the branch.
                    mPoints.Add(new Vector3f(0, 0, -1));
                    PushState();
                    mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0));
                    break;

                case ']':
                    // After the pop, the marker and the restored position start a fresh stroke
                    // back at the branch point.
                    mPoints.Add(new Vector3f(0, 0, -1));
                    PopState();
                    mPoints.Add(new Vector3f(mCurrentState.X, mCurrentState.Y, 0));
                    break;

                case ',':
                    break;

                case '\\':
                    break;


            }

            // Every character is recorded, including ignored ones, so any character between two
            // 'F's splits their segment.
            mPrevCommand = c;
        }

        public void Render()
        {
            if (Completed)
            {
                if (mDrawArray == null) mDrawArray = mPoints.ToArray();

                ColorF white = new ColorF(0, 0, 0, 1);
                for (int i = 0; i < mDrawArray.Length - 1; i++)
                {
                    int j = i + 1;
                    // Segments that touch a marker are skipped, which breaks the line at each
                    // branch.
                    if (mDrawArray[i].Z >= 0 && mDrawArray[j].Z >= 0)
                    {
                        Game.DrawLine(mDrawArray[i], mDrawArray[j], white, 1);
                    }
                }
            }
        }
    }
}
