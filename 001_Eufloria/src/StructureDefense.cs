/*
 * A defensive tree structure that launches missiles from its stalks and, at full level, grows a
 * mine on one of them. Update first prunes missiles that are inactive or have left this tree's
 * asteroid. Above level 1 it fires on a randomised reload timer whenever a target exists, capped
 * by a per-level ammo count. A growth-stage cycle of Barren, Waiting and OnTimer, then Growing
 * once AddFlower succeeds, produces the mine, and RespawnDefenseMine resets it to Barren to repeat
 * the cycle. Overrides also set health, regen, level ages, damage scaling, sounds and a zoomed-out
 * missile icon.
 */
using System;
using System.Collections.Generic;

using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.UI;
namespace Eufloria
{
    class StructureDefense: Structure
    {
        /// <summary>
        /// Missiles launched by this tree that are still alive on its asteroid; Fire compares their
        /// Count against the ammo cap.
        /// </summary>
        DeferredList<Missile> mMissiles = new DeferredList<Missile>();
        float mReloadTime;
        float mTimer;

        public StructureDefense(Vector3f position, float angle, Asteroid parent, int owner, RootNode SurfaceNode)
            : base(position, angle, parent, owner, SurfaceNode)
        {
            // Reload is ReloadMin plus the speed attribute raised to ReloadPowerRule times the
            // min-to-max span, so a speed of 0 gives ReloadMin and a speed of 1 gives ReloadMax.
            mReloadTime = Globals.Missiles.ReloadMin + 
                (float)Math.Pow(mAttributes.Speed, Globals.Missiles.ReloadPowerRule) * (Globals.Missiles.ReloadMax - Globals.Missiles.ReloadMin);
            // Starting the countdown at a random point in the first reload staggers the first
            // shots of trees built together.
            mTimer = mReloadTime * (float)Game.GameRandom.NextDouble();
        }

        public override void Update(float time)
        {
            if (GameEntity.mGame == null)
            {
                return;
            }
            // Removal is deferred because the list is being enumerated; ProcessDeferred applies it
            // before the count is used.
            foreach (Missile m in mMissiles)
            {
                if (m.ParentAsteroid != ParentAsteroid || !m.Active)
                {
                    mMissiles.RemoveDeferred(m);
                }
            }
            mMissiles.ProcessDeferred();


            if (mLevel > 1)
            {
                mTimer -= time;
                if (mTimer < 0.0f)
                {
                    // The timer restarts whether or not a target is found, so an idle tree checks
                    // for targets once per reload period.
                    mTimer = mReloadTime;

                    GameEntity nearestTarget = Missile.FindTarget(this.Owner, this.ParentAsteroid);
                    if (nearestTarget != null)
                    {
                        Fire();
                    }
                }
            }


            // Mine growth only runs at max level and while Flowers.Available is nonzero.
            if (mLevel >= MaxLevel && Globals.Flowers.Available != 0)
            {
                if (mFlowerGrowthStage == FlowerGrowthStage.Barren)
                {
                    if (Enhanced)
                    {
                        mFlowerGrowthStage = FlowerGrowthStage.Waiting;
                    }
                }
                else if (mFlowerGrowthStage == FlowerGrowthStage.Waiting)
                {
                    mFlowerGrowthStage = FlowerGrowthStage.OnTimer;
                    // A grow time of zero means the next OnTimer update already goes negative and
                    // tries AddFlower.
                    mFlowerGrowTime = 0.0f;
                }
                else if (mFlowerGrowthStage == FlowerGrowthStage.OnTimer)
                {
                    mFlowerGrowTime -= time;
                    if (mFlowerGrowTime < 0.0f)
                    {
                        // A null result leaves the stage at OnTimer, so the attempt repeats on
                        // later updates.
                        Mine mine = (Mine)AddFlower();
                        if (mine != null)
                        {
                            // Every mine after the first one this tree grows is flagged as
                            // respawned.
                            if (mGrownFlower)
                            {
                                mine.Respawned = true;
                            }
                            mGrownFlower = true;
                        }
                    }
                }
            }

            base.Update(time);
        }

