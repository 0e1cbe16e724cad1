/*
 * Drives a tree-like structure on an asteroid that periodically spawns seedling agents from its
 * leaves and can grow a flower once fully levelled. Update counts down a spawn timer whose length
 * depends on the level. When the timer runs out, Update resets it and then calls TrySpawnAgent, so
 * SpawnAgent reads the new timer value when it sets the leaf's regrowth time. A flower state
 * machine moves from Waiting to OnTimer to Growing, with AddFlower attaching a flower to a random
 * leaf. The remaining overrides supply per-level timings, energy regeneration, sound, growth
 * creation and teardown, and a zoomed-out beacon drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalromex.Maths;

namespace Eufloria
{
    class StructureSeeder : Structure
    {
        #region Variables

        /// <summary>
        /// Seconds until the next spawn attempt; it is reset from the per-level spawn times in
        /// Update.
        /// </summary>
        private float mSpawnTimer = Globals.Structures.SpawnTime1;
        /// <summary>
        /// Field initialisers run before the constructor body, so the constructor's flower roll
        /// uses this global default, not a value passed to SetFlowerProbability.
        /// </summary>
        private float mFlowerProbability = Globals.Structures.FlowerProbability;
        private FlowerGrowthStage mFlowerGrowthStage = FlowerGrowthStage.Barren;
        private float mFlowerGrowTime = 0;

        #endregion

        /// <summary>
        /// Only a barren structure gets a new roll: one already waiting, on its timer or growing
        /// keeps its stage, whatever the new probability.
        /// </summary>
        public override void SetFlowerProbability(float probability)
        {
            mFlowerProbability = probability;
            if (mFlowerGrowthStage == FlowerGrowthStage.Barren && Game.GameRandom.NextDouble() < mFlowerProbability)
                mFlowerGrowthStage = FlowerGrowthStage.Waiting;
        }

        public StructureSeeder(Vector3f position, float angle, Asteroid parent, int owner, RootNode SurfaceNode)
            : base(position, angle, parent, owner, SurfaceNode)
        {
            if (Game.GameRandom.NextDouble() < mFlowerProbability)
                mFlowerGrowthStage = FlowerGrowthStage.Waiting;
        }

        /// <summary>
        /// A flower is only attached when no super seedlings exist yet, the tree has at least one
        /// leaf and the colony game supplies a flower; every other case defers to the base
        /// implementation.
        /// </summary>
        public override SuperSeedling AddFlower()
        {
            if (mSuperSeedlings.Count == 0)
            {
                TreeWalkerLeafFinder w = new TreeWalkerLeafFinder(Base);
                w.Walk();
                if (w.Result.Count > 0)
                {
                    TreeLeaf l = w.Result[Game.GameRandom.Next(w.Result.Count)];
                    Flower f = Game.Instance.ColonyGame.GetFlower(this);
                    if (f != null)
                    {
                        // Leaving OnTimer here stops Update from calling AddFlower again on later
                        // frames.
                        mFlowerGrowthStage = FlowerGrowthStage.Growing;
                        f.Branch = l;
                        l.Flower = f;
                        mSuperSeedlings.Add(f);
                        f.Position = l.Start;
                        f.CurrentAsteroid = ParentAsteroid;
                        return f;
                    }
                    else
                        return base.AddFlower();
                }
            }
            return base.AddFlower();
        }

        public override void Update(float time)
        {
            // Without a game instance, neither spawning nor flower logic runs; only the base
            // update happens.
            if (mGame == null)
            {
                base.Update(time);
                return;
            }

            if (mLevel > 0)
            {
                mSpawnTimer -= time;
                if (mSpawnTimer < 0)
                {
                    // Levels other than 2, 3 and 4 fall back to the level 1 spawn time. The timer
                    // is reset before the spawn attempt and whether or not that attempt succeeds.
                    switch (mLevel)
                    {
                        case 1:
                        default:
                            mSpawnTimer = Globals.Structures.SpawnTime1;
                            break;
                        case 2:
                            mSpawnTimer = Globals.Structures.SpawnTime2;
                            break;
                        case 3:
                            mSpawnTimer = Globals.Structures.SpawnTime3;
                            break;
                        case 4:
                            mSpawnTimer = Globals.Structures.SpawnTime4;
                            break;
                    }
                    TrySpawnAgent();
                }
                // Flower progress only advances at maximum level, while the global flower count is
                // nonzero.
                if (mLevel >= MaxLevel && Globals.Flowers.Available != 0)
                {
                    switch (mFlowerGrowthStage)
                    {
                        case FlowerGrowthStage.Waiting:
                            // The grow time is set to zero, so on the next update with positive
                            // time it goes negative and AddFlower is tried. If AddFlower fails to
                            // attach a flower, the stage stays OnTimer and it is retried on every
                            // later update.
                            mFlowerGrowthStage = FlowerGrowthStage.OnTimer;
                            mFlowerGrowTime = 0;
                            break;
                        case FlowerGrowthStage.OnTimer:
                            mFlowerGrowTime -= time;
                            if (mFlowerGrowTime < 0)
                                AddFlower();
                            break;
                        default:
                            break;
                    }
                }
            }
            base.Update(time);
        }

        public bool TrySpawnAgent()
        {
            // The parent asteroid decides whether this owner may spawn another seedling;
            // SpawnAgent itself does not check.
            if (ParentAsteroid.CanSpawnSeedling(Owner))
            {
                SpawnAgent();
                return true;
            }
            return false;
        }

        public void SpawnAgent()
        {
            TreeWalkerLeafFinder w = new TreeWalkerLeafFinder(Base);

            w.Walk();
            List<TreeLeaf> l = w.Result;
            List<TreeLeaf> l2 = new List<TreeLeaf>();
            // Fully grown leaves are preferred; if none are grown, one leaf is picked at random
            // from all leaves, so an empty tree gives no leaf.
            foreach (TreeLeaf f in l)
            {
                if (f.FinishedGrowing)
                {
                    l2.Add(f);
                }
            }
            if (l2.Count == 0 && l.Count > 0)
            {
                int rnd = Game.GameRandom.Next() % l.Count;
                l2.Add(l[rnd]);
            }

            // With no leaf, the seedling starts at the structure's position, facing the asteroid's
            // rotation plus this structure's polar angle.
            Vector3f Pos = Position;
            float Angle = ParentAsteroid.Rotation + mPolarCoords.X;

            if (l2.Count > 0)
            {
                int rnd = Game.GameRandom.Next() % l2.Count;
                TreeLeaf a = l2[rnd];

                Angle = a.CurrentAngle;
                Pos = a.Start;

                // Add a little force too
                if (a.Parent != null)
                {
                    a.Parent.AddForce(new Vector3f(Game.GameRandom.NextDouble() * 2 * Math.PI) * (5.0f + (float)Game.GameRandom.NextDouble() * 5.0f), false);
                }

                a.CurrentLength = 0;
                // The used leaf is shrunk to zero and regrows over one spawn interval per
                // candidate leaf, less a second: a 10 second timer and 3 candidates give 29
                // seconds.
                float nextDuration = mSpawnTimer * l2.Count;
                nextDuration -= 1.0f;
                a.SetGrowthTime(nextDuration);
            }

            // The leaf changes above happen even when no seedling is available from the game.
            Agent s = GameEntity.mGame.GetSeedling(Attribs);

            if (s != null)
            {
                s.Activate(ParentAsteroid, Owner);
                s.Position = Pos;
                // The seedling faces opposite the leaf angle, and its speed is set to -50.
                s.FacingAngle = Angle + Jalromex.Core.Utils.PI;
                s.Steer.CurrentSpeed = -50;
                s.Enhanced = mEnhanced;

                if (Owner == 1)
                {
                    Game.Instance.DataRecorder.RecordSeedlingSpawned();
                }

                if (OnScreen)
                {
                    int NumParticles = 6;
                    for (int i = 0; i < NumParticles; i++)
                    {
                        // Each of the six wing particles goes at an angle within 0.1 radians of
                        // the seedling's facing angle, at a negated speed of 10 to 70, in two
                        // random faction colour shades.
                        Vector3f velocity = new Vector3f((s.FacingAngle - 0.1f + 0.2f * (float)Game.GameRandom.NextDouble())) * -(10.0f + (float)Game.GameRandom.NextDouble() * 60.0f);
                        GameEntity.CGame.Particle(ParticleType.Wing,
                            Pos,
                            velocity,
                            ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)),
                            ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(2, 5)));
                    }
                }
            }
        }

        /// <summary>
        /// Play sound proportional to the level of the tree
        /// </summary>
        public override void PlaySound()
        {
            int left = 0;
            int right = 0;
            int volume = 0;
            GetSoundVolumes(ref left, ref right, ref volume, Globals.Structures.SoundVolume);
            if (volume > 0)
            {
                // Level 3 plays sample "tree2"; the clamp to MaxLevel only caps the sample index
                // at the top.
                int iSample = Math.Min(mLevel - 1, MaxLevel);
                
                Game.Instance.TreeSounds.PlaySound("tree" + iSample, volume, left, right);
            }
        }

        protected override void CreateGrowth()
        {
            // The base stalk's growth duration is 3 seconds shorter than the first level time; a
            // single leaf is added to the new stalk.
            int maxAge = 5;

            float dur = Globals.Structures.LevelTime1 - 3.0f;

            TreeBaseStalk baseStalk = new TreeBaseStalk(this, r, 0, 35, Globals.Structures.StartThickness, dur, Position, true);
            Base = baseStalk;
            Base.MaxAge = maxAge;
            Base.CurrentAngle = mAngle;
            baseStalk.AddLeaf(0, 3);
        }

        protected override void DestroyGrowth()
        {
            // Tree teardown effects are only walked when the structure is visible.
            if (IsVisible())
            {
                TreeDestroyer w = new TreeDestroyer(this.Base, this.Owner);
                w.Walk();
            }
        }

        /// <summary>
        /// Updates the tree at the macro level
        /// </summary>
        protected override void UpdateFlowerMacro()
        {
            // Once a flower stage is past barren, plucked and waiting, the growth is snapped to
            // rest before the base macro update.
            if (mFlowerGrowthStage != FlowerGrowthStage.Barren &&
                mFlowerGrowthStage != FlowerGrowthStage.Plucked &&
                mFlowerGrowthStage != FlowerGrowthStage.Waiting
                )
                Base.SnapToRest();

            // any other macro level stuff..
            base.UpdateFlowerMacro();
        }

        protected override void Regen(float time)
        {
            // Energy rises linearly with elapsed time at the global regen rate, clamped at
            // MaxEnergy.
            mCurrentEnergy += time * Globals.Structures.RegenRate;

            if (mCurrentEnergy > MaxEnergy)
                mCurrentEnergy = MaxEnergy;
        }

        protected override void GetNextLevelAge()
        {
            // Levels other than 2, 3 and 4 use the level 1 time.
            switch (mLevel)
            {
                case 1:
                default:
                    mNextLevelAge = Globals.Structures.LevelTime1;
                    break;
                case 2:
                    mNextLevelAge = Globals.Structures.LevelTime2;
                    break;
                case 3:
                    mNextLevelAge = Globals.Structures.LevelTime3;
                    break;
                case 4:
                    mNextLevelAge = Globals.Structures.LevelTime4;
                    break;
            }
        }

        public override void Render(float scale)
        {
            base.Render(scale);

            if (IsVisible())
            {
                const float startZoom = 0.03f;
                const float zoomTransition = 0.39f;

                // The beacon only draws when zoomed out below 0.39. It is fully opaque at 0.03 or
                // less and fades linearly to zero at 0.39: at scale 0.21, 1 - 0.18 / 0.36 gives
                // 0.5. The result is then multiplied by BeaconAlpha.
                if (scale < zoomTransition)
                {
                    float beacon = 0;

                    if (scale > startZoom)
                    {
                        beacon = 1.0f - ((scale - startZoom) / (zoomTransition - startZoom));
                    }
                    else
                    {
                        beacon = 1.0f;
                    }
                    beacon *= BeaconAlpha;

                    // Age progress moves the drawn seedling up to 500 units out along the
                    // structure's angle and is passed as 1 - progress; the 1 / scale argument
                    // cancels the zoom.
                    float progress = TotalAge / MaxTotalAge;                    

                    Vector3f offset = new Vector3f((float)mAngle) * 500 * progress;



                    Agent.DrawSeedling(ParentAsteroid.Attribs, 1 / scale, Position + offset, Owner, 0, 1 - progress, 1, mAngle + Jalromex.Core.Utils.PI, beacon);
                }
            }
        }
    }
}
