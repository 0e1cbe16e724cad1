/*
 * A mine rides an asteroid, registering with it on arrival and leaving it on departure or
 * deactivation. Update runs the base behaviour, eases its two sound loops, and while idle steers
 * toward enemies on its asteroid or away from its own nearby mines. Then, unless on a tree, it
 * gathers visible enemy agents and super seedlings within laser range and deals them out to its
 * lasers. Speed, health, laser power, blast power and blast radius each interpolate between
 * Globals.Mines limits by a power of one attribute. On death it blasts enemy agents nearby, stops
 * its sounds and asks an owning defense structure to respawn it.
 */
namespace Eufloria
{
    using System;
    using System.Collections.Generic;
    using Jalromex.Core;
    using Jalromex.Maths;
    using Tao.OpenGl;

    internal class Mine : SuperSeedling
    {
        /// <summary>
        /// Sound channels for the movement loop and the laser loop; -1 means no channel is held.
        /// </summary>
        private int mLoopChannel = -1;
        private int mLoopChannel2 = -1;
        private List<Laser> mLasers = new List<Laser>();
        /// <summary>
        /// Refilled from the quadtree every frame and pruned through deferred removals.
        /// </summary>
        private DeferredList<GameEntity> mTargets = new DeferredList<GameEntity>();
        /// <summary>
        /// Cleared by Reset. When set, OnGrownToFull does not record the mine as grown.
        /// </summary>
        private bool mRespawned;

        private int leftpan;
        private int rightpan;

        /// <summary>
        /// mCurrentVolume eases toward mTargetVolume by a tenth of the gap on every
        /// SoundLoopUpdate.
        /// </summary>
        private float mTargetVolume;
        private float mCurrentVolume;

        private int mMineLevel;
        
        public Mine()
        {
            mStateMachine.AddState(new SuperSeedlingStateAttacking(this));
            mType = EntityType.Mine;
        }

        /// <summary>
        /// Places one laser per petal, spaced evenly around the circle. Each laser is offset by the
        /// petal length minus the octagon length, the same lengths DrawMine uses before sizing;
        /// with Energy 0.5 and Strength 0.4 that is 28.5 - 6.5 = 22. With zero lasers the loop adds
        /// none, and Update's targeting block is skipped.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();

            mLasers.Clear();
            int numberOfLasers = Globals.Mines.NumberOfLasers;
            float fInterval = (float)(2 * System.Math.PI) / numberOfLasers;
            float lengthOcta = 4 + Attribs.Energy * 5;
            float lenghtPetal = 10 + Attribs.Strength * 15 + Attribs.Energy * 25;
            for (int i = 0; i < numberOfLasers; i++)
            {
                float angle = fInterval * i;
                Laser l = new Laser(this);
                l.SetOffset(lenghtPetal - lengthOcta, angle);
                mLasers.Add(l);
            }

            // Each stat formula maps an attribute a to Min + a^power * (Max - Min). For a positive
            // power, a = 0 gives the minimum and a = 1 the maximum; a = 0.5 with power 2 lands a
            // quarter of the way up.
            mMaxSpeed = Globals.Mines.MinSpeed + (float)System.Math.Pow(mAttributes.Speed, Globals.Mines.SpeedPower) * (Globals.Mines.MaxSpeed - Globals.Mines.MinSpeed);
            mLaserRange = Globals.Mines.LaserRange;
            // Radius is a base of 15 plus 15 per unit of each attribute; for example, 15 + 15 *
            // (0.5 + 0.2 + 0.4) = 31.5.
            mRadius = 15 + (mAttributes.Energy * 15 + mAttributes.Speed * 15 + mAttributes.Strength * 15);
            mRespawned = false;
        }

        protected override void SetEnergy()
        {
            // Sets both the cap and current health, so a reset mine starts at full health.
            mMaxEnergy = mCurrentEnergy = Globals.Mines.MinHealth + (float)System.Math.Pow(mAttributes.Energy, Globals.Mines.HealthPower) * (Globals.Mines.MaxHealth - Globals.Mines.MinHealth);
        }

        public override float GrowTime
        {
            get { return Globals.Mines.GrowTime; }
        }
        public override float MinSpeed
        {
            get { return Globals.Mines.MinSpeed; }
        }