        private Structure.FlowerGrowthStage mFlowerGrowthStage;
        private float mFlowerGrowTime;
        private bool mGrownFlower;
        protected override void UpdateFlowerMacro()
        {
            // The stalk base is snapped to rest in every stage except Growing, Plucked and
            // Waiting.
            if (mFlowerGrowthStage != FlowerGrowthStage.Growing && mFlowerGrowthStage != FlowerGrowthStage.Plucked && mFlowerGrowthStage != FlowerGrowthStage.Waiting)
            {
                Base.SnapToRest();
            }
            base.UpdateFlowerMacro();
        }

        public override SuperSeedling AddFlower()
        {
            // A mine is only added here when this tree holds no super seedlings and has at least
            // one defense leaf; otherwise the base class handles it.
            if (mSuperSeedlings.Count == 0)
            {
                TreeWalkerMissileFinder missileFinder = new TreeWalkerMissileFinder(Base);
                missileFinder.Walk();
                if (missileFinder.Result.Count > 0)
                {
                    TreeDefenseLeaf leaf = missileFinder.Result[Game.GameRandom.Next(missileFinder.Result.Count)];
                    Mine newSuperSeedling = Game.Instance.ColonyGame.GetMine(this);
                    if (newSuperSeedling != null)
                    {
                        mFlowerGrowthStage = FlowerGrowthStage.Growing;
                        newSuperSeedling.MineLevel = 1;
                        // Leaf and mine are linked both ways, and the mine starts at the leaf's
                        // start point on this tree's asteroid.
                        newSuperSeedling.Branch = leaf;
                        leaf.Mine = newSuperSeedling;
                        mSuperSeedlings.Add(newSuperSeedling);
                        newSuperSeedling.Position = leaf.Start;
                        newSuperSeedling.CurrentAsteroid = ParentAsteroid;

                        return newSuperSeedling;
                    }
                }
            }
            return base.AddFlower();
        }

        public void RespawnDefenseMine()
        {
            mFlowerGrowthStage = FlowerGrowthStage.Barren;
        }
        
        private void Fire()
        {
            int allowed;

            // Ammo cap per level: levels 2 to 5 use AmmoAvailable1 to AmmoAvailable4, and any
            // other level falls back to AmmoAvailable1.
            switch (mLevel)
            {
                case 2: allowed = Globals.Missiles.AmmoAvailable1; break;
                case 3: allowed = Globals.Missiles.AmmoAvailable2; break;
                case 4: allowed = Globals.Missiles.AmmoAvailable3; break;
                case 5: allowed = Globals.Missiles.AmmoAvailable4; break;
                default: allowed = Globals.Missiles.AmmoAvailable1; break;
            }

            if (mMissiles.Count < allowed)
            {
                SpawnMissile();
            }
        }

