using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalromex.AI
{
	/// <summary> 
	/// Generic Finite State
	/// </summary>
	public abstract class FiniteState<IDTYPE>
	{
		private IDTYPE mName;

		public IDTYPE Name
		{
			get { return mName; }
		}

		public FiniteState(IDTYPE name)
		{
			mName = name;
		}

		/// <summary>
		/// Returns the ID of the state to move to next. The machine's Update transitions to it
		/// when it differs from this state's Name.
		/// </summary>
		public abstract IDTYPE Update(float TimeInterval);

        public virtual void onEnter()
        {
        }

		public virtual void onEnter(FiniteState<IDTYPE> prevState)
		{
		}

		public virtual void onExit()
		{
		}

		public virtual void Reset()
		{
		}

		/// <summary>
		/// The default ID means there is no transition. The machine ignores it in Event.
		/// </summary>
		public virtual IDTYPE HandleEvent(string eventName)
		{
			return default(IDTYPE);
		}

		/// <summary>
		/// Renaming a state after AddState does not change its key in the machine's dictionary.
		/// </summary>
		protected void SetName(IDTYPE name)
		{
			mName = name;
		}
	};

	public class NullFSMStateException : Exception
    {
        public NullFSMStateException() {}
    };

	/// <summary>
	/// States are stored by ID. The default value of IDTYPE is kept for the "no state" and "no
	/// transition" cases, so a state with that ID can't be reached through Event.
	/// </summary>
	public class FiniteStateMachine<IDTYPE>
    {
        private Dictionary<IDTYPE, FiniteState<IDTYPE>> mStates = new Dictionary<IDTYPE,FiniteState<IDTYPE>>();
        private FiniteState<IDTYPE> mCurrentState = null;
        private IDTYPE mNullState;

        /// <summary>Default constructor</summary>
        public FiniteStateMachine()
        {
            mNullState = default(IDTYPE);
        }

        /// <summary>Check if a state exists</summary>
        /// <param name="stateName">Name of the state to check for</param>
        /// <returns>True if a stat is valid, false otherwise</returns>
        public bool CheckStateExists(IDTYPE stateName)
        {
            return mStates.ContainsKey(stateName);
        }

        /// <summary>
        /// Transitions from one state to another
        /// Note: If the statename is null, or points to a nonexistant state, the machine will throw
        /// </summary>
        /// <param name="stateName"></param>
        public void Transition(IDTYPE stateName)
        {
            if (mCurrentState != null)
            {
                // onExit runs before the lookup. If the target is missing, the old state has
                // already exited but stays current when the exception is thrown.
                mCurrentState.onExit();
            }

            FiniteState<IDTYPE> iter;
            bool success = mStates.TryGetValue(stateName, out iter);
            if (success)
            {
                if (mCurrentState == null)
                {
                    // On the first transition there is no previous state, so the state is passed
                    // itself.
                    iter.onEnter(iter);
                }
                else
                {
                    iter.onEnter(mCurrentState);
                }
                // Both onEnter overloads are called: first the one that takes the previous state,
                // then the one with no arguments.
                iter.onEnter();
                mCurrentState = iter;
            }
            else
            {
                throw new NullFSMStateException();
            }
        }

        /// <summary>Adds a state</summary>
        /// <param name="newState">State being added</param>
        public void AddState(FiniteState<IDTYPE> newState)
        {
            // Dictionary.Add throws if the ID is already used. A null state throws here when its
            // Name is read.
            mStates.Add(newState.Name, newState);
            newState.Reset();
        }

        /// <summary>Adds a state, ignoring null</summary>
        /// <param name="newState">State being added</param>
        public void AddStateIgnoreNull(FiniteState<IDTYPE> newState)
        {
            if (newState != null)
            {
                AddState(newState);
            }
        }

        /// <summary>Resets initial states</summary>
        public void Reset()
        {
            foreach (KeyValuePair<IDTYPE, FiniteState<IDTYPE>> i in mStates)
            {
                i.Value.Reset();
            }
        }

        /// <summary>Resets initial states, and sets state to some other state</summary>
        public void Reset(IDTYPE initialState)
        {
            // All states are reset before the transition, so the entered state starts from its
            // reset values.
            Reset();
            Transition(initialState);
        }

        /// <summary>
        /// Gets the current state.
        /// NOTE: This function returns just the name of that state
        /// </summary>
        /// <returns>The current state</returns>
        public IDTYPE GetCurrentStateName()
        {
            return mCurrentState != null ? mCurrentState.Name : mNullState;
        }

        public FiniteState<IDTYPE> GetCurrentState()
        {
            return mCurrentState;
        }

        /// <summary>
        /// Sends an event to the state machine
        /// This, in turn, sends the message to the current state object
        /// </summary>
        /// <param name="eventName">Name of the event</param>
        public void Event(string eventName)
        {
            if (mCurrentState != null)
            {
                IDTYPE stateName = mCurrentState.HandleEvent(eventName);
                // Compared with EqualityComparer so it works for both value and reference ID
                // types.
                if (!EqualityComparer<IDTYPE>.Default.Equals(stateName, mNullState))
                {
                    Transition(stateName);
                }
            }
        }

        /// <summary>
        /// Updates the current state, then transitions to the state it returns when that differs
        /// from the current one. Does nothing when there is no current state.
        /// </summary>
        /// <param name="TimeInterval">Time passed since the last update</param>
        public void Update(float TimeInterval)
        {
            if (mCurrentState != null)
            {
                IDTYPE stateName = mCurrentState.Update(TimeInterval);
                if (!EqualityComparer<IDTYPE>.Default.Equals(stateName, mCurrentState.Name))
                {
                    Transition(stateName);
                }
            }
        }

        ///<summary>All the states</summary>
        public Dictionary<IDTYPE, FiniteState<IDTYPE>> States
        {
            get { return mStates; }
        }

        ///<summary>The current state in use</summary>
        public FiniteState<IDTYPE> CurrentState
        {
            get { return mCurrentState; }
        }
	}
}