        /// <summary>
        /// Registering with the asteroid here, and leaving it in LeavingAsteroid, keeps the
        /// asteroid's bookkeeping in step with where the mine is.
        /// </summary>
        public override void ArrivedAtAsteroid()
        {
            base.ArrivedAtAsteroid();
            mCurrentAsteroid.Add(this);
        }

        public override void LeavingAsteroid()
        {
            base.LeavingAsteroid();
            mCurrentAsteroid.Leaving(this);
        }

        protected override void OnPlucked()
        {
            base.OnPlucked();
            // Laser damage is fixed when the mine is plucked, from Strength, using the same
            // min-to-max rule.
            mDamage = Globals.Mines.LaserPowerMin + (float)System.Math.Pow(mAttributes.Strength, Globals.Mines.LaserPowerRule) * (Globals.Mines.LaserPowerMax - Globals.Mines.LaserPowerMin);

            PlayPluckSound();
        }

        private void PlayPluckSound()
        {
            int leftPan = 0;
            int rightPan = 0;
            int pluckVolume = 0;
            // Pan and volume are worked out for the mine's position, capped at the flower maximum.
            // The sound is skipped when the volume comes back as zero.
            GetSoundVolumes(ref leftPan, ref rightPan, ref pluckVolume, Globals.Flowers.MaxVolume);

            //plays a cute sound when the mine is plucked      
            if (pluckVolume > 0)
            {
                Game.Instance.FlowerSounds.PlaySound("pluckmine", pluckVolume, leftPan, rightPan);
            }
        }

