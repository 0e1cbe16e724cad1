/*
 * Runs one mobile unit (a seedling) that lives on asteroids, travels between them, fights and
 * plants. A finite state machine holds one state object per State value, and a Steering object
 * owns velocity, facing and speed limits. Activate places the agent on an asteroid and restarts
 * the machine in Wander. Each Update refreshes the level of detail and the draw angle, takes
 * visibility from the current asteroid, then runs steering, then the state machine, then the base
 * update. The Energy, Strength and Speed attributes are turned into speed, damage and health by
 * SetEnhancedValues and SetEnergy. The static DrawSeedling helpers build the body from sprites and
 * need no instance.
 */
using System;
using System.Collections.Generic;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.AI;

namespace Eufloria
{
  /// <summary>
  /// The unit's own numbers (damage, speeds, attack range, regen) are cached in fields and are
  /// recomputed whenever Reset runs or Enhanced is set.
  /// </summary>
  class Agent : GameEntity
  {

    /// <summary>
    /// Keys for the states the machine moves between. Reset, Transition, IsBusy, CountsInEmpire and
    /// AttackedBy all compare the current state against these values.
    /// </summary>
    public enum State
    {
      AttackCore = 0,
      AttackSurface,
      Dead,
      Idle,
      Kill,
      Plant,
      Travel,
      Wander,
      Burrowing,
    }
    /// <summary>
    /// Chooses which cached speed SetSpeed or SetMinSpeed writes into the steering object.
    /// </summary>
    public enum Speed
    {
      Min = 0,
      Mid = 1,
      Max = 2,
    }

    /// <summary>
    /// Replacing the machine through the setter discards the nine states the constructor
    /// registered.
    /// </summary>
    internal FiniteStateMachine<State> StateMachine { get { return mStateMachine; } set { mStateMachine = value; } }

    public Asteroid CurrentAsteroid
    {
      get { return mCurrentAsteroid; }
      set { mCurrentAsteroid = value; }
    }
    /// <summary>
    /// The steering object holds the true heading. Render draws with mDrawAngle instead, which
    /// Update eases toward this value.
    /// </summary>
    public override float FacingAngle { get { return mSteering.FacingAngle; } set { mSteering.FacingAngle = value; } }

    /// <summary>
    /// Bigger boys have special animation and sound stuff
    /// </summary>
    public bool Enhanced
    {
      get { return mEnhanced; }

      set
      {
        mEnhanced = value;
        // Setting the property always recomputes the derived values, even when the value is
        // unchanged. Through SetEnergy this also refills current energy to the new maximum.
        SetEnhancedValues();
      }
    }

    /// <summary>
    /// Returns true only when the chosen attribute meets its global send threshold and is no lower
    /// than the other two. Ties count for both: with Energy 0.6, Speed 0.6 and Strength 0.2, and
    /// both thresholds met, Energy and Speed each return true. Any other index returns false.
    /// </summary>
    public bool IsHighestAttribute(int attrib)
    {
      switch (attrib)
      {
        case (int)Attributes.AttribIndex.Energy:
          return (mAttributes.Energy >= Globals.Agents.SendThresholdEnergy && mAttributes.Energy >= mAttributes.Speed && mAttributes.Energy >= mAttributes.Strength);
        case (int)Attributes.AttribIndex.Strength:
          return (mAttributes.Strength >= Globals.Agents.SendThresholdStrength && mAttributes.Strength >= mAttributes.Speed && mAttributes.Strength >= mAttributes.Energy);
        case (int)Attributes.AttribIndex.Speed:
          return (mAttributes.Speed >= Globals.Agents.SendThresholdSpeed && mAttributes.Speed >= mAttributes.Energy && mAttributes.Speed >= mAttributes.Strength);
      }
      return false;
    }

    // The type of steering we're using
    internal Steering Steer
    {
      get { return mSteering; }
      set { mSteering = value; }
    }

