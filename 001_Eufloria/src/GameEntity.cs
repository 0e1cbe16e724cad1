using System;
using Jalromex;
using Jalromex.Maths;
using Jalromex.Core;

namespace Eufloria
{
	class GameEntity : IGameEntity
	{
		protected Attributes mAttributes = new Attributes(1.0f, 1.0f, 1.0f);
		/// <summary>
		/// The current energy level of the entity
		/// </summary>
		protected float mCurrentEnergy;
		/// <summary>
		/// Get the current energy...
		/// </summary>
		public float CurrentEnergy
		{
			get { return mCurrentEnergy; }
		}

		/// <summary>
		/// Max energy of the entity
		/// </summary>
		protected float mMaxEnergy;
		/// <summary>
		/// Get max energy...
		/// </summary>
		public float MaxEnergy
		{
			get { return mMaxEnergy; }
		}

		/// <summary>
		/// The faction/colour of the entity
		/// </summary>
		protected int mOwner = 0;
		/// <summary>
		/// Get and Set owner
		/// </summary>
		public int Owner
		{
			get { return mOwner; }
			set { mOwner = value; }
		}

		/// <summary>
		/// Set attributes wrapper functions...
		/// </summary>
		public Attributes Attribs
		{
			get
			{
				return mAttributes;
			}
		}

		public void SetStrength(float strength)
		{
			// Strength, speed and energy attributes are clamped to the range 0 to 1.
			mAttributes.Strength = Utils.Clamp( ref strength, 0f, 1f) ;
		}

		public void SetSpeed(float speed)
		{
			mAttributes.Speed = Utils.Clamp(ref speed, 0f, 1f);
		}

		public void SetEnergy(float energy)
		{
			mAttributes.Energy = Utils.Clamp(ref energy, 0f, 1f);
		}

		public enum EntityType : int
		{
			Other = 0,
			Asteroid,
			Structure,
			Agent,
			Missile,
			Mine,
			Flower
		}
		protected EntityType mType = EntityType.Other;
		public EntityType Type
		{
			get { return mType; }
		}

		protected static ColonyGame mGame;
		public static ColonyGame CGame
		{
			get
			{
				return GameEntity.mGame;
			}
			set
			{
				GameEntity.mGame = value;
			}
		}

		private QuadTree mSpatialTreeNode;
		public QuadTree SpatialTreeNode
		{
			get { return mSpatialTreeNode; }
			set { mSpatialTreeNode = value; }
		}

		public Vector3f Position;

		protected bool mSelectable = true;
		public bool Selectable
		{
			get
			{
				return mSelectable;
			}
		}

		protected float mMaxSelectableZoom = 7f;
		protected float mMinSelectableZoom;
		public float MinZoomSelect
		{
			get { return mMinSelectableZoom; }
		}
		public float MaxZoomSelect
		{
			get { return mMaxSelectableZoom; }
		}

		protected float mRadius;
		public float Radius
		{
			get { return mRadius; }
			set { mRadius = value; }
		}
		public virtual float RenderRadius
		{
			get { return mRadius; }
		}

		public virtual float FacingAngle
		{
			get { return 0; }
			set { }
		}

		public bool OnScreen;

		/// <summary>
		/// Store bit mask per faction for fog of war / bubble detection
		/// First bit corresponds to faction 1...
		/// </summary>
		private int mVisibility = 0;
		/// <summary>
		/// Bit n is faction n, as used by IsVisible(int) and SetVisible. Factions must stay below
		/// 32 to fit the int.
		/// </summary>
		public int VisibilityMask
		{
			get { return mVisibility; }
		}
		public void AddVisibilityMask(int mask)
		{
			mVisibility |= mask;
		}

		public bool IsVisibleAny(int mask)
		{
			return (mVisibility & mask) != 0;
		}

		public bool IsVisible()
		{
			return IsVisibleAny(ColonyGame.RenderingMask);
		}

		public bool IsVisible(int faction)
		{
			return (mVisibility & (1 << faction)) != 0;
		}

		public void SetVisible(int faction, bool visible)
		{
			if (visible)
			{
				mVisibility |= (1 << faction);
			}
			else
			{
				mVisibility &= ~(1 << faction);
			}
		}

		public void ResetVisibility()
		{
			mVisibility = 0;
		}

		public virtual void Reveal(int faction)
		{
			mVisibility |= (1 << faction);
		}