        public override void Update(float time)
        {
            // A mine without a live asteroid reattaches to the nearest one before anything else
            // runs.
            if (mCurrentAsteroid == null || !mCurrentAsteroid.Active)
            {
                mCurrentAsteroid = mGame.GetNearestAsteroid(this.Position);
                mCurrentAsteroid.Add(this);
            }

            base.Update(time);

            SoundLoopUpdate();

            // Find targets!
            if (mStateMachine.GetCurrentStateName() == State.Idle)
            {
                if (mCurrentAsteroid != null)
                {
                    // Only the enemy seedling count decides whether to chase, but the target list
                    // built below also includes that faction's flowers and mines.
                    if (mCurrentAsteroid.GetNumSeedlingsExcluding(this.Owner) > 0)
                    {
                        // Cool, move towards them!
                        int numFactions = ColonyGame.NumFactions;
                        // The scan starts at a random faction and wraps around, visiting each
                        // faction once and skipping the mine's own. The mine steers toward the
                        // first entity listed for the first faction that has any, then stops
                        // scanning.
                        int faction = Game.GameRandom.Next(numFactions);

                        for (int i = 0; i < numFactions; ++i)
                        {
                            if (faction != this.Owner)
                            {
                                DeferredList<Agent> seedlings = mCurrentAsteroid.Seedlings(faction);
                                DeferredList<Flower> flowers = mCurrentAsteroid.Flowers(faction);
                                DeferredList<Mine> mines = mCurrentAsteroid.Mines(faction);

                                List<GameEntity> combinedList = new List<GameEntity>();
                                foreach (Agent seedling in seedlings)
                                {
                                    combinedList.Add(seedling);
                                }

                                foreach (Flower flower in flowers)
                                {
                                    combinedList.Add(flower);
                                }

                                foreach (Mine mine in mines)
                                {
                                    combinedList.Add(mine);
                                }

                                if (combinedList.Count > 0)
                                {
                                    Vector3f diff = combinedList[0].Position - this.Position;

                                    mSteering.SteerTowardsAngle(diff.Direction, time);
                                    break;
                                }
                            }

                            ++faction;
                            if (faction == numFactions)
                            {
                                faction = 0;
                            }
                        }
                    }
                    else
                    {
                        //force mines to sperate from each other
                        DeferredList<Mine> mines = mCurrentAsteroid.Mines(this.Owner);

                        foreach (Mine m in mines)
                        {
                            if (m != this)
                            {
                                Vector3f diff = m.Position - this.Position;
                                float multiplier = 0.1F;
                                // 62500 is compared with the squared distance, so own mines closer
                                // than 250 push this one away at the full rate and those farther
                                // away at a tenth of it.
                                if (diff.LengthSquared < 62500)
                                {
                                    multiplier = 1;
                                }

                                mSteering.SteerAwayFromAngle(diff.Direction, time * multiplier);
                            }
                        }
                    }

                }
            }

			{
				// Search for new targets
				if (mLasers.Count > 0 && mStateMachine.GetCurrentStateName() != State.OnTree) {
					// Targeting runs only off the tree and with at least one laser, and the list
					// is rebuilt from scratch each frame.
					mTargets.Clear();

					float minX = Position.X - mLaserRange;
					float maxX = Position.X + mLaserRange;
					float minY = Position.Y - mLaserRange;
					float maxY = Position.Y + mLaserRange;

					// The quadtree is queried with a square whose side is twice the range; the
					// squared-distance test below drops entities in its corners.
					BoundingBox2D bb = new BoundingBox2D (new Vector2f (minX, minY), new Vector2f (maxX, maxY));

					// Fill in the targets list
					QuadTree qt = mGame.QuadTree;

					// Then prune out enemies not visible, not seen, etc.
					qt.Collide(bb, mTargets);
					// Removals are deferred because the list is being enumerated, and
					// ProcessDeferred applies them afterwards. Only agents and super seedlings
					// that belong to another owner, are visible to this owner and lie within range
					// survive.
					foreach (GameEntity entity in mTargets)
					{
						if ((entity is Agent) || (entity is SuperSeedling))
						{
							if (entity.Owner == this.Owner || !entity.IsVisible(this.Owner))
							{
								mTargets.RemoveDeferred(entity);		
							}
							else
							{
								Vector3f diff = Position - entity.Position;
								if (diff.LengthSquared > mLaserRange * mLaserRange)
								{
									mTargets.RemoveDeferred (entity);					
								
								}		
							}
						}
						else
						{
							mTargets.RemoveDeferred (entity);
						}
					}
					mTargets.ProcessDeferred ();

					int targetIndex = 0;

					// Targets are dealt out round-robin: with 3 lasers and 2 targets, the lasers
					// get targets 0, 1, 0. With a single target, a laser that is not Ready keeps
					// whatever target it had. Every laser is updated, even when there are no
					// targets.
					foreach (Laser l in mLasers)
					{
						if (mTargets.Count > 0)
						{
							if (l.Ready || mTargets.Count > 1)
							{
								l.Target = mTargets [targetIndex];
								targetIndex++;
								if (targetIndex >= mTargets.Count)
									targetIndex = 0;
							}
						}
						l.Update(time);
					}
				}
			}
        }