    /// <summary>
    /// Set some values based on enhanced once or normal
    /// </summary>
    void SetEnhancedValues()
    {
      // Each attribute is raised to a power and used to blend from a minimum to a maximum. For
      // example, with Speed 0.5, SpeedPower 2, MinSpeed 10 and MaxSpeed 30, max speed is 10 + 0.25
      // × 20 = 15, and mid speed is 10 + 5 / 2 = 12.5.
      if (mEnhanced)
      {
        mAttackDist = Globals.Agents.AttackAgentDistanceSuper;
        mAttackFreq = Globals.Agents.AttackRepeatTimeSuper;
        mMaxSpeed = Globals.Agents.MinSpeedSuper + (float)Math.Pow(mAttributes.Speed, Globals.Agents.SpeedPower) * (Globals.Agents.MaxSpeedSuper - Globals.Agents.MinSpeedSuper);
        mMidSpeed = Globals.Agents.MinSpeedSuper + (mMaxSpeed - Globals.Agents.MinSpeedSuper) / 2f;
        mDamage = Globals.Agents.MinDamageSuper + (float)Math.Pow(mAttributes.Strength, Globals.Agents.DamagePower) * (Globals.Agents.MaxDamageSuper - Globals.Agents.MinDamageSuper);
        // The turn rate is written into the steering object, so it must exist before this runs.
        // The constructor creates it.
        mSteering.TurnRate = Globals.Agents.TurnRateSuper;

        mRegenRate = Globals.Agents.RegenRateSuper;
      }
      else
      {
        mAttackDist = Globals.Agents.AttackDist;
        mAttackFreq = Globals.Agents.AttackRepeatTime;
        mMaxSpeed = Globals.Agents.MinSpeed + (float)Math.Pow(mAttributes.Speed, Globals.Agents.SpeedPower) * (Globals.Agents.MaxSpeed - Globals.Agents.MinSpeed);
        mMidSpeed = Globals.Agents.MinSpeed + (mMaxSpeed - Globals.Agents.MinSpeed) / 2f;
        mDamage = Globals.Agents.MinDamage + (float)Math.Pow(mAttributes.Strength, Globals.Agents.DamagePower) * (Globals.Agents.MaxDamage - Globals.Agents.MinDamage);
        mSteering.TurnRate = Globals.Agents.TurnRate;

        mRegenRate = Globals.Agents.RegenRate;
      }

      // This comes last because SetEnergy reads mEnhanced. It also resets current energy to full.
      SetEnergy();
    }

    // Going on a mini-mission
    public List<Asteroid> Route
    {
      get { return mRoute; }
      set { mRoute = value; }
    }

    // The Asteroid we're going to (if we're going to one)
    public Asteroid TargetAsteroid
    {
      get { return mTargetAsteroid; }
      set { mTargetAsteroid = value; }
    }

    // The node we're attacking (or trying to plant on)
    public RootNode CurrentTargetNode
    {
      get { return mCurrentTargetNode; }
      set { mCurrentTargetNode = value; }
    }

    public Structure CurrentTargetStructure
    {
      get { return mCurrentTargetStructure; }
      set { mCurrentTargetStructure = value; }
    }
    // The generic game entity that we're attacking
    public GameEntity Target
    {
      get { return mCurrentTarget; }
      set { mCurrentTarget = value; }
    }

    public bool LowDetail
    {
      get { return mLowDetail; }
      set { mLowDetail = value; }
    }

    /// <summary>
    /// Emits a laser particle from this agent. The direction is not normalised, so its length
    /// equals the distance to the target.
    /// </summary>
    public void DrawAttackLineTo(GameEntity a)
    {
      Vector3f dir = a.Position - Position;
      mGame.Particle(ParticleType.Laser, Position, dir, new ColorF(0.7f, 0, 0, 1f), new ColorF(0.7f, 0, 0, 1f));
    }

    public void DrawAttackLineTo(Vector3f pos)
    {
      Vector3f dir = pos - Position;
      mGame.Particle(ParticleType.Laser, Position, dir, new ColorF(0.7f, 0, 0, 1f), new ColorF(0.7f, 0, 0, 1f));
    }

    // The damage this agent does
    public override float Damage { get { return mDamage; } }


    /// <summary>
    /// Activate overwrites this with 1.0, so a smaller value only shows the grow-in effect if it is
    /// set after Activate. Update then grows it back toward 1.
    /// </summary>
    public float StartScale { set { mStartScale = value; } }

    // How fast this agent is moving right now
    public Vector3f Velocity { get { return mSteering.Velocity; } }

    public Structure HomeStructure { set { mHomeStructure = value; } }

    private Asteroid mCurrentAsteroid;
    /// <summary>
    /// Heading used for drawing. It lags the steering heading so that the model turns smoothly.
    /// </summary>
    private float mDrawAngle;
    private Steering mSteering;
    private bool mEnhanced;
    private List<Asteroid> mRoute;
    private Asteroid mTargetAsteroid;
    private RootNode mCurrentTargetNode;
    private Structure mCurrentTargetStructure;
    private GameEntity mCurrentTarget;
    public bool RequestingPath;

    // Our home structure
    private Structure mHomeStructure;

    /// <summary>
    /// Created at field initialisation so that the constructor can register states into it.
    /// </summary>
    FiniteStateMachine<State> mStateMachine = new FiniteStateMachine<State>();

    // How far away we need to be to attack
    private float mAttackDist = 50.0f;

    // How long to wait between attacks
    private float mAttackFreq = 0.5f;
    /// <summary>
    /// Energy regained per unit of time in Regen. It is overwritten by SetEnhancedValues.
    /// </summary>
    private float mRegenRate = 0.1f;
    private float mDamage;

    // Timer to set flocking to a certain frequency
    private float mFlockTimer = 0.0f;

    // The asteroids visible from our current asteroid
    List<Asteroid> mNearbyAsteroids = new List<Asteroid>(4);

    // Maximum speed our bodies allow...
    private float mMaxSpeed;
    /// <summary>
    /// Halfway between the minimum speed and mMaxSpeed. Render passes it as the lower bound of the
    /// wing-spread range.
    /// </summary>
    private float mMidSpeed;

    /// <summary>
    /// Starting true makes the first detailed update snap mDrawAngle instead of easing it from
    /// zero.
    /// </summary>
    private bool mLowDetail = true; // We start off low detail

