/*
 * Parses one comma-separated drawing instruction, "type,x,y,width,height,...", into an instruction
 * kind, a rectangle, and lists of bool and number parameters, logging each step. Iterate then
 * moves a cursor across the rectangle one cell per call, locking the surface around each step,
 * until mNumSteps cells are done. Only the field instruction advances the cursor; every other kind
 * makes Iterate return true at once.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Graphics;

namespace Eufloria.Generation2
{
    class Generator
    {
        Surface mSurface;

        int mWidth;
        int mHeight;
        int mX;
        int mY;
        int mLeft;
        int mTop;
        float mHalfWidth;
        float mHalfHeight;
        bool mXYSymmetry;

        Instruction mInstruction;

        enum Instruction
        {
            field,
            noise,
            rect,
            line,
            invert
        }

        List<string> mLog = new List<string>();

        public Generator(string instruction, Surface s)
        {
            mSteps = 0;
            mSurface = s;

            string[] data = instruction.Split(',');
            // If the first token is not a valid instruction name, the log records the parse error
            // and the kind stays rect. Lower-casing lets "Field" match field.
            mInstruction = Instruction.rect;
            try
            {
                mInstruction = (Instruction)Enum.Parse(typeof(Instruction), data[0].ToLower());
            }
            catch (Exception e)
            {
                mLog.Add("Couldn't parse \"" + data[0] + "\" as any valid drawing instruction.");
                mLog.Add("(" + e.Message + ")");
            }

            // With fewer than five tokens the constructor returns early, so the size, position and
            // step count stay zero and no parameters are stored.
            if (data.Length < 5)
            {
                mLog.Add("Not enough parameters - expected at least 5 (type, x, y, width, height).");
                return;
            }

            mWidth = (int)float.Parse(data[3]);
            mHeight = (int)float.Parse(data[4]);
            mHalfHeight = mHeight / 2.0f;
            mHalfWidth = mWidth / 2.0f;
            // mXYSymmetry is never assigned here, so it is false, and a 3x2 rectangle gives 3*2 =
            // 6 steps.
            mNumSteps = (mXYSymmetry ? mWidth / 2 : mWidth) * mHeight;

            mLeft = (int)float.Parse(data[1]);
            mTop = (int)float.Parse(data[2]);

            mLog.Add("Parsing instruction data.");

            // Every token after the type, including x, y, width and height, is tried first as a
            // bool and then as a float. "field,10,20,3,2,true" gives numbers [10,20,3,2] and bools
            // [true]. Tokens that are neither are dropped without a log entry.
            for (int i = 1; i < data.Length; ++i)
            {
                try
                {
                    bool b = bool.Parse(data[i]);
                    mBoolData.Add(b);
                    mLog.Add("Parsed bool (" + b + ")");
                    continue;
                }
                catch { }

                try
                {
                    float f = float.Parse(data[i]);
                    mNumberData.Add(f);
                    mLog.Add("Parsed number (" + f + ")");
                    continue;
                }
                catch { }
            }
        }

        List<float> mNumberData = new List<float>();
        List<bool> mBoolData = new List<bool>();

        protected bool mCompleted;
        protected int mSteps;
        protected int mNumSteps;
        public bool Completed { get { return mCompleted; } }

        /// <summary>
        /// Move the generation process 1 step toward the conclusion of the generation process.
        /// </summary>
        /// <returns>true if the process for the frame is complete, false otherwise</returns>
        public bool Iterate()
        {
            if (mSurface.MustLock)
                mSurface.Lock();

            switch (mInstruction)
            {
                case Instruction.field:
                    StepField();
                    break;

                // For non-field instructions, Iterate unlocks and reports done without moving the
                // cursor or counting a step, so mCompleted stays false.
                default:
                    if (mSurface.MustLock)
                        mSurface.Unlock();
                    return true;
            }

            if (mSurface.MustLock)
                mSurface.Unlock();

            // The cursor wraps at the row width. For a 3x2 rectangle, after the third step mX
            // returns to 0 and mY becomes 1, and the sixth step sets mCompleted.
            mX++;
            if (mX == (mXYSymmetry ? mWidth / 2 : mWidth))
            {
                mX = 0;
                mY++;
            }

            mSteps++;

            if (mSteps == mNumSteps)
            {
                mCompleted = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Divides by mNumSteps, which stays zero when the constructor gets too few parameters, so
        /// this gives infinity or NaN while it is zero.
        /// </summary>
        public float ProportionDone { get {return (float)mSteps / (float)mNumSteps;} }

        void StepField()
        {

        }
    }
}