        public override void Render(float scale)
        {
            if (!IsVisible())
            {
                return;
            }            

            float mineSize = 1;
            ColorF faction1 = ColonyGame.GetFactionColour(this.Owner, 0);
            ColorF faction2 = ColonyGame.GetFactionColour(this.Owner, 1);
            ColorF faction3 = ColonyGame.GetFactionColour(this.Owner, 2);
            ColorF faction4 = ColonyGame.GetFactionColour(this.Owner, 3);
            ColorF faction5 = ColonyGame.GetFactionColour(this.Owner, 4);

            // Damage tints the parts. At half health, colours 1, 3 and 4 lose half their green and
            // blue, and their red moves halfway to 1; colours 2 and 5 are untouched.
            float fraction = mCurrentEnergy / mMaxEnergy;
            faction1.G *= fraction;
            faction1.B *= fraction;
            faction3.G *= fraction;
            faction3.B *= fraction;
            faction4.G *= fraction;
            faction4.B *= fraction;
            fraction = 1 - fraction;
            faction1.R += (1 - faction1.R) * fraction;
            faction3.R += (1 - faction3.R) * fraction;
            faction4.R += (1 - faction4.R) * fraction;

            faction1.A = 1;
            faction2.A = 1;
            faction3.A = 1;
            faction4.A = 1;
            faction5.A = 1;


            float rot = mFacingAngle;
            Vector3f pos = Position;

            // render macro version
            float alpha = 1;
            // The flat macro icon shows below scale 0.35, fading out between 0.18 and 0.35. The
            // detailed micro drawing shows above 0.17, fading in to full at 0.35. In the overlap
            // the two cross-fade; at 0.26, for example, macro alpha is about 0.53 and micro alpha
            // 0.5.
            if (scale < 0.35f)
            {
                if (scale > 0.18f)
                {
                    alpha = 1.0f - ((scale - 0.18f) / 0.16999999f);
                }

                faction1.A *= alpha;
                faction2.A *= alpha;
                faction3.A *= alpha;
                faction4.A *= alpha;
                faction5.A *= alpha;

                // Dividing by scale keeps the icon the same size on screen as the camera zooms,
                // and it is drawn unrotated. MacroRadius is then stored at 50 times the drawn
                // size.
                MacroRadius = 0.5f * mAgeProportion / scale;
                DrawMine(MacroRadius, faction1, faction2, faction3, faction4, faction5, mAttributes, 0, pos, mLasers.Count);

                MacroRadius = MacroRadius * 50;
            }

            float min          = 0.17f;

            // render micro version
            if (scale > min)
            {
                // Alphas are reset because the macro branch may already have multiplied them down.
                faction1.A = 1;
                faction2.A = 1;
                faction3.A = 1;
                faction4.A = 1;
                faction5.A = 1;

                float max = 0.35f;
                alpha = 1;
                if (scale < max)
                {
                    alpha = (scale - min) / (max - min);
                }
                else
                {
                    alpha = 1;
                }

                faction1.A *= alpha;
                faction2.A *= alpha;
                faction3.A *= alpha;
                faction4.A *= alpha;
                faction5.A *= alpha;

                DrawMine(mineSize * mAgeProportion, faction1, faction2, faction3, faction4, faction5, mAttributes, rot, pos, mLasers.Count);

                foreach (Laser l in mLasers)
                {
                    l.Render(scale);
                }
            }

            base.Render(scale);
        }

        /// <summary>
        /// Draws a mine from its attributes alone, so it needs no instance. All lengths and widths
        /// are scaled by size * 1.3. For each petal a long background wing runs from just behind
        /// the centre outward. Next comes a central piece along the X axis that ignores
        /// facingAngle. Then shorter petals are offset by a third of the interval, with a smaller
        /// set at 0.44 of it. With zero petals only the central piece is drawn.
        /// </summary>
        public static void DrawMine(float size, ColorF c1, ColorF c2, ColorF c3, ColorF c4, ColorF c5, Attributes attribs, float facingAngle, Vector3f position, int numberOfPetals)
        {
            size *= 1.3f;

            float lengthOcta = 4 + attribs.Energy * 5;
            float mOcta = lengthOcta / 12.5f;
            float lenghtPetal = 10 + attribs.Strength * 15 + attribs.Energy * 25;
            float wPetal = (0.05f + attribs.Strength * 0.25f + attribs.Energy * 0.25f);
            float lPetalBg = 5 + attribs.Speed * 15 + attribs.Energy * 15;
            float wPetalBg = 0.3f - attribs.Speed * 0.2f - attribs.Energy * 0.05f;

            float fInterval = (float)(2 * System.Math.PI) / numberOfPetals;
            lengthOcta *= size;
            lenghtPetal *= size;
            lPetalBg *= size;
            mOcta *= size;
            wPetal *= size;
            wPetalBg *= size;

            {
                // background
                for (int i = 0; i < numberOfPetals; i++)
                {
                    Vector3f direc = new Vector3f(fInterval * i + facingAngle);
                    Game.DrawSprite(Game.TextureIndex.Wing, position - direc * lengthOcta,
                        position + direc * (lenghtPetal - lengthOcta),
                        c4, c5, wPetal, wPetal);
                }
                {
                    Vector3f direc = new Vector3f(lengthOcta * 1.2f, 0, 0);
                    Game.DrawSprite(Game.TextureIndex.Wing, position + direc, position - direc,
                        c2, c2, mOcta, mOcta);
                }

                float rSmallPetalFrom = lPetalBg * 0.75f;
                float wSmallPetal = wPetalBg * 0.55f;
                for (int i = 0; i < numberOfPetals; i++)
                {
                    Vector3f direc = new Vector3f(fInterval * (i + 0.33f) + facingAngle);
                    Game.DrawSprite(Game.TextureIndex.Wing, position, position - direc * lPetalBg, c3, c1, wPetalBg, wPetalBg);

                    {
                        Vector3f direc2 = new Vector3f(fInterval * (i + 0.44f) + facingAngle);
                        Game.DrawSprite(Game.TextureIndex.Wing, position, position - direc2 * rSmallPetalFrom, c5, c2, wSmallPetal, wSmallPetal);
                    }
                }
            }

        }