        private void SpawnMissile()
        {
            TreeWalkerMissileFinder missileFinder = new TreeWalkerMissileFinder(Base);
            missileFinder.Walk();
            List<TreeDefenseLeaf> result = missileFinder.Result;
            List<TreeDefenseLeaf> preferredResult = new List<TreeDefenseLeaf>();
            // Fully grown leaves are preferred; if none are grown, one leaf is picked at random so
            // a missile can still launch from a stalk.
            foreach (TreeDefenseLeaf leaf in result)
            {
                if (leaf.FinishedGrowing)
                {
                    preferredResult.Add(leaf);
                }
            }
            if (preferredResult.Count == 0 && result.Count > 0)
            {
                int next = Game.GameRandom.Next() % result.Count;
                preferredResult.Add(result[next]);
            }

            // Without any leaf, the missile launches from the structure itself, pointing along the
            // asteroid's rotation plus this structure's polar angle.
            Vector3f stalkEnd = Position;

            float angle = ParentAsteroid.Rotation + mPolarCoords.X;

            int randomStalk;
            TreeDefenseLeaf chosenLeaf;
            if (preferredResult.Count > 0)
            {
                randomStalk = Game.GameRandom.Next() % preferredResult.Count;
                chosenLeaf = preferredResult[randomStalk];
                angle = chosenLeaf.CurrentAngle;
                stalkEnd = chosenLeaf.Start;

                // The used stalk drops to zero length and regrows over the reload time times the
                // number of candidate stalks, minus one; a 2 second reload with 3 stalks gives 5
                // seconds.
                chosenLeaf.CurrentLength = 0.0f;
                // Divide up the reload time so the stalks are out of step with one another
                float newTime = mReloadTime * preferredResult.Count;
                newTime--;
                chosenLeaf.SetGrowthTime(newTime);
            }

            float missileAngle = angle;
            {
                // The pool can return null, in which case nothing launches this time.
                Missile m = mGame.Missiles.Get(mAttributes);
                if (m != null)
                {
                    m.FacingAngle = missileAngle;

                    // The aim point is 500 units from the launch point, along the facing angle
                    // shifted by a random amount in [-1, 1) radians.
                    missileAngle += (-0.5f + (float)Game.GameRandom.NextDouble()) * 2.0f;

                    m.Target = stalkEnd + new Vector3f((float)Math.Cos(missileAngle), (float)Math.Sin(missileAngle), 0.0f) * 500.0f;
                    m.Position = stalkEnd;
                    m.ParentAsteroid = ParentAsteroid;
                    m.Owner = Owner;
                    m.Set(mLevel);

                    m.Steering.CurrentSpeed = 80.0f;
                    mMissiles.Add(m);
                    if (OnScreen)
                    {
                        PlayLaunchSound();
                    }
                }
            }
            
        }

        public override void PlaySound()
        {
            if (!ParentAsteroid.IsVisible())
            {
                return;
            }
            int left=0;
            int right=0;
            int vol = 0;
            GetSoundVolumes(ref left, ref right, ref vol, Globals.Structures.SoundVolume);
            if (vol > 0)
            {
                int minLevel = mLevel - 1;
                int maxLevel = mLevel + 1;
                if (minLevel < 0)
                {
                    minLevel = 0;
                }
                if (maxLevel > 5)
                {
                    maxLevel = 5;
                }
                
                // Level 3 plays tree2; the offset is capped at 4, so levels 5 and above all play
                // tree4.
                int levelOffset = Math.Min(mLevel - 1, 4);
                Game.Instance.TreeSounds.PlaySound("tree" + (levelOffset), vol, left, right);
            }
        }

        public void PlayLaunchSound()
        {
            if (!ParentAsteroid.IsVisible())
            {
                return;
            }
            int left = 0;
            int right = 0;
            int vol = 0;
            // Launches use a fixed base volume of 255 rather than the structure sound setting.
            GetSoundVolumes(ref left, ref right, ref vol, 255);
            if (vol > 0)
            {
                Game.Instance.LaunchSounds.PlaySound("missile_launch", vol, left, right);
            }
        }

        protected override void CreateGrowth()
        {
            Vector3f position = ParentAsteroid.Position;
            float r = ParentAsteroid.Rotation + mPolarCoords.X;
            position.X += (float)Math.Cos(r) * mPolarCoords.Y;
            position.Y += (float)Math.Sin(r) * mPolarCoords.Y;

            int maxAge = 5;
            // The stalk's expansion ends 3 seconds before LevelTime1.
            float expandTime = Globals.StructuresDefense.LevelTime1 - 3.0f;

            Base = new TreeBaseStalkDefense(this, this.r,
                0.0f, 35.0f, Globals.StructuresDefense.StartThickness, expandTime, Position);
            Base.MaxAge = maxAge;
            Base.CurrentAngle = mAngle;
            
        }

        protected override void DestroyGrowth()
        {
            if (IsVisible())
            {
                // The tree-destroying walk only runs when the structure is visible.
                TreeDestroyer destroyer = new TreeDestroyer(Base, Owner);
                destroyer.Walk();
            }
        }