    private float mStartScale = 0.2f; // At what scale to start rendering a new seedling

    /// <summary>
    /// The agent starts inactive until an Activate call succeeds. Each state object is given this
    /// agent, and the steering object is created last.
    /// </summary>
    public Agent()
    {
      mType = EntityType.Agent;

      mRadius = 7.0f;

      Active = false;

      // Add our states to the FSM
      mStateMachine.AddState(new AgentStateWander(this));
      mStateMachine.AddState(new AgentStateTravel(this));
      mStateMachine.AddState(new AgentStateKill(this));
      mStateMachine.AddState(new AgentStateDead(this));
      mStateMachine.AddState(new AgentStateAttackSurface(this));
      mStateMachine.AddState(new AgentStateAttackCore(this));
      mStateMachine.AddState(new AgentStateIdle(this));
      mStateMachine.AddState(new AgentStatePlant(this));
      mStateMachine.AddState(new AgentStateBurrowing(this));

      mSteering = new Steering(this);
    }

    /// <summary>
    /// Clear our target stuff from previous life as an agent
    /// </summary>
    public void ResetTargets()
    {
      // Unlike Reset, this leaves the target asteroid, route and steering untouched.
      mCurrentTarget = null;
      mCurrentTargetNode = null;
      mCurrentTargetStructure = null;
    }

    /// <summary>
    /// Finds the asteroid nearest the given point and asks it to accept the agent. The call returns
    /// false if there is no asteroid or if Add refuses. On failure, Owner, Position and the start
    /// scale have already been changed.
    /// </summary>
    public bool Activate(Vector3f position, int owner)
    {
      mStartScale = 1.0f;
      Owner = owner;
      Position = position;
      mCurrentAsteroid = mGame.GetNearestAsteroid(Position);
      mSteering.Reset();

      if (mCurrentAsteroid != null)
      {
        bool r = mCurrentAsteroid.Add(this);
        if (r)
        {
          // The agent takes its attributes from the asteroid that accepted it. Only then is the
          // machine restarted in Wander.
          Activate(mCurrentAsteroid.Attribs);
          mStateMachine.Reset(State.Wander);
        }
        return r;
      }
      return false;
    }

    /// <summary>
    /// Same as the positional overload, but Position is left as it was. A null asteroid returns
    /// false.
    /// </summary>
    public bool Activate(Asteroid ast, int owner)
    {
      mStartScale = 1.0f;
      Owner = owner;
      mCurrentAsteroid = ast;
      mSteering.Reset();

      if (mCurrentAsteroid != null)
      {
        bool r = mCurrentAsteroid.Add(this);
        if (r)
        {
          Activate(mCurrentAsteroid.Attribs);
          mStateMachine.Reset(State.Wander);
        }
        return r;
      }
      return false;
    }

    /// <summary>
    /// Clears navigation and targets, drops enhanced status and recomputes the derived values,
    /// which also refills energy. The flock timer starts at a random value in [0, 1).
    /// </summary>
    protected override void Reset()
    {
      base.Reset();
      Reveal(Owner);
      mFlockTimer = (float)Game.GameRandom.NextDouble();

      mTargetAsteroid = null;
      mSteering.Reset();
      mRoute = null;
      mNearbyAsteroids.Clear();

      mCurrentTargetNode = null;
      mCurrentTargetStructure = null;
      mCurrentTarget = null;

      mEnhanced = false;
      // The field is set directly and SetEnhancedValues is then called once, which gives the same
      // result as assigning the property.
      SetEnhancedValues();
    }

    // Travel to this Asteroid
    public bool TryTravel(Asteroid asteroid)
    {
      // This only records the destination. No check is made, a null asteroid is accepted, and the
      // result is always true.
      mTargetAsteroid = asteroid;
      return true;
    }

    /// <summary>
    /// Caps the steering speed. Min uses the global MinSpeed even for enhanced agents. A value
    /// outside the enum leaves the cap unchanged.
    /// </summary>
    public void SetSpeed(Speed speed)
    {
      switch (speed)
      {
        case Speed.Min:
          {
            mSteering.MaxSpeed = Globals.Agents.MinSpeed;
            break;
          }

        case Speed.Mid:
          {
            mSteering.MaxSpeed = mMidSpeed;
            break;
          }

        case Speed.Max:
          {
            mSteering.MaxSpeed = mMaxSpeed;
            break;
          }
      }
    }

    /// <summary>
    /// Sets the steering speed floor from the same three choices as SetSpeed.
    /// </summary>
    public void SetMinSpeed(Speed speed)
    {
      switch (speed)
      {
        case Speed.Min:
          {
            mSteering.MinSpeed = Globals.Agents.MinSpeed;
            break;
          }

        case Speed.Mid:
          {
            mSteering.MinSpeed = mMidSpeed;
            break;
          }

        case Speed.Max:
          {
            mSteering.MinSpeed = mMaxSpeed;
            break;
          }
      }
    }

