/*
 * Times nested sections of code as a tree of ProfileElement nodes. Each node is keyed by a CRC-32
 * of its section name or by a uid the caller gives. Profiler keeps the root nodes and a cursor,
 * mCurrentProfile. Start moves the cursor down into a child of the cursor, creating the child on
 * first use. Stop halts the cursor's timer, adds the interval to that node's total and moves the
 * cursor back to the parent. Calls must therefore pair like brackets, innermost Stop first. Totals
 * build up across pairs until Reset.
 */
using System.Collections.Generic;
using Jalromex.Core;

namespace Jalromex.Debugging
{
    /// <summary>
    /// One timed section. mTime sums every Start/Stop interval it has seen, and mChildren holds the
    /// sections started while it was running.
    /// </summary>
    public class ProfileElement
    {
        public enum RunningState
        {
            Stopped,
            Running,
        }

        private string mName;
        /// <summary>
        /// Key of this element in its parent's mChildren or in Profiler.mProfiles. Two names with
        /// the same CRC share one element.
        /// </summary>
        private long mUID;
        private ProfileElement mParent;
        private Dictionary<long, ProfileElement> mChildren = new Dictionary<long, ProfileElement>();
        private PrecisionTimer mTimer = new PrecisionTimer();
        private float mTime = 0;
        private RunningState mState = RunningState.Stopped;

        public long UID
        {
            get { return mUID; }
        }

        public string Name
        {
            get { return mName; }
        }

        public ProfileElement Parent
        {
            get { return mParent; }
        }

        public Dictionary<long, ProfileElement> Children
        {
            get { return mChildren; }
        }

        public PrecisionTimer Timer
        {
            get { return mTimer; }
        }

        public float Time
        {
            get { return mTime; }
        }

        public RunningState State
        {
            get { return mState; }
        }

        public ProfileElement(ProfileElement parent, long uid, ref string name)
        {
            mParent = parent;
            mName = name;
            mUID = uid;
        }

        public ProfileElement(ProfileElement parent, ref string name)
        {
            mParent = parent;
            mName = name;
            mUID = CRC.GetCrc32(name);
        }

        public ProfileElement Start(ref string name)
        {
            long crc = CRC.GetCrc32(name);
            return Start(crc, ref name);
        }

        /// <summary>
        /// On a stopped element, Start starts its own timer and ignores uid and name. On a running
        /// element, the request passes to the child with that uid, which is created and started if
        /// absent. The result is the element now running at the deepest level.
        /// </summary>
        public ProfileElement Start(long uid, ref string name)
        {
            if (mState == RunningState.Stopped)
            {
                mTimer.Start();
                mState = RunningState.Running;
                return this;
            }
            else
            {
                ProfileElement profile;
                if (mChildren.TryGetValue(uid, out profile))
                    return profile.Start(uid, ref name);
                else
                {
                    ProfileElement newProfile = new ProfileElement(this, uid, ref name);
                    mChildren.Add(uid, newProfile);
                    newProfile.Start(uid, ref name);

                    return newProfile;
                }
            }
        }

        /// <summary>
        /// Adds the timer's Duration(1000000) to mTime and returns the parent, which Profiler uses
        /// as its new cursor. For a root the parent is null, so Profiler is left with no cursor.
        /// </summary>
        public ProfileElement Stop()
        {
            mTimer.Stop();
            mState = RunningState.Stopped;

            mTime += (float)mTimer.Duration(1000000);

            return mParent;
        }


        public void Add(ProfileElement profile)
        {
            mChildren.Add(profile.UID, profile);
        }

        /// <summary>
        /// Clears totals and states for the whole subtree but keeps the children, so the tree's
        /// shape survives a reset.
        /// </summary>
        public void Reset()
        {
            mTime = 0;
            mState = RunningState.Stopped;
            foreach (ProfileElement profile in mChildren.Values)
            {
                profile.Reset();
            }
        }

        /// <summary>
        /// Each child's whole text gets a single leading space, so only the first line of each
        /// child string is indented. For example, root Frame at 12.5 with child Update at 3, which
        /// has child AI at 1, prints "Frame: 12.50", " Update: 03.00", " AI: 01.00".
        /// </summary>
        public override string ToString()
        {
            string result = Name + ": " + Time.ToString("00.00") + "\n";

            foreach (ProfileElement profile in mChildren.Values)
            {
                result += " " + profile.ToString();
            }

            return result;
        }
    }

    public class Profiler
    {
        public Dictionary<long, ProfileElement> Profiles
        {
            get { return mProfiles; }
        }

        Dictionary<long, ProfileElement> mProfiles = new Dictionary<long, ProfileElement>();
        /// <summary>
        /// The deepest running element, or null when no section is open.
        /// </summary>
        ProfileElement mCurrentProfile = null;

        public Profiler()
        {
        }

        public void Start(ref string name)
        {
            long crc = CRC.GetCrc32(name);
            Start(crc, ref name);
        }

        /// <summary>
        /// Without a cursor, the root for uid is looked up or created. A root is stopped whenever
        /// there is no cursor, so its Start returns the root itself.
        /// </summary>
        public void Start(long uid, ref string name)
        {
            if (mCurrentProfile != null)
            {
                mCurrentProfile = mCurrentProfile.Start(uid, ref name);
                mCurrentProfile.Timer.Start();
            }
            else
            {
                ProfileElement profile;
                if (mProfiles.TryGetValue(uid, out profile)) mCurrentProfile = profile;

                if (mCurrentProfile == null)
                {
                    mCurrentProfile = new ProfileElement(null, uid, ref name);
                    mProfiles.Add(uid, mCurrentProfile);
                }

                mCurrentProfile = mCurrentProfile.Start(uid, ref name);
                mCurrentProfile.Timer.Start();
            }
        }
        
        /// <summary>
        /// Ignored when there is no cursor or when the cursor is already stopped.
        /// </summary>
        public void Stop()
        {
            if (mCurrentProfile == null) return;

            if (mCurrentProfile.State == ProfileElement.RunningState.Running)
            {
                mCurrentProfile = mCurrentProfile.Stop();
            }
        }

        /// <summary>
        /// Leaves mCurrentProfile in place. A section that was open during Reset stays the cursor
        /// but reads as stopped, so a later Stop is ignored.
        /// </summary>
        public void Reset()
        {
            foreach (ProfileElement profile in mProfiles.Values)
            {
                profile.Reset();
            }
        }

        public override string ToString()
        {
            string result = "";
            foreach (ProfileElement profile in mProfiles.Values)
            {
                result += profile.ToString();
            }

            return result;
        }
    }


}
