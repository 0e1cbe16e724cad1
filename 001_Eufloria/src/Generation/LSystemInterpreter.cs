/*
 * Runs an L-system's result string as a Generator, one character per Iterate, passing each
 * character to a virtual Interpret that subclasses override. Reset copies the string and restarts
 * from the beginning, and ResetCurrentState sets the starting turtle state. PushState and PopState
 * save and restore that state on a stack, which is how branches are handled.
 */
using System.Collections.Generic;

namespace Eufloria.Generation
{
    public class LSystemInterpreter : Generator
    {
        LSystem mSystem;
        int mCodeLength;
        Stack<Datablock> mStack = new Stack<Datablock>();
        protected Datablock mCurrentState = new Datablock();
        string mCode = "";
        int mProgress;

        public LSystemInterpreter(LSystem system) : base(system.Result.Length, "L-System Intepreter")
        {
            mSystem = system;
            Reset();
        }

        public virtual void Reset()
        {
            mCode = mSystem.Result;
            mCodeLength = mCode.Length;
            mProgress = 0;
            mStack.Clear();
            ResetCurrentState();
        }

        protected virtual void ResetCurrentState()
        {
            mCurrentState = new Datablock();
            mCurrentState.X = 0;
            mCurrentState.Y = 0;
            mCurrentState.Angle = 0;
            mCurrentState.Distance = 0;
        }

        public override bool Iterate()
        {
            ProcessSystem(1);
            return base.Iterate();
        }

        public void ProcessSystem(int iterations)
        {
            // Clamps the count so the loop never reads past the end: with 10 characters, progress
            // 8 and 5 requested, only 2 run, and once the end is reached each call runs none.
            if (mProgress + iterations >= mCodeLength)
            {
                iterations = mCodeLength - mProgress;
            }

            int i;
            for (i = 0; i < iterations; i++)
            {
                Interpret(mCode[mProgress + i]);
            }
            mProgress += i;
        }

        /// <summary>
        /// Interprets the character, based on context from previous characters.
        /// Overridden to do meaningful stuff.
        /// </summary>
        protected virtual void Interpret(char c) { }

        protected void PushState()
        {
            mStack.Push(mCurrentState);
        }

        protected void PopState()
        {
            // Stack.Pop throws on an empty stack, so a ']' with no matching '[' ends
            // interpretation with an exception.
            mCurrentState = mStack.Pop();
        }


    }
}
