/*
 * Keeps an undo and a redo history of operations, where each operation is a named group of
 * actions. Callers bracket actions with StartNewOperation and EndCurrentOperation. AddAction
 * called outside such a bracket wraps the single action in an operation of its own. Ending an
 * operation that holds actions pushes it onto the undo list and clears the redo list, while an
 * empty one is dropped. Undo and Redo move the newest operation from one list to the other, and
 * they do nothing while an operation is open.
 */
using System;
using System.Collections.Generic;

namespace Jalromex.Editors {
	class ActionManager
	{
		List<Operation> mUndoList = new List<Operation>();
		List<Operation> mRedoList = new List<Operation>();

		int mOperationID = 0;
		Operation mPendingOperation = null;
		int mOperationLevel = 0;

		public void StartNewOperation(String name)
		{
			if(mPendingOperation != null)
			{
				throw new Exception("Nested operations are currently unsupported.");
			}
			mOperationLevel++;
			mOperationID++;
			// Names carry a running id, so a third operation called "Paint" is named "3: Paint";
			// Clear resets the id to zero.
			mPendingOperation = new Operation(String.Format("{0}: {1}", mOperationID, name));
		}

		public void EndCurrentOperation()
		{
			if(mPendingOperation == null)
			{
				throw new Exception("Trying to end an operation without first starting one.");
			}
			mOperationLevel--;

			if(mOperationLevel != 0)
			{
				throw new Exception("Nested operations are currently unsupported.");
			}
			else
			{
				if(mPendingOperation.Count == 0)
				{
					mPendingOperation = null;
				}
				else
				{
					mUndoList.Add(mPendingOperation);
					// A new edit invalidates the redo history, because those operations were
					// undone from a state that no longer exists.
					mRedoList.Clear();
					mPendingOperation = null;
				}
			}
		}

		public bool OperationPending
		{
			 get {
					return mOperationLevel > 0;
				 }
		}

		public void AddAction(Action action)
		{
			if(mPendingOperation == null)
			{
				StartNewOperation(action.GetName());
				mPendingOperation.AddAction(action);
				EndCurrentOperation();
			}
			else
				mPendingOperation.AddAction(action);
		}

		public void Undo()
		{
			if(mPendingOperation != null)
			{
			}
			else
			{
				int n = mUndoList.Count;
				if(n > 0)
				{
					Operation op = mUndoList[n-1];
					op.Undo();
					mRedoList.Add(op);
					mUndoList.Remove(op);
				}
			}
		}

		public void Redo()
		{
			if(mPendingOperation != null)
			{
			}
			else
			{
				int n = mRedoList.Count;
				if(n > 0)
				{
					Operation op = mRedoList[n-1];
					op.Redo();
					mUndoList.Add(op);
					mRedoList.Remove(op);
				}
			}
		}

		public int NumUndoOperations
		{
			get {return mUndoList.Count;}
		}

		public int NumRedoOperations
		{
			get {return mRedoList.Count;}
		}

		public String GetUndoOpName(int historylevel)
		{
			// Index 0 is the oldest entry, because entries are appended; an index out of range
			// gives an empty string, not an exception.
			if((historylevel < 0) || (historylevel >= mUndoList.Count))
				return "";
			return mUndoList[historylevel].GetName();
		}

		public String GetRedoOpName(int historylevel)
		{
			if((historylevel < 0) || (historylevel >= mRedoList.Count))
				return "";
			return mRedoList[historylevel].GetName();
		}

		public void Clear()
		{
			mRedoList.Clear();
			mUndoList.Clear();
			mOperationID = 0;
			mPendingOperation = null;
			mOperationLevel = 0;
		}
	}
}