        /// <summary>
        /// Holds the laser damage, except while Die temporarily swaps in the blast power.
        /// </summary>
        private float mDamage;

        public override float Damage
        {
            get { return mDamage; }
        }

        private float mLaserRange;
        public bool Respawned
        {
            get { return mRespawned; }
            set { mRespawned = value; }
        }

        public int MineLevel
        {
            get { return mMineLevel; }
            set { mMineLevel = value; }
        }

        public override void Die()
        {
            base.Die();

            // mDamage holds the blast power only while DamageSeedlings runs, so Damage reports it
            // during those AttackedBy calls and the laser value afterwards.
            float originalDamage = mDamage;
            mDamage = Globals.Mines.ExplosionPowerMin + (float)System.Math.Pow(mAttributes.Strength, Globals.Mines.ExplosionPowerRule) * (Globals.Mines.ExplosionPowerMax - Globals.Mines.ExplosionPowerMin);
            DamageSeedlings();
            mDamage = originalDamage;

            // Both looped sounds are stopped, since their channels would otherwise keep looping
            // after the mine is gone.
            if (mLoopChannel2 != -1)
            {
                Game.Instance.FlowerSounds.GetChannel(mLoopChannel2).Stop();
            }
            if (mLoopChannel != -1)
            {
                Game.Instance.FlowerSounds.GetChannel(mLoopChannel).Stop();
            }

            // A mine whose parent is an active defense structure of the same owner asks that
            // structure to respawn a replacement.
            if (ParentStructure != null)
            {
                if (ParentStructure.Active && ParentStructure is StructureDefense && ParentStructure.Owner == Owner)
                {
                    StructureDefense defense = (StructureDefense)ParentStructure;
                    defense.RespawnDefenseMine();
                }
            }
        }

        /// <summary>
        /// Only the setter is overridden. Deactivating a mine that is still on an asteroid also
        /// takes it off that asteroid.
        /// </summary>
        public override bool Active
        {
            set
            {
                base.Active = value;

                //no mine without asteroid
                if (!value && mCurrentAsteroid != null)
                {
                    LeavingAsteroid();
                }
            }
        }

        /// <summary>
        /// Blast radius comes from Strength by the same min-to-max rule. The visual explosion comes
        /// from a pool and may be null, but damage is applied either way. The quadtree is searched
        /// with the circle's bounding box, then filtered by squared distance, and only enemy Agents
        /// are hit.
        /// </summary>
        private void DamageSeedlings()
        {
            float range = Globals.Mines.ExplosionRadiusMin + (float)System.Math.Pow(mAttributes.Strength, Globals.Mines.ExplosionRadiusPower) * (Globals.Mines.ExplosionRadiusMax - Globals.Mines.ExplosionRadiusMin);

            Explosion e = mGame.Explosions.Get(mAttributes);
            if (e != null)
            {
                e.Mine = true;
                e.Position = Position;
                e.Set(mOwner, range);
                e.AddVisibilityMask(VisibilityMask);
            }
            BoundingBox2D targetBox = new BoundingBox2D(new Circle(Position.X, Position.Y, range));
            range *= range;
            List<GameEntity> targets = new List<GameEntity>();
            QuadTreeEntitySearch.Collide(targetBox, targets, mGame.QuadTree);
            int numberKilled = 0;
            foreach (GameEntity entity in targets)
            {
                if (entity is Agent && entity.Owner != this.Owner)
                {
                    Vector3f diff = entity.Position - this.Position;
                    if (diff.LengthSquared < range)
                    {
                        entity.AttackedBy(this);

                        // A kill is counted when the target's energy is at or below zero after the
                        // hit.
                        if (entity.CurrentEnergy <= 0)
                        {
                            ++numberKilled;
                        }
                    }
                }
            }

            // Blasts by owner 1 are recorded, as are its grown mines in OnGrownToFull.
            if (this.Owner == 1)
            {
                Game.Instance.DataRecorder.RecordEnemiesKilledInMineBlast(numberKilled);
            }
        }