		public void Hide(int faction)
		{
			mVisibility &= ~(1 << faction);
		}

		private bool mActive = true;
		public virtual bool Active
		{
			get { return mActive; }
			set
			{
				// Deactivating takes the entity out of the quadtree at once, and
				// UpdateSpatialPartition skips it while inactive.
				if (value == false)
				{
					RemoveFromSpatialPartition();
				}

				mActive = value;
			}
		}

		public virtual void Activate(Attributes a)
		{
			// Activate sets the attributes before Reset, so SetEnergy reads the new Energy value.
			mVisibility = 0;
			mAttributes.Set(a);
			this.Active = true;

			this.Reset();
		}

		protected virtual void CalculateBoundingBox()
		{
			mBoundingBox = new BoundingBox2D(new Circle(Position.X, Position.Y, this.RenderRadius));
		}

		/// <summary>
		/// The bounding box of this entity in 2D space
		/// </summary>
		public virtual BoundingBox2D BoundingBox
		{
			get { return mBoundingBox; }
		}
		protected BoundingBox2D mBoundingBox;
		private BoundingBox2D mPreviousBoundingBox;

		protected virtual void SetEnergy()
		{
			mMaxEnergy = mCurrentEnergy = mAttributes.Energy;
		}

		#region Constructor
		public GameEntity()
		{
			mGame = Game.Instance.ColonyGame;
		}
		#endregion

		#region General

		protected virtual void Reset()
		{
			SetEnergy();

			ResetVisibility();

			// Clearing the box makes the next UpdateSpatialPartition treat it as new and store the
			// entity again.
			mBoundingBox = null;
		}

		protected virtual void Regen(float time)
		{
			// Regains 0.01*Speed energy per unit of time, up to MaxEnergy. For example, Speed 1
			// over 10 units adds 0.1.
			mCurrentEnergy += time * 0.01f * mAttributes.Speed;

			if (mCurrentEnergy > MaxEnergy)
				mCurrentEnergy = MaxEnergy;
		}

		/// <summary>
		/// Prepare for shutdown
		/// </summary>
		public virtual void Shutdown()
		{
			mSpatialTreeNode = null;
			// This clears the static game reference shared by all entities, not only this one.
			mGame = null;
		}

		public virtual void Update(float time)
		{
			Game.StartProfile(51, "Regen"); Regen(time); Game.StopProfile();
			Game.StartProfile(3, "Spatial partition update");
			UpdateSpatialPartition();
			Game.StopProfile();
			// fog of war off screen check for speed
			OnScreen = false;
		}

		/// <summary>
		/// Update this objects position in the spatial partition data structure
		/// </summary>
		protected void UpdateSpatialPartition()
		{
			if (!Active)
			{
				// Do not need them if they are inactive
				return;
			}

			bool newBound = false;
			if (mBoundingBox == null)
			{
				/*
				 * Ensure that the bounding box is not null
				 * so we can update the spatial partition
				 */
				CalculateBoundingBox();
				newBound = true;
			}

			BoundingBox2D oldBB = new BoundingBox2D(mBoundingBox);
			CalculateBoundingBox();
			
			float deltaWidth = oldBB.Width - mBoundingBox.Width;
			float deltaHeight = oldBB.Height - mBoundingBox.Height;

			Vector2f deltaCenter = oldBB.Center - mBoundingBox.Center;

			// The quadtree is only updated when the size or centre moves by more than 0.1, which
			// avoids re-storing it every frame.
			float epsilon = 0.1f;

			if (newBound ||
				Math.Abs(deltaWidth) > epsilon ||
				Math.Abs(deltaHeight) > epsilon ||
				Math.Abs(deltaCenter.X) > epsilon ||
				Math.Abs(deltaCenter.Y) > epsilon)
			{
				/*
				 * The shape has changed in a significant way, so
				 * we need to update our spatial partition
				 */
				mPreviousBoundingBox = oldBB;

				BoundingBox2D b = mBoundingBox;
				if (mSpatialTreeNode != null)
				{
					// Removes the entity from its current node before Store, which gives the node
					// that now holds it.
					mSpatialTreeNode.Entities.Remove(this);
					mSpatialTreeNode = mSpatialTreeNode.Store(this, b);
				}
				else if (Game.Instance.ColonyGame != null)
				{
					if (Game.Instance.ColonyGame.QuadTree != null)
						mSpatialTreeNode = Game.Instance.ColonyGame.QuadTree.Store(this, b);
				}
			}
			
		}


