/*
 * Keeps an ordered list of tab panes and one selected index on top of a normal window. AddTab and
 * InsertTab store panes only in mTabPanes, so this class drives their Update, Draw and HandleInput
 * itself. Update lays the tabs out left to right, flags only the selected one, then clamps the
 * index back into range. Input goes to the panes first, and the first pane that captures it
 * becomes the selected tab; otherwise the window handles it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
	public class TabWindow : Window
	{
		List<TabPane> mTabPanes = new List<TabPane>();
		int mSelectedTab = 0;

		public TabWindow(UI manager, Widget parent, Rectangle rect)
			: base(manager, parent, rect)
		{

		}

		/// <summary>
		/// The setter clamps into 0..Count-1; with no tabs, any value of 0 or more becomes -1
		/// (Count 0 gives 0 - 1).
		/// </summary>
		public int CurrentTabIndex { 
			get 
			{ 
				return mSelectedTab;
			} 
			set 
			{ 
				if(value < 0)
				{
					mSelectedTab = 0;
				}
				else if(value >= mTabPanes.Count)
				{
					mSelectedTab = mTabPanes.Count - 1;
				}
				else
				{
					mSelectedTab = value;
				}
			} 
		}

		public TabPane CurrentTab 
		{ 
			get 
			{ 
				if(mTabPanes.Count == 0)
					return null;
				// Clamps again because the index can be stale after RemoveTab or Clear until the
				// next Update corrects it.
				return mTabPanes[Math.Min(Math.Max(mSelectedTab, 0), mTabPanes.Count - 1)];
			} 
		}

		public void Clear()
		{
			mTabPanes.Clear();
		}

		public void RemoveTab(TabPane pane)
		{
			mTabPanes.Remove(pane);
		}

		/// <summary>
		/// The index is not shifted, so inserting before the selected tab without selectMe moves
		/// the selection to whichever pane now sits at the old index.
		/// </summary>
		public void InsertTab(TabPane pane, int at, bool selectMe)
		{
			mTabPanes.Insert(at, pane);
			pane.Selected = false;

			if(selectMe)
			{
				mSelectedTab = at;
			}
		}

		public void AddTab(TabPane pane, bool selectMe)
		{
			pane.Selected = false;
			AddTab(pane);

			if(selectMe)
				mSelectedTab = mTabPanes.Count - 1;
		}

		public void AddTab(TabPane pane)
		{
			pane.Selected = false;
			mTabPanes.Add(pane);
		}

		public override void Update()
		{
			base.Update();

			//order tabs
			int tabX = 2;
			for(int i=0; i<mTabPanes.Count; ++i)
			{
				mTabPanes[i].TabX = tabX;
				mTabPanes[i].Selected = (i == mSelectedTab);
				mTabPanes[i].Update();
				
				// Each tab starts TabWidth - 1 after the previous one, so neighbours overlap by
				// one pixel: widths 40 and 30 give TabX 2 and 41.
				tabX += mTabPanes[i].TabWidth - 1;
			}

			//check selected is within range
			if(mSelectedTab >= mTabPanes.Count)
			{
				// Keeps the index valid after tabs are removed; with no tabs it becomes 0.
				mSelectedTab = mTabPanes.Count - 1;
			}
			if(mSelectedTab < 0)
			{
				mSelectedTab = 0;
			}
		}

		public override void Draw()
		{
			if (mTabPanes.Count > 0)
			{
				//draw in reverse order
				for (int i = mTabPanes.Count - 1; i >= 0; --i)
				{
					// Unselected tabs are drawn last to first, so earlier tabs overlap later ones,
					// and the selected tab is drawn afterwards so it ends up on top.
					if (i != mSelectedTab)
					{
						mTabPanes[i].Draw();
					}
				}

				//draw selected tab
				if (mTabPanes[mSelectedTab] != null)
				{
					mTabPanes[mSelectedTab].Draw();
				}
			}

			//draw window
			base.Draw();

		}

		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			//test tab frames
			bool inputWasCaptured = false;
			for(int i=0; i<mTabPanes.Count; ++i)
			{
				// Panes are tried in list order, and the loop stops at the first one that captures
				// the input.
				if(mTabPanes[i].HandleInput(keys, mouse))
				{
					mSelectedTab = i;
					inputWasCaptured = true;
					break;
				}
			}

			//test window
			if(!inputWasCaptured)
			{
				inputWasCaptured = base.HandleInput(keys, mouse);
			}

			return inputWasCaptured;
		}
	}
}