        /// <summary>
        /// Runs two looped channels. The movement loop has a smoothed volume and falls silent while
        /// the mine is on a tree, idle or planted. The laser loop plays at the unsmoothed volume
        /// whenever any laser fires. A channel is claimed only when its volume turns positive and
        /// released when it falls to zero.
        /// </summary>
        public void SoundLoopUpdate()
        {
            float maxVolume = Globals.Flowers.MaxVolume;

            int leftSoundVolume = 0;
            int rightSoundVolume = 0;
            int soundVolume = 0;
            
            GetSoundVolumes(ref leftSoundVolume, ref rightSoundVolume, ref soundVolume, maxVolume);
            mTargetVolume = soundVolume;

            if (mStateMachine.CurrentState.Name == State.OnTree 
                                    || mStateMachine.CurrentState.Name == State.Idle 
                                    || mStateMachine.CurrentState.Name == State.Planted)
            {
                mTargetVolume = 0;
            }

            // Eases a tenth of the gap per call; heading from 0 toward 100 it goes 10, 19, 27.1
            // and so on.
            mCurrentVolume += (mTargetVolume - mCurrentVolume) * 0.1f;

            // The cast truncates toward zero, so any smoothed value below 1.1 yields 0. This lets
            // a fading loop actually reach silence and free its channel.
            int volume = (int)(mCurrentVolume - 0.1f);
            if (volume < 0)
            {
                volume = 0;
            }

            if (mLoopChannel == -1)
            {
                if (volume > 0)
                {
                    // A newly claimed loop starts at volume 0; the next call takes the else branch
                    // and applies pan and volume.
                    bool gotFreeChannel = Game.Instance.FlowerSounds.GetFreeChannel(ref mLoopChannel);
                    if (gotFreeChannel)
                    {
                        // Owner 1 hears the "mine" loop; every other owner hears "emine".
                        if (Owner == 1)
                        {
                            Game.Instance.FlowerSounds.PlayLoopedSoundInChannel(mLoopChannel, "mine", 0);
                        }
                        else
                        {
                            Game.Instance.FlowerSounds.PlayLoopedSoundInChannel(mLoopChannel, "emine", 0);
                        }
                    }
                }
            }
            else
            {
                if (volume == 0)
                {
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel).Stop();
                    mLoopChannel = -1;
                    // leftpan and rightpan are shared by both channels and only record the last
                    // pan applied.
                    leftpan = 0;
                    rightpan = 0;
                }
                else
                {
                    leftpan = leftSoundVolume;
                    rightpan = rightSoundVolume;
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel).SetPanning(leftpan, rightpan);
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel).Volume = volume;
                }
            }

            volume = 0;

            // Any firing laser raises the laser loop to the full, unsmoothed volume.
            foreach (Laser l in mLasers)
            {
                if (l.Firing)
                {
                    volume = soundVolume;
                }
            }

            if (mLoopChannel2 == -1)
            {
                if (volume > 0)
                {
                    bool gotFreeChannel = Game.Instance.FlowerSounds.GetFreeChannel(ref mLoopChannel2);
                    if (gotFreeChannel)
                    {
                        Game.Instance.FlowerSounds.PlayLoopedSoundInChannel(mLoopChannel2, "minelaser", 0);
                    }
                }
            }
            else
            {
                if (volume == 0)
                {
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel2).Stop();
                    mLoopChannel2 = -1;
                    leftpan = 0;
                    rightpan = 0;
                }
                else
                {
                    leftpan = leftSoundVolume;
                    rightpan = rightSoundVolume;
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel2).SetPanning(leftpan, rightpan);
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel2).Volume = volume;
                }
            }
        }

        protected override void OnGrownToFull()
        {
            base.OnGrownToFull();

            // Respawned mines are not counted as newly grown.
            if (Owner == 1 && !mRespawned)
            {
                Game.Instance.DataRecorder.RecordMineGrown();
            }
        }
    }
}