    /// <summary>
    /// A random walk becomes a target walk. Any other steering mode keeps its mode but still gets
    /// the new target.
    /// </summary>
    public void UpdateDestination(Vector3f target)
    {
      mSteering.Target = target;

      if (mSteering.State == Steering.SteeringState.RandomWalk)
      {
        mSteering.State = Steering.SteeringState.Target;
      }
    }

    private void CollideWith(Vector3f centre, float radius)
    {
      mSteering.CollideWith(centre, radius);
    }

    /// <summary>
    /// True while the agent is visible to its owner, unless it is planting.
    /// </summary>
    public bool CountsInEmpire { get { return IsVisible(Owner) && !(mStateMachine.GetCurrentStateName() == State.Plant); } }

    #region update routines
    public override void Update(float time)
    {
      // When the camera is zoomed out a lot we're in low LOD mode
      // (seedlings are just points)
      bool oldLow = mGame.Camera.Scale < 0.17f;

      if (!oldLow)
      {
        if (mLowDetail)
        {
          // If transitioning, better to snap it in place
          mDrawAngle = mSteering.FacingAngle;
        }
        else
        {
          // Smooth the rotations of the model
          float diff = Utils.AngularDifference(mSteering.FacingAngle, mDrawAngle);
          // Moves 20% of the remaining angle each frame, so the easing depends on frame rate. A 1
          // rad gap closes by 0.2 rad on the first frame. In low detail the draw angle is not
          // updated at all.
          mDrawAngle += diff * 0.2f;
        }
      }

      mLowDetail = oldLow;

      if (mCurrentTargetStructure != null && !mCurrentTargetStructure.Active)
      {
        // If structure died, clear this agent's target
        mCurrentTargetStructure = null;
      }

      // Visibility is rebuilt from the asteroid's mask every frame. With no asteroid, the previous
      // visibility is kept.
      if (mCurrentAsteroid != null)
      {
        ResetVisibility();
        AddVisibilityMask(mCurrentAsteroid.VisibilityMask);
      }

      Game.StartProfile(46, "Steering");
      // Steering runs before the state machine, so states see this frame's position and velocity.
      mSteering.Update(time);
      Game.StopProfile();

      Game.StartProfile(47, "State machine");
      mStateMachine.Update(time);
      Game.StopProfile();

      // Seedlings grow to full size after appearing
      mStartScale += time * 0.3f;
      if (mStartScale > 1) mStartScale = 1;

      base.Update(time);

    }
    /// <summary>
    /// Moves the machine to Dead and sheds 15 feathers. The sound plays only when the agent is
    /// visible and on screen, and each feather checks visibility for itself.
    /// </summary>
    public override void Die()
    {
      mStateMachine.Transition(State.Dead);

      if (IsVisible() && OnScreen)
      {
        PlayDeathSound();
      }

      for (int i = 0; i < 15; ++i)
      {
        ShedFeather(130.0f);
      }
    }

    /// <summary>
    /// GetSoundVolumes fills a, b and vol, scaled by BomVolume. Nothing plays unless vol is
    /// positive.
    /// </summary>
    private void PlayDeathSound()
    {
      int a = 0, b = 0;
      int vol = 0;
      GetSoundVolumes(ref a, ref b, ref vol, Globals.Agents.BomVolume);
      if (vol > 0)
      {
        Game.Instance.FightSounds.PlaySound("death", vol, a, b);
      }
    }
    public void PlayCoreSound()
    {
      int a = 0, b = 0;
      int vol = 0;
      GetSoundVolumes(ref a, ref b, ref vol, Globals.Agents.BomVolume);
      if (vol > 0)
      {
        Game.Instance.FightSounds.PlaySound("core1", vol, a, b);
      }
    }

    #endregion

    /// <summary>
    /// Clears both targets first, so a false result leaves none. A free surface node is preferred.
    /// Otherwise one random structure is picked per call, and the call returns false if that
    /// structure is its own or has no surface node, even when other enemy structures exist.
    /// CurrentAsteroid must not be null.
    /// </summary>
    public bool TryAttackAsteroid()
    {
      mCurrentTargetStructure = null;
      mCurrentTargetNode = null;

      // Attack surface if first
      RootNode node = mCurrentAsteroid.GetFreeSurfaceNode();
      if (node != null)
      {
        mCurrentTargetNode = node;
        return true;
      }
      // Otherwise attack randomly any enemy structure
      else if (mCurrentAsteroid.Structures.Count > 0)
      {
        int count = mCurrentAsteroid.Structures.Count;
        int ind = Game.GameRandom.Next(count);

        Structure str = mCurrentAsteroid.Structures[ind];

        if (str.Owner != Owner)
        {
          RootNode surf = str.SurfaceNode;

          if (surf != null)
          {
            mCurrentTargetStructure = str;
            mCurrentTargetNode = surf;
            return true;
          }
        }
      }

      return false;
    }


    /// <summary>
    /// Do we have a target node? if so set to that
    /// </summary>
    public bool CheckForEntrance()
    {
      // On failure the existing targets are left as they were. On success only the structure
      // target is cleared.
      RootNode node = mCurrentAsteroid.GetFreeSurfaceNode();
      if (node != null)
      {
        mCurrentTargetStructure = null;
        mCurrentTargetNode = node;
        return true;
      }

      return false;
    }