		public void RemoveFromSpatialPartition()
		{
			if (mSpatialTreeNode != null)
			{
				mSpatialTreeNode.Entities.Remove(this);
				mSpatialTreeNode = null;
			}
		}

		public virtual void Render(float scale)
		{
			OnScreen = true;
		}

		/// <summary>
		/// Given min and max vol, return left and right speakers based on object position and visible or not
		/// </summary>
		/// <param name="maxvol"></param>
		protected void GetSoundVolumes(ref int left, ref int right, ref int total, float maxvol)
		{
			float min = 0.1f;
			float max = 1.0f;

			if (mGame == null)
			{
				left = right = total = 0;
				return;
			}

			float zoom = mGame.Camera.Scale;

			float factor = 1.0f;
			// Zoom factor goes from 0 at camera scale 0.1 to 1 at scale 1.0. For example, scale
			// 0.55 gives 0.5.
			if (zoom < min)
			{
				factor = 0.0f;
			}
			else if (zoom < max)
			{
				float range = max - min;
				factor = (zoom - min) / range;
			}

			Vector2f pos = mGame.GetScreenCoords(Position);

			float screenWidth = Game.Instance.ScreenWidth;

			float p = 1000.0f;
			// Full volume up to 1000 units away, fading to silence at f. f is 3000 when fully
			// zoomed in and 5000 when zoomed out.
			float f = 3000.0f + (1.0f-factor) * 2000.0f;

			Vector3f ppp = Position + mGame.Camera.Position;
			
			float d = ppp.Length;

			float factor2 = 1.0f;
			if (d > p)
			{
				factor2 = 1.0f - (d - p) / (f - p);
			}
			if (factor2 < 0.0f)
				factor2 = 0.0f;

			// Panning follows the screen X position, clamped to 0 to 1. Left and right always add
			// up to about maxvol.
			float rightf = pos.X / screenWidth;
			if (rightf < 0)
			{
				rightf = 0.0f;
			}
			if (rightf > 1.0f)
			{
				rightf = 1.0f;
			}
			float leftf = 1.0f - rightf;

			right = (int)(maxvol * rightf);
			left = (int)(maxvol * leftf);
			total = (int)(maxvol * factor * factor2 * Globals.P.SoundEffectVolume);
		}

		/// <summary>
		/// By default do nothing and just render sprite etc
		/// </summary>
		/// <param name="alpha"></param>
		/// <param name="scale"></param>
		public virtual void DrawInfo(float alpha, float scale)
		{
		}

		/// <summary>
		/// By default this entity is always selectable, giving the distance from the mouse to its position
		/// </summary>
		public virtual bool TrySelect(Vector3f mousePositionWorld, ref float distance)
		{
			Vector3f diff = mousePositionWorld - Position;
			distance = diff.Length;
			return true;
		}

		/// <summary>
		/// Called when the entity in question is selected by the user.
		/// </summary>
		public virtual void Select()
		{
		}

		/// <summary>
		/// Called if this entity is being used as a dialog, and a result is given
		/// </summary>
		/// <param name="result"></param>
		public virtual void MenuMessage(int result)
		{
		}
		#endregion

		#region Utilities

		/// <summary>
		/// Calculate the squared distance to another entity
		/// </summary>
		public float DistanceSquaredTo(GameEntity other)
		{
			Vector3f diff = this.Position - other.Position;
			return diff.LengthSquared;
		}
		#endregion

		#region Combat

		/// <summary>
		/// Over time
		/// </summary>
		public void AttackedBy(GameEntity other)
		{
			// Assumes a 60 fps frame, so one call does one frame's worth of damage.
			AttackedBy(other, 1/60.0f);
		}

		public virtual void AttackedBy(GameEntity other, float time)
		{
			if (other.Active)
			{
				// Damage is a per-frame rate. time is in seconds, so 0.5 s at Damage 2 removes 60
				// energy.
				float secs = time * 60.0f;
				mCurrentEnergy -= other.Damage * secs;
				// Die runs only when energy goes below zero. Landing exactly on 0 leaves the
				// entity active.
				if (mCurrentEnergy < 0.0f)
				{
					mCurrentEnergy = 0.0f;
					Die();
				}
			}
		}

		public virtual void Die()
		{
			Active = false;
		}

		public virtual float Damage
		{
			get { return 0.0f; }
		}
		#endregion
	}
}