        protected override void Regen(float time)
        {
            // Energy regenerates linearly with time and is clamped at MaxEnergy.
            mCurrentEnergy += time * Globals.StructuresDefense.RegenRate;
            if (mCurrentEnergy > MaxEnergy)
            {
                mCurrentEnergy = MaxEnergy;
            }
        }

        protected override void GetNextLevelAge()
        {
            switch (mLevel)
            {
                case 1: mNextLevelAge = Globals.StructuresDefense.LevelTime1; break;
                case 2: mNextLevelAge = Globals.StructuresDefense.LevelTime2; break;
                case 3: mNextLevelAge = Globals.StructuresDefense.LevelTime3; break;
                case 4: mNextLevelAge = Globals.StructuresDefense.LevelTime4; break;
                default: mNextLevelAge = Globals.StructuresDefense.LevelTime1; break;
            }
        }

        protected override float GetDamageMultiplier()
        {
            // The multiplier starts at MinDamage at age 0 and falls by up to the gap between
            // MaxDamage and MinDamage as TotalAge nears MaxTotalAge. With MinDamage 1, MaxDamage
            // 0.5, half age and power 1, it gives 1 - 0.5 * 0.5 = 0.75.
            return Globals.StructuresDefense.MinDamage - Math.Abs(Globals.StructuresDefense.MaxDamage - Globals.StructuresDefense.MinDamage) * (float)Math.Pow(TotalAge / MaxTotalAge, Globals.StructuresDefense.DamagePower);
        }

        protected override float MaxTotalAge
        {
            // The total of the four level times, used to normalise TotalAge in the damage
            // multiplier.
            get { return Globals.StructuresDefense.LevelTime1 + Globals.StructuresDefense.LevelTime2 + Globals.StructuresDefense.LevelTime3 + Globals.StructuresDefense.LevelTime4; }
        }

        protected override void SetEnergy()
        {
            // Maximum and current energy both start at a value interpolated from MinHealth to
            // MaxHealth by the energy attribute raised to HealthPower.
            mMaxEnergy = mCurrentEnergy = Globals.StructuresDefense.MinHealth +
                (float)Math.Pow(mAttributes.Energy, Globals.StructuresDefense.HealthPower) * (Globals.StructuresDefense.MaxHealth - Globals.StructuresDefense.MinHealth);
        }

        public override void Render(float scale)
        {
            base.Render(scale);


            if (IsVisible())
            {
                float ammoHideScale = 0.03f;
                float ammoShowScale = 0.39f;
                // The missile icon only shows when zoomed out below scale 0.39. Alpha is 1 up to
                // 0.03 and fades linearly to 0 at 0.39, so a scale of 0.21 gives (0.21 - 0.03) /
                // 0.36 = 0.5.
                if (scale < ammoShowScale)
                {
                    float alpha = 0.0f;
                    if (scale > ammoHideScale)
                    {
                        alpha = 1.0f - (scale - ammoHideScale) / (ammoShowScale - ammoHideScale);
                    }
                    else
                    {
                        alpha = 1.0f;
                    }
                    alpha *= this.BeaconAlpha;

                    float ageProp = AgeProportion;
                    // The icon slides out along the structure's angle by up to 500 units as it
                    // ages, and is drawn facing the opposite way.
                    Vector3f missilePosition = new Vector3f(mAngle) * 500.0f * ageProp;
                    Missile.DrawMissile(ParentAsteroid.Attribs, 1.0f / scale, Position + missilePosition, Owner, 0.0f, ageProp, 1.0f, mAngle + (float)Math.PI, alpha);
                }
            }
        }

        public override void Die()
        {
            base.Die();
            // Destruction is recorded only for trees whose owner is not 1.
            if (Owner != 1)
            {
                Game.Instance.DataRecorder.RecordDefenseTreeDestroyed();
            }
        }
    }
}