    #region rendering
    /// <summary>
    /// The point sprite fades out between scales 0.17 and 0.22: at 0.195 its alpha is 0.5, and
    /// below 0.17 it stays fully opaque. The full model fades in between 0.17 and 0.25: at 0.21 its
    /// alpha is 0.5.
    /// </summary>
    public override void Render(float scale)
    {
      if (!IsVisible()) return;

      Game.StartProfile(48, "Seedling render");

      base.Render(scale);

      ColorF col = ColonyGame.GetFactionColour(Owner, 2);
      if (mEnhanced)
      {
        col.A = 0.5f;
        Game.DrawSprite(Game.TextureIndex.Spot, Position, Radius * 5, 1f, col);
      }

      col = ColonyGame.GetFactionColour(Owner, 0);
      float alpha = 1.0f;
      if (scale < 0.22f)
      {
        if (scale > 0.17f) alpha = 1.0f - ((scale - 0.17f) / (0.22f - 0.17f));
        col.A = alpha;

        Game.DrawSprite(Game.TextureIndex.Point, Position, Radius * 10, 2.0f / (scale * 10), col);
      }

      float changepoint = 0.17f; // Zoom level at which the seedlings start to draw...

      if (scale < changepoint)
      {
        // Stops the profile started above, because this exit skips the StopProfile at the end.
        Game.StopProfile();
        return;
      }

      // Draw the agent overlayed from fractal point to full model (smooth transition)
      float bodyshow = 0.25f; // Zoom level at which we see the full model

      // We're somewhat beyond the 'low detail' stage
      alpha = 1;
      if (scale < bodyshow)
      {
        alpha = (scale - changepoint) / (bodyshow - changepoint);
      }
      else
      {
        alpha = 1.0f;
      }

      // Mid speed is passed as the lower speed bound, so the wings spread between mid and max
      // speed. Health is passed as the fraction of current to maximum energy.
      DrawSeedling(Attribs, mStartScale, Position, Owner, mMidSpeed, mSteering.CurrentSpeed, mMaxSpeed, mDrawAngle, alpha, mCurrentEnergy / mMaxEnergy);

      Game.StopProfile();
    }

    // For speedline rendering:
    public static void DrawSeedling(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha)
    {
      // Draws at full health, so no damage tint is applied.
      DrawSeedling(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, alpha, 1.0f);
    }
    // Draw our body using procedural graphics:
    public static void DrawSeedling(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha, float healthProportion)
    {
      ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
      ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
      ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
      ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

      col1.A = col3.A = col4.A = col5.A = alpha;

      // Damage tint: green and blue are scaled by health, and red is pushed toward 1 by the lost
      // fraction. At health 0.25 and red 0.2, green and blue become a quarter of their values and
      // red becomes 0.2 + 0.8 × 0.75 = 0.8. col4 is never tinted.
      col1.G *= healthProportion;
      col1.B *= healthProportion;
      col3.G *= healthProportion;
      col3.B *= healthProportion;
      col5.G *= healthProportion;
      col5.B *= healthProportion;
      healthProportion = 1 - healthProportion;
      col1.R += (1 - col1.R) * healthProportion;
      col3.R += (1 - col3.R) * healthProportion;
      col5.R += (1 - col5.R) * healthProportion;

      DrawSeedling(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col3, col4, col5);
    }

