/*
 * A player-controllable entity that starts attached to a tree branch, is plucked off into an Idle
 * state and travels between asteroids, driven by a state machine and a Steering object. Each
 * Update refreshes visibility from its asteroid, ages it, maintains mouse selection and highlight,
 * advances any queued route one hop at a time, runs the state machine and steering, and records
 * travel distance when its asteroid changes. Selection lives in static fields shared by every
 * instance: TrySelect fills them on a click or hover, UpdateSelected tracks the asteroid under the
 * mouse while the button is held, and releasing the button clears them.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.AI;


namespace Eufloria
{
	class SuperSeedling : GameEntity
	{
		/// <summary>
		/// Micro selection happens when the camera scale is above cMicroSelectMaxZoom and uses
		/// mRadius; macro selection uses mMacroRadius, when zoomed out or when the seedling is
		/// Idle.
		/// </summary>
		public enum SelectionMode
		{
			NotSelected,
			MicroSelected,
			MacroSelected,
		}

		public enum State
		{
			OnTree,
			Idle,
			Travelling,

			// Arrived Stuff
			Planting,
			Planted,
			Attacking,
		}

		/// <summary>
		/// This class's constructor registers state objects only for OnTree, Idle and Travelling.
		/// </summary>
		protected FiniteStateMachine<State> mStateMachine = new FiniteStateMachine<State>();

		/// <summary>
		/// The last asteroid already counted toward travel distance; compared with mCurrentAsteroid
		/// each Update.
		/// </summary>
		protected Asteroid mPreviousAsteroid;
		protected Asteroid mCurrentAsteroid;
		protected Asteroid mTargetAsteroid;

		protected Steering mSteering;

		protected Structure mParentStructure;
		protected TreeElement mStuckToElement;
		protected float mAge;
		/// <summary>
		/// mAge divided by GrowTime, from 0 to 1; growth and selectability on a tree depend on it
		/// reaching 1.
		/// </summary>
		protected float mAgeProportion;

		public bool IsIdle
		{
			get 
			{
				return (mStateMachine.GetCurrentStateName() == State.Idle);
			}
		}

		public Asteroid CurrentAsteroid
		{
			get
			{
				return mCurrentAsteroid;
			}
			set
			{
				mCurrentAsteroid = value;
			}
		}
		internal Asteroid TargetAsteroid
		{
			get { return mTargetAsteroid; }
			set
			{
				mTargetAsteroid = value;
			}
		}

		internal Steering Steering
		{
			get { return mSteering; }
			set { mSteering = value; }
		}

		/// <summary>
		/// Asteroids that this agent knows are nearby.
		/// </summary>
		private List<Asteroid> mNearbyAsteroids = new List<Asteroid>();

		public List<Asteroid> NearbyAsteroids
		{
			get { return mNearbyAsteroids; }
		}


		/// <summary>
		/// Assigning a non-null structure makes the seedling take that structure's owner.
		/// </summary>
		public Structure ParentStructure
		{
			get { return mParentStructure; }
			set
			{
				mParentStructure = value;
				if (mParentStructure!=null)
				{
					Owner = mParentStructure.Owner;
				}
			}
		}

		public TreeElement Branch
		{
			get { return mStuckToElement; }
			set { mStuckToElement = value; }
		}

		/// <summary>
		/// Only mAge is set, so the next Update with a positive time step still runs UpdateAge,
		/// which overshoots, sets the proportion to 1 and calls OnGrownToFull.
		/// </summary>
		public void GrowToMax() { mAge = GrowTime; }

		public bool FullyGrown
		{
			get { return (mAge >= GrowTime); }
		}

		public virtual float GrowTime
		{
			get { return Globals.Flowers.GrowTime; }
		}

		public virtual float MinSpeed
		{
			get { return Globals.Flowers.MinSpeed ; }
		}

		protected float mMaxSpeed;
		public float MaxSpeed
		{
			get { return mMaxSpeed; }
		}

		float mMacroRadius;
        public float MacroRadius
        {
            get { return mMacroRadius; }
            set { mMacroRadius = value; }
        }

		protected float mFacingAngle;
		protected float mFacingAngularVelocity;

		Vector3f mForce = new Vector3f();

		protected SelectionMode mSelected;
		
		/// <summary>
		/// A mouse drag is clamped to 6 units of force on the branch; once the mouse is more than
		/// 30 units away the seedling snaps off.
		/// </summary>
		public static readonly float cMaxForce = 6.0f;
		public static readonly float cSnapLength = 30;
		public static readonly float cArriveRadius = 100;
		public static readonly float cMinAltitude = 50.0f;
		public static readonly float cMaxAltitude = 300.0f;

		/// <summary>
		/// Camera scale above 0.5 selects by the body radius, at or below it by the macro radius.
		/// </summary>
		public static readonly float cMicroSelectMaxZoom = 0.5f;
		public static readonly float cMacroSelectMinZoom = 0.18f;

		public float FacingAngularVelocity
		{
			get { return mFacingAngularVelocity; }
			set { mFacingAngularVelocity = value; }
		}

		/// <summary>
		/// Static fields are shared by every seedling, so at most one is highlighted, selected, or
		/// has a drag target at a time.
		/// </summary>
		static SuperSeedling mHighlightedSeedling = null;
		internal static SuperSeedling HighlightedSeedling
		{
			get { return mHighlightedSeedling; }
			set { mHighlightedSeedling = value; }
		}

		static SuperSeedling mSelectedSeedling = null;
		internal static SuperSeedling SelectedSeedling
		{
			get { return mSelectedSeedling; }
			set { mSelectedSeedling = value; }
		}

		List<Asteroid> mCurrentRoute;
		/// <summary>
		/// The route is copied, so later changes to the caller's list do not affect it; Update
		/// consumes it from the front.
		/// </summary>
		public void Travel( List<Asteroid> route)
		{
			mCurrentRoute = new List<Asteroid>(route);
		}

		static Asteroid mSelectedTargetAsteroid = null;
		internal static Asteroid SelectedTargetAsteroid
		{
			get { return mSelectedTargetAsteroid; }
			set { mSelectedTargetAsteroid = value; }
		}

		public SuperSeedling()
		{
			// Constructing any seedling clears the shared selection for all of them.
			mSelectedTargetAsteroid = null;
			mSelectedSeedling = null;
			mHighlightedSeedling = null;
			mSteering = new Steering(this);

			mStateMachine.AddState(new SuperSeedlingStateOnTree(this));
			mStateMachine.AddState(new SuperSeedlingStateIdle(this));
			mStateMachine.AddState(new SuperSeedlingStateTravelling(this));
		}

		public override bool Active
		{
			get
			{
				return base.Active;
			}
			set
			{
				base.Active = value;
				// A selected seedling that is deactivated releases the shared selection.
				if ((!value) && (mSelected != SelectionMode.NotSelected))
				{
					mSelectedSeedling = null;
				}
			}
		}

		protected override void Reset()
		{
			base.Reset();

			mAge = 0;

			mSteering.Reset();
			mSteering.TurnRate = 3.0f;

			mParentStructure = null;
			mSelectable = true;

			mRadius = 25;

			mCurrentAsteroid = null;

			// A reset seedling always restarts on a tree, with no age, no asteroid and no travel
			// distance.
			mStateMachine.Transition(State.OnTree);

			mDistanceTravelled = 0;
			mAgeProportion = 0.0f;
		}
		
		float mDistanceTravelled = 0;
		
		public override void Update(float time)
		{
			// Visibility and age come first so selection and the state machine see the current
			// asteroid and growth.
			UpdateVisibility();

			if (mAgeProportion < 1.0f)
			{
				UpdateAge(time);
			}

			UpdateSelected();

			// The next hop is removed only when TryTravel succeeds, which needs Idle, so a route
			// advances one asteroid each time the seedling is idle again.
			if (mCurrentRoute != null && mCurrentRoute.Count > 0)
			{
				Asteroid a = mCurrentRoute[0];

				if (TryTravel(a))
				{
					mCurrentRoute.RemoveAt(0);
				}
			}

			// Are we highlighted?
			if (mHighlightedSeedling == this)
			{
				// The highlight drops once the mouse leaves the radius that applies at the current
				// zoom.
				Vector3f mousePositionWorld = mGame.Camera.GetMouseWorldPos();
				Vector3f delta = mousePositionWorld - Position;
				if (Game.Instance.ColonyGame.Camera.Scale > cMicroSelectMaxZoom)
				{
					if (delta.Length > mRadius)
					{
						mHighlightedSeedling = null;
					}
				}
				else
				{
					if (delta.Length > mMacroRadius)
					{
						mHighlightedSeedling = null;
					}
				}
			}

			mStateMachine.Update(time);
			mSteering.Update(time);

			// On each change of asteroid the distance between the old and new asteroid is added
			// and the running total recorded; the first asteroid only sets the baseline.
			if (mCurrentAsteroid != null && mCurrentAsteroid != mPreviousAsteroid)
			{
				if (mPreviousAsteroid != null)
				{
					float d = mCurrentAsteroid.DistanceTo(mPreviousAsteroid);
					mDistanceTravelled += d;
					Game.Instance.DataRecorder.RecordSuperSeedlingTravelDistance(mDistanceTravelled);
				}

				mPreviousAsteroid = mCurrentAsteroid;
			}

			base.Update(time);
		}

		public void Pluck()
		{
			// Plucking works only from OnTree; the fixed force has length 1, so OnPlucked gives a
			// launch speed of 8.
			if (mStateMachine.CurrentState.Name == State.OnTree)
			{
				mForce = new Vector3f(1.0f, 0.0f, 0.0f);

				OnPlucked();

				mStateMachine.Transition(State.Idle);
			}
		}

		protected virtual void OnPlucked()
		{
			Vector3f f = mForce;
			float forceMagnitude = f.Length;

			ArrivedAtAsteroid();

			// Facing is the force direction plus pi; for a drag the force points from mouse to
			// seedling, so the seedling heads toward the mouse. Speed is eight times the force,
			// capped at 200, so the clamped drag force of 6 gives 48.
			mSteering.FacingAngle = f.Direction + (float)Math.PI;
			mSteering.CurrentSpeed = (float)Math.Min(200.0f, forceMagnitude * 8);

			Vector3f velocity = new Vector3f((double)mSteering.FacingAngle) * mSteering.CurrentSpeed;

			// Particles!
			if (mStuckToElement != null)
			{
				// Ten wing particles leave the branch tip at 0 to 0.9 of the launch velocity, each
				// jittered by up to half of 10 + 80p units per axis.
				int num = 10;
				for (int i = 0; i < num; ++i)
				{
					float p = ((float)i/num);
					Vector3f v = velocity * p;
					float rscale = 10 + 80 * p;
					v.X = v.X + rscale * (float)(Game.GameRandom.NextDouble() - 0.5);
					v.Y = v.Y + rscale * (float)(Game.GameRandom.NextDouble() - 0.5);
					mGame.Particle(ParticleType.Wing, mStuckToElement.End, v, ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), 1 + (mAttributes.Energy) * 2);
				}
			}
		}

		public bool IsOnTree()
		{
			return mStateMachine.GetCurrentStateName() == State.OnTree;
		}

		public State UpdateOnTree(float time)
		{
			// If the parent tree has become inactive the seedling dies and stays OnTree.
			if (mParentStructure != null)
			{
				if (!mParentStructure.Active)
				{
					Die();
					return State.OnTree;
				}
			}
			if (mStuckToElement == null)
			{
				mStuckToElement = mParentStructure.Base;
			}
			else
			{
				// While attached, the seedling follows the branch end and faces opposite the
				// branch angle.
				Position = mStuckToElement.End;
				mFacingAngle = mStuckToElement.CurrentAngle + 3.141f;
			}

			if (mSelected != SelectionMode.NotSelected)
			{
				Vector3f mousePositionWorld = Game.Instance.ColonyGame.Camera.GetMouseWorldPos();
				Vector3f delta = Position - mousePositionWorld;

				float deltaLength = delta.Length;
				// Mouse 4 units away pushes the branch with force 4; 20 units away, with force 6;
				// 40 units away, the force of 6 becomes the launch force and Idle is returned
				// instead of OnTree.
				if (deltaLength > cMaxForce)
				{
					delta.Normalize();
					delta *= cMaxForce;
					if (deltaLength > cSnapLength)
					{
						mForce = delta;
						OnPlucked();
						return State.Idle;
					}
				}
				mStuckToElement.SetForce(delta, true);
			}

			return State.OnTree;
		}

		public virtual void ArrivedAtAsteroid()
		{
            if (mCurrentAsteroid != null)
            {
                mCurrentAsteroid.Reveal(Owner);
            }			
		}

        public virtual void LeavingAsteroid()
        {
        }

		void UpdateAge(float time)
		{
			// With GrowTime 10, mAge 9.5 and a step of 1, mAge reaches 10.5, is clamped to 10, the
			// proportion becomes 1 and OnGrownToFull runs; Update then stops calling this.
			if (mAge <= GrowTime)
			{
				mAge += time;
				mAgeProportion = mAge / GrowTime;
				if (mAge > GrowTime)
				{
					mAgeProportion = 1.0f;
					mAge = GrowTime;
					OnGrownToFull();
				}
			}
		}

		protected virtual void OnGrownToFull()
		{			
		}
		
		/// <summary>
		/// Updates the Super Seedling's visibility.
		/// 
		/// Super Seedling has the ability to see the asteroid
		/// it's in, the parent structure's asteroid, and finally,
		/// the nearest asteroid to its position.
		/// </summary>
		void UpdateVisibility()
		{
			// The mask is rebuilt every frame from one asteroid only.
			ResetVisibility();

			if (mCurrentAsteroid != null)
			{
				// We're in the Idle state...
				AddVisibilityMask( mCurrentAsteroid.VisibilityMask);
				return;
			}

			if (mParentStructure != null)
			{
				// We're on a tree.
				mCurrentAsteroid = mParentStructure.ParentAsteroid;
				// On a tree the parent's asteroid is only stored here, so its mask is added from
				// the next frame, through the first branch.
				return;
			}

			// This is our last resort!
			mCurrentAsteroid = mGame.GetNearestAsteroid(Position);
			// A seedling with no asteroid and no tree sees through the nearest asteroid's mask.
			if (mCurrentAsteroid != null)
			{
				AddVisibilityMask(mCurrentAsteroid.VisibilityMask);
			}
		}

		/// <summary>
		/// Updates selected state.
		/// This is also responsible for determining
		/// whether this ss becomes microselected or not.
		/// </summary>
		void UpdateSelected()
		{
			// Selection is tracked only while the seedling is visible to its owner.
			if (!IsVisible(Owner))
				return;

			if (mSelected != SelectionMode.NotSelected)
			{
				// Assume no asteroid is targeted until one is found.
				mSelectedTargetAsteroid = null;

				ColonyGame g = Game.Instance.ColonyGame;
				Vector3f mouseWorldPos = g.Camera.GetMouseWorldPos();
				Vector2f m = new Vector2f(mouseWorldPos.X, mouseWorldPos.Y);

				// Get spatial tree node we are in...
				QuadTree tree = g.QuadTree.Locate(m);

				Asteroid closestAsteroid = null;
				// Search node and ascending nodes...
				for(; tree != null; tree = tree.Parent)
				{
					float z = g.Camera.Scale;

					// Search node entities list
					float closestDistance = 10000.0f;
					float distance = closestDistance;
					foreach (GameEntity e in tree.Entities)
					{
						if ((e.Type == EntityType.Asteroid) && (e.Selectable))
						{
							// Filter by screen scale...
							if (e.TrySelect(mouseWorldPos, ref distance) && (distance < closestDistance) && (z > e.MinZoomSelect) && (z < e.MaxZoomSelect))
							{
								float radius = e.Radius;
								Circle ac = new Circle(new Vector2f(e.Position.X, e.Position.Y), radius);
								if (ac.Contains(new Vector2f(mouseWorldPos.X, mouseWorldPos.Y)))
								{
									// Get asteroid info...
									Asteroid a = (Asteroid)e;
									if (a != mCurrentAsteroid)
									{
										closestAsteroid = a;
									}
								}
							}
							closestDistance = distance;
						}
					}
				}

				if (closestAsteroid!=null)
				{
					mSelectedTargetAsteroid = closestAsteroid;
				}

				// Unselect?
				if (!Game.Mouse.LButtonHeld)
				{
					// Releasing the left button ends the drag and frees the shared selection.
					mSelected = SelectionMode.NotSelected;
					mSelectedSeedling = null;
				}
			}
		}

		public override void Render(float scale)
		{
			if (!IsVisible())
				return;

			base.Render(scale);
		}

		public override bool TrySelect(Vector3f mousePositionWorld, ref float distance)
		{
			// Refuses when another seedling is already selected, when the owner is not team 1, or
			// on a tree before full growth.
			if (mSelectedSeedling!=null)
			{
				// Only go for one at most.
				return false;
			}

			if (Owner != 1)
			{
				// Only the player's own super seedlings can be selected.
				return false;
			}

			if (mStateMachine.GetCurrentStateName() == State.OnTree)
			{
				if (mAgeProportion < 1.0f)
				{
					// Cannot select this super seedling because it is not
					// yet grown.
					return false;
				}

				// On a tree
                Vector3f delta = mousePositionWorld - Position;
                // distance is written back to the caller before the hit test so it can compare
                // candidates.
                distance = delta.Length;


                if (Game.Instance.ColonyGame.Camera.Scale > cMicroSelectMaxZoom)
                {
                    if (distance < mRadius)
                    {
                        if (Game.Mouse.LButtonJustPressed)
                        {
                            mSelected = SelectionMode.MicroSelected;
                            mSelectedSeedling = this;
                        }
                        else
                        {
                            mHighlightedSeedling = this;
                        }
                    }
                }
                else
                {
                    // Only have macro selection enabled...
                    if (distance < mMacroRadius)
                    {
                        if (Game.Mouse.LButtonJustPressed)
                        {
                            mSelected = SelectionMode.MacroSelected;
                            mSelectedSeedling = this;
                        }
                        else
                        {
                            mHighlightedSeedling = this;
                        }
                    }
                }
                // Whatever the zoom, the hit reported for a seedling on a tree uses mRadius, even
                // when selection used the macro radius.
                return distance < mRadius;
			}
			else if (mStateMachine.GetCurrentStateName() == State.Idle)
			{
				// Just click'n'yank macro sized bounding circle
				Vector3f delta = mousePositionWorld - Position;
				distance = delta.Length;
				if (distance < mMacroRadius)
				{
					if (Game.Mouse.LButtonJustPressed)
					{
						mSelected = SelectionMode.MacroSelected;
						mSelectedSeedling = this;
					}
					else
					{
						mHighlightedSeedling = this;
					}
				}
				// Idle seedlings always use the macro radius; any other state cannot be selected.
				return distance < mMacroRadius;
			}
			else {
				return false;
			}
		}

		public void SendTo( Asteroid destination)
		{
			TryTravel(destination);
		}

		/// <summary>
		/// Only departs if in the Idle state.
		/// </summary>
		/// <param name="destination"></param>
		/// <returns></returns>
		public bool TryTravel(Asteroid destination)
		{
			// Only an Idle seedling departs: it stores the target, runs the LeavingAsteroid hook,
			// then switches to Travelling; otherwise nothing changes and false is returned.
			if (mStateMachine.GetCurrentStateName() == State.Idle)
			{
				mTargetAsteroid = destination;
				LeavingAsteroid();
				mStateMachine.Transition(State.Travelling);
				return true;
			}
			return false;
		}

		public override float FacingAngle
		{
			get
			{
				return this.mFacingAngle;
			}
			set
			{
				mFacingAngle = value;
			}
		}
		
		/// <summary>
		/// Finds all asteroids in this super seedling's root and
		/// ascending nodes and stores them into mNearbyAsteroids.
		/// </summary>
		public void FindNearbyAsteroids()
		{
			// The list is rebuilt from the seedling's own spatial node up to the root, so
			// asteroids in sibling nodes are not included.
			mNearbyAsteroids.Clear();
			QuadTree tree = this.SpatialTreeNode;
			for (; tree != null; tree = tree.Parent)
			{
				// Search node entities list
				
				foreach (GameEntity e in tree.Entities)
				{
					if (e.Type == EntityType.Asteroid)
					{
						Asteroid a = (Asteroid) e;
						mNearbyAsteroids.Add(a);	
					}
				}
			}
		}
	}
}
