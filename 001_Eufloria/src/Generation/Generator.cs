/*
 * Counts calls to Iterate up to a fixed step total, sets Completed on the last one, and reports
 * progress as steps done over total.
 */
namespace Eufloria.Generation
{
    public class Generator
    {
        protected bool mCompleted = false;
        protected int mSteps;
        protected int mNumSteps;
        public string Name;

        public Generator(int Steps,string name)
        {
            mSteps = 0;
            mNumSteps = Steps;
            Name = name;
        }
        public bool Completed { get { return mCompleted; } }
        public virtual bool Iterate()
        {
            mSteps++;
            // Completion is tested by equality; a total of 4 completes on the fourth call.
            if (mSteps == mNumSteps)
            {
                mCompleted = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        public float ProportionDone { get { return (float)mSteps / (float)mNumSteps; } }
    }
}