    public static void DrawSeedling(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle,
      ColorF col1, ColorF col3, ColorF col4, ColorF col5)
    {
      // Get parameters for the agent's body...
      float size = (1.2f + attr.Energy * 2.5f) * 0.5f * scale;

      float strength = attr.Strength;
      float speed = attr.Speed;
      float energy = attr.Energy;

      float width, length;
      Vector3f pos1 = position;
      Vector3f pos3 = position;

      Vector3f dir;

      //  Wings...
      float wspace = 1.3f;

      // The spread factor is 1.0 at or below minspeed and 1.3 at or above maxspeed, linear in
      // between. When the two bounds are equal, the division branch cannot be reached. At halfway
      // the factor is 1.15, so each wing sits 2.645 rad from the heading.
      if (spd < minspeed) wspace = 1.0f;
      else if (spd < maxspeed) wspace = 1.0f + ((spd - minspeed) / (maxspeed - minspeed)) * 0.3f;

      float wingangle = 2.3f * wspace;

      // A higher Speed attribute gives longer and thinner wings. At Speed 1 the width is 0.05 ×
      // size.
      length = (9 + speed * 15) * size;
      width = (0.15f - speed * 0.1f) * size;
      dir = new Vector3f((float)Math.Cos(facingangle + wingangle), (float)Math.Sin(facingangle + wingangle), 0) * length;
      Game.DrawSprite(Game.TextureIndex.Wing, pos1, pos1 + dir, col5, col4, width, width);

      dir = new Vector3f((float)Math.Cos(facingangle - wingangle), (float)Math.Sin(facingangle - wingangle), 0) * length;
      Game.DrawSprite(Game.TextureIndex.Wing, pos3, pos3 + dir, col5, col4, width, width);

      // Body...
      float bodyFront = 0.2f;
      float bodyBack = -1.6f;
      length = (2 + 14 * energy) * size;
      width = (0.1f + energy * 0.2f) * size;
      dir = new Vector3f((float)Math.Cos(facingangle), (float)Math.Sin(facingangle), 0) * length;
      // The body runs from 1.6 lengths behind the position to 0.2 lengths ahead, along the
      // heading. Its length and width grow with Energy.
      Game.DrawSprite(Game.TextureIndex.Wing, pos1 + dir * bodyBack, pos1 + dir * bodyFront, col1, col3, width, width);

      // And nose...
      col1 *= new ColorF(1, .4f, .2f, 1);
      length = (Globals.Agents.NoseLengthMin + (Globals.Agents.NoseLengthMax - Globals.Agents.NoseLengthMin) * strength) * size;
      width = (0.03f + strength * 0.02f) * size;
      // With bodyFront at 0.2 this offset is zero, so the nose starts at the agent's position. Its
      // length blends from NoseLengthMin to NoseLengthMax by Strength.
      pos1 += dir * (bodyFront - 0.2f);
      dir = new Vector3f((float)Math.Cos(facingangle), (float)Math.Sin(facingangle), 0) * length;
      Game.DrawSprite(Game.TextureIndex.Wing, pos1, pos1 + dir, col1, col1, width, width);
    }
    #region drawing for low lod
    /// <summary>
    /// Only owner and alpha affect the result: a fixed size-32 point in faction colour 1.
    /// </summary>
    public static void DrawSeedlingLow(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha)
    {
      //  Get the colors:
      ColorF col1 = ColonyGame.GetFactionColour(owner, 1);

      col1.A = alpha;

      Game.DrawSprite(Game.TextureIndex.Point, position, 32, 1, col1);
    }
    #endregion

    #region rendering for speedline
    /// <summary>
    /// Same body segment as DrawSeedling, with no health tint.
    /// </summary>
    public static void DrawSeedlingBody(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha)
    {
      ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
      ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
      ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
      ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

      col1.A = col3.A = col4.A = col5.A = alpha;

      DrawSeedlingBody(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col3, col4, col5);
    }

    public static void DrawSeedlingBody(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle,
      ColorF col1, ColorF col3, ColorF col4, ColorF col5)
    {
      // Get parameters for the agent's body...
      float size = (1.2f + attr.Energy * 2.5f) * 0.5f * scale;

      float energy = attr.Energy;

      Vector3f dir;

      float length = (2 + 14 * energy) * size;
      float wing_width = (0.1f + energy * 0.2f) * size;
      dir = new Vector3f((float)Math.Cos(facingangle), (float)Math.Sin(facingangle), 0) * length;
      Game.DrawSprite(Game.TextureIndex.Wing, position + dir * (-1.6f), position + dir * (0.2f), col1, col3, wing_width, wing_width);

    }

    /// <summary>
    /// Draws a single wing straight along facingangle, with no spread offset, so the caller
    /// supplies the angle of each wing.
    /// </summary>
    public static void DrawSeedlingWing(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha)
    {
      ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
      ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
      ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
      ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

      col1.A = col3.A = col4.A = col5.A = alpha;

      DrawSeedlingWing(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col3, col4, col5);
    }

    public static void DrawSeedlingWing(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle,
      ColorF col1, ColorF col3, ColorF col4, ColorF col5)
    {
      // Get parameters for the agent's body...
      float size = (1.2f + attr.Energy * 2.5f) * 0.5f * scale;

      float speed = attr.Speed;

      Vector3f dir;

      float angle = facingangle;
      //  Wings...
      float wing_width = (0.15f - speed * 0.1f) * size;
      dir = new Vector3f((float)Math.Cos(angle), (float)Math.Sin(angle), 0) * (9 + speed * 15) * size;
      Game.DrawSprite(Game.TextureIndex.Wing, position, position + dir, col5, col4, wing_width, wing_width);
    }

    public static void DrawSeedlingNose(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle, float alpha)
    {
      ColorF col1 = ColonyGame.GetFactionColour(owner, 0);
      ColorF col3 = ColonyGame.GetFactionColour(owner, 2);
      ColorF col4 = ColonyGame.GetFactionColour(owner, 3);
      ColorF col5 = ColonyGame.GetFactionColour(owner, 4);

      col1.A = col3.A = col4.A = col5.A = alpha;

      DrawSeedlingNose(attr, scale, position, owner, minspeed, spd, maxspeed, facingangle, col1, col3, col4, col5);
    }

    /// <summary>
    /// Draws the same nose as DrawSeedling. The zero offset again starts it at the given position.
    /// </summary>
    public static void DrawSeedlingNose(Attributes attr, float scale, Vector3f position, int owner, float minspeed, float spd, float maxspeed, float facingangle,
      ColorF col1, ColorF col3, ColorF col4, ColorF col5)
    {
      // Get parameters for the agent's body...
      float size = (1.2f + attr.Energy * 2.5f) * 0.5f * scale;

      float strength = attr.Strength;
      float energy = attr.Energy;

      Vector3f pos2 = position;

      Vector3f dir;
      float length = (2 + 14 * energy) * size;
      dir = new Vector3f((float)Math.Cos(facingangle), (float)Math.Sin(facingangle), 0) * length;

      // And nose...
      col1 *= new ColorF(1, .4f, .2f, 1);
      length = (Globals.Agents.NoseLengthMin + (Globals.Agents.NoseLengthMax - Globals.Agents.NoseLengthMin) * strength) * size;
      float width = (0.03f + strength * 0.02f) * size;
      pos2 += dir * (0.2f - 0.2f);
      dir = new Vector3f((float)Math.Cos(facingangle), (float)Math.Sin(facingangle), 0) * length;
      Game.DrawSprite(Game.TextureIndex.Wing, pos2, pos2 + dir, col1, col1, width, width);
    }
    #endregion

    public override void DrawInfo(float alpha, float scale)
    {
      // Info is drawn only when zoomed in past 0.2.
      if (scale > 0.2f) base.DrawInfo(alpha, scale);
    }
    #endregion

    /// <summary>
    /// Walks from the agent's spatial tree node up through each parent and collects every asteroid
    /// stored in those nodes. The nearest asteroid closer than 10000 becomes the current asteroid.
    /// If none is found, the current asteroid is unchanged.
    /// </summary>
    public void FindNearbyAsteroids(Asteroid[] list)
    {
      mNearbyAsteroids.Clear();

      QuadTree node = SpatialTreeNode;

      Asteroid closest = null;
      float closestDist = 10000;

      while (node != null)
      {
        foreach (GameEntity entity in node.Entities)
        {
          if (entity.Type == EntityType.Asteroid)
          {
            Asteroid ast = (Asteroid)entity;

            Vector3f vec = ast.Position - Position;
            float distToAst = vec.Length;
            if (distToAst < closestDist)
            {
              closestDist = distToAst;
              closest = ast;
            }

            mNearbyAsteroids.Add(ast);
          }
        }

        node = node.Parent;
      }

      if (closest != null)
      {
        mCurrentAsteroid = closest;
      }
    }

    public void Flock(float time, float amount)
    {
    }

    /// <summary>
    /// Agents that are burrowing, planting or dead take no damage. Damage is per frame at 60 fps:
    /// Damage 0.5 at time 1/30 deals 1. An agent dies only when energy drops below zero, so exactly
    /// zero survives.
    /// </summary>
    public override void AttackedBy(GameEntity other, float time)
    {
      if (IsBusy())
      {
        return;
      }

      // "Damage at 60 fps"
      float realTimeDamage = time * 60f;

      // Work out how much damage stuck
      // (attackers win attacks through individual attributes.)
      float damage = other.Damage * realTimeDamage;

      // Travelling agents hit by another agent take damage scaled by AttackTravellerMultiplier.
      if (mStateMachine.CurrentState.Name == State.Travel && other is Agent)
      {
        damage *= Globals.Agents.AttackTravellerMultiplier;
      }

      mCurrentEnergy -= damage;

      if (mCurrentEnergy < 0.0f)
      {
        if (mCurrentAsteroid != null)
          mCurrentAsteroid.ReportDeath(this);

        // Count kill if we're observing
        if (Owner != 1 && other.Owner == 1 && other.IsVisible(1))
        {
          Game.Instance.DataRecorder.RecordEnemySeedlingDied();
        }
        if (mOwner == 1 && IsVisible(1))
        {
          Game.Instance.DataRecorder.RecordPlayerSeedlingDied();
        }

        Die();
      }
      else
      {
        // Shed a number of bodies based on damage
        // (more bodies shed = bigger visual explosion?
        // = more SfX?)
        int numBodies = (int)(damage * 2f) + 1;
        if (numBodies == 0 && Game.GameRandom.Next(5) == 0)
        {
          numBodies = 1;
        }

        // Don't let too many bodies escape at once:
        if (numBodies > 12)
        {
          numBodies = 12;
        }

        // Shed those bodies
        for (int i = 0; i < numBodies; ++i)
        {
          // Feathers fly harder as damage grows: the force is 40 + 5 × damage.
          ShedFeather(40.0f + (5.0f * damage));
        }

        // If we didn't die and we're attacked by an agent, target them
        if (other is Agent || other is Mine)
        {
          // Attack this agent
          mCurrentTarget = other;
          if (mStateMachine.GetCurrentStateName() != State.Travel)
          {
            mStateMachine.Transition(State.Kill);
          }
        }
      }

      // If were attacked; raise flag for battle notification
      if (Owner == 1 && mCurrentAsteroid != null)
      {
        mCurrentAsteroid.SendBattleWarning = true;
      }
    }
    /// <summary>
    /// These three states make AttackedBy ignore incoming damage.
    /// </summary>
    public bool IsBusy()
    {
      return mStateMachine.GetCurrentStateName() == State.Burrowing || mStateMachine.GetCurrentStateName() == State.Plant || mStateMachine.GetCurrentStateName() == State.Dead;
    }


    /// <summary>
    /// Pushes against the circle, then lets steering react with triple the time step.
    /// </summary>
    public void AvoidCircle(Vector3f centre, float radius, float minRadius, float time)
    {
      CollideWith(centre, radius);
      mSteering.NoticeCircle(centre, radius, minRadius, time * 3, false);
    }

    /// <summary>
    /// dist is the gap between this agent's edge and the circle's edge. Steering is only told to
    /// come back once that gap exceeds maxRadius.
    /// </summary>
    public void StayNearCircle(Vector3f centre, float radius, float maxRadius, float time)
    {
      Vector3f outwards = new Vector3f(0, 0, 0);
      float dist = 1.0f;
      dist = IsInside(centre, radius, out outwards) - mRadius;

      if (dist > maxRadius)
      {
        outwards *= -1;

        mSteering.NoticeCircle(centre, radius + maxRadius, Globals.Agents.MinAltitude, time, true);
      }
    }

    public void SetSteeringMode(Steering.SteeringState state)
    {
      mSteering.State = state;
    }

    public void Wander()
    {
      // Random walk at mid speed.
      mSteering.State = Steering.SteeringState.RandomWalk;
      SetSpeed(Speed.Mid);
    }

    public void Plant(Vector3f target)
    {
      // Entering Plant makes the agent busy, so it stops taking damage and stops counting in its
      // empire.
      mStateMachine.Transition(State.Plant);
    }

    /// <summary>
    /// Return by which dist the entity is inside the circle 
    /// (negative for outside). Also returns a normal to the
    /// point of entering the circle on its tangent.
    /// </summary>
    public float IsInside(Vector3f centre, float radius, out Vector3f outwards)
    {
      // The result is the distance from the circle's edge: positive outside and negative inside.
      // For example, 120 from the centre with radius 100 gives 20. outwards is the unit vector
      // from the centre to the agent.
      Vector3f vec = Position - centre;
      float dist = vec.Length;
      outwards = vec / dist;

      return dist - radius;
    }

    // Get a piece of this agent to fly off. This is used
    // when the agent is hit or killed (a lot of bodies fly off
    // and break up the agent visually)
    private void ShedFeather(float force)
    {
      // Invisible agents spawn no particles. The velocity is 90% of the agent's own, plus a random
      // amount in ±force/2 on X and Y. Colours are faction indices 2 to 4, and size grows with
      // Energy.
      if (!IsVisible()) return;

      Vector3f vel = mSteering.Velocity * 0.9f;
      vel.X += force * (float)(Game.GameRandom.NextDouble() - 0.5);
      vel.Y += force * (float)(Game.GameRandom.NextDouble() - 0.5);

      mGame.Particle(ParticleType.Wing,
        Position,
        vel,
        ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)),
        ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)), 1.0f + mAttributes.Energy * 2);
    }

    public void PlayAttackSound()
    {
      // So many agents might attack at once,
      // we skip a frame occasionally for each of them
      if (mGame.FightSoundTimer > 0) return;
      // The timer is shared through mGame, so while it is positive no agent starts a fight sound.
      mGame.FightSoundTimer = 3;

      int a = 0, b = 0;
      int vol = 0;
      GetSoundVolumes(ref a, ref b, ref vol, Globals.Agents.BomVolume);

      if (vol > 0)
      {
        string soundname = mEnhanced ? "efight" : "fight";

        // Picks one of three variants numbered 0 to 2, with an "e" prefix for enhanced agents.
        Game.Instance.FightSounds.PlaySound(soundname + Game.GameRandom.Next(0, 3), vol, a, b);
      }
    }




    public void PlayPlantSound()
    {
      int a = 0, b = 0;
      int vol = 0;
      // Scaled by 255 rather than BomVolume, and picks one of four variants numbered 0 to 3.
      GetSoundVolumes(ref a, ref b, ref vol, 255f);
      if (vol > 0)
      {
        string soundname = "plant";

        Game.Instance.TreeSounds.PlaySound(soundname + Game.GameRandom.Next(4),
          vol, a, b);
      }
    }




    protected override void SetEnergy()
    {
      if (mEnhanced)
      {
        // Health follows the same power curve as speed and damage. Both maximum and current energy
        // are set, so any call restores full health.
        mMaxEnergy = mCurrentEnergy = Globals.Agents.MinHealthSuper + (float)Math.Pow(mAttributes.Energy, Globals.Agents.HealthPower)
          * (Globals.Agents.MaxHealthSuper - Globals.Agents.MinHealthSuper);
      }
      else
      {
        mMaxEnergy = mCurrentEnergy = Globals.Agents.MinHealth + (float)Math.Pow(mAttributes.Energy, Globals.Agents.HealthPower)
          * (Globals.Agents.MaxHealth - Globals.Agents.MinHealth);
      }
    }

    protected override void Regen(float time)
    {
      // Regains mRegenRate per unit of time, clamped to MaxEnergy.
      mCurrentEnergy += time * mRegenRate;
      if (mCurrentEnergy > MaxEnergy) mCurrentEnergy = MaxEnergy;
    }

    public float AttackRange
    {
      get
      {
        return mAttackDist;
      }
    }

    public float AttackRepeatTime
    {
      get
      {
        return mAttackFreq;
      }
    }
  }
}
