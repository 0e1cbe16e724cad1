/*
 * A Flower is a seedling that travels between asteroids and can be planted on a tree to enhance
 * it. Its attributes set its speed, radius, health and the size of each sprite DrawFlower draws.
 * Over a band of zoom, Render draws two versions, fading a far-zoom one out as a normal one fades
 * in. Plant moves an idle flower into the Planting state and gives the tree a back reference
 * through EnhancingFlower, which deactivation clears again for a planted flower. Each Update keeps
 * the flower registered with an active asteroid, then eases a looping hum toward its target
 * volume.
 */
using System;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;

namespace Eufloria
{
    class Flower : SuperSeedling
    {
        public enum EnhancementType
        {
            Dyson,
            Defense
        }

        /// <summary>
        /// Set by Plant from the type of the target tree; stays Defense until the flower is
        /// planted.
        /// </summary>
        private EnhancementType mEnhancement = EnhancementType.Defense;
        internal EnhancementType Enhancement
        {
            get
            {
                return mEnhancement;
            }
            set
            {
                mEnhancement = value;
            }
        }

        /// <summary>
        /// Panning last sent to the hum channel; both values reset to zero when the channel is
        /// released.
        /// </summary>
        private int leftpan;
        private int rightpan;
        /// <summary>
        /// The hum's goal volume, and the eased value that closes 10% of the gap to it on each
        /// SoundLoopUpdate.
        /// </summary>
        private float mTargetVolume;
        private float mCurrentVolume;

        /// <summary>
        /// Index of the sound channel playing the hum, or -1 when none is held.
        /// </summary>
        private int mLoopChannel = -1;

        public Flower()
        {
            mStateMachine.AddState(new SuperSeedlingStatePlanting(this));
            mStateMachine.AddState(new SuperSeedlingStatePlanted(this));
            mType = EntityType.Flower;
        }

        private Structure mTarget;
        public Structure TargetTree { get { return mTarget; } }

        public override bool Active
        {
            set
            {
                base.Active = value;
                // On deactivation the flower leaves its asteroid. A flower that was planted also
                // clears its tree's enhancement, so the tree no longer refers to it.
                if (!value)
                {
                    if (mCurrentAsteroid != null)
                    {
                        LeavingAsteroid();
                        if (mStateMachine.GetCurrentStateName() == State.Planted && mTarget != null)
                        {
                            mTarget.Enhanced = false;
                            mTarget.EnhancingFlower = null;
                        }
                    }
                }
            }
        }

        public override void Update(float time)
        {
            // Re-registers with the nearest asteroid whenever the current one is missing or
            // inactive, before base.Update and the sound update run.
            if (mCurrentAsteroid == null || !mCurrentAsteroid.Active)
            {
                mCurrentAsteroid = mGame.GetNearestAsteroid(Position);
                mCurrentAsteroid.Add(this);
            }

            base.Update(time);
            SoundLoopUpdate();
        }

        protected override void Reset()
        {
            base.Reset();
            // Speed is interpolated between the configured minimum and maximum, with Speed raised
            // to SpeedPower shaping the curve. The radius grows by 15 per unit of each attribute:
            // Energy 0.5, Speed 0.5 and Strength 0 give 15 + 7.5 + 7.5 + 0 = 30.
            mMaxSpeed = Globals.Flowers.MinSpeed + (float)Math.Pow(mAttributes.Speed, Globals.Flowers.SpeedPower) * (Globals.Flowers.MaxSpeed - Globals.Flowers.MinSpeed);
            mRadius = 15 + (mAttributes.Energy * 15) + (mAttributes.Speed * 15) + (mAttributes.Strength * 15);
        }

        protected override void SetEnergy()
        {
            // Current and maximum energy start equal, interpolated like speed but with Energy
            // raised to HealthPower.
            mCurrentEnergy = mMaxEnergy =
                Globals.Flowers.MinHealth + (float)Math.Pow(mAttributes.Energy, Globals.Flowers.HealthPower) * (Globals.Flowers.MaxHealth - Globals.Flowers.MinHealth);
        }

        public override float GrowTime { get { return Globals.Flowers.GrowTime; } }

        public override float MinSpeed { get { return Globals.Flowers.MinSpeed; } }

        protected override void OnPlucked()
        {
            base.OnPlucked();
            PlayPluckSound();
        }

        private void PlayPluckSound()
        {
            int left = 0;
            int right = 0;
            int vol = 0;
            GetSoundVolumes(ref left, ref right, ref vol, Globals.Flowers.MaxVolume);

            // If GetSoundVolumes yields zero volume, no pluck sound is played.
            if (vol > 0)
                Game.Instance.FlowerSounds.PlaySound("pluckflower", vol, left, right);
        }

        public override void ArrivedAtAsteroid()
        {
            base.ArrivedAtAsteroid();
            // The flower registers with its asteroid after base.ArrivedAtAsteroid, and
            // LeavingAsteroid unregisters in the same order; both dereference mCurrentAsteroid.
            mCurrentAsteroid.Add(this);
        }

        public override void LeavingAsteroid()
        {
            base.LeavingAsteroid();
            mCurrentAsteroid.Leaving(this);
        }

        public override void Render(float scale)
        {
            // Skips all drawing, base.Render included, when the flower is not visible.
            if (!IsVisible())
                return;
            
            float size = 1.0f;
            ColorF col = ColonyGame.GetFactionColour(Owner, 0);
            ColorF col2 = ColonyGame.GetFactionColour(Owner, 1);
            ColorF col3 = ColonyGame.GetFactionColour(Owner, 2);
            ColorF col4 = ColonyGame.GetFactionColour(Owner, 3);
            ColorF col5 = ColonyGame.GetFactionColour(Owner, 4);

            float facing = mFacingAngle;
            
            Vector3f pos = Position;
            float alph = 1.0f;

            // Below scale 0.35, a far-zoom version is drawn at a size that grows as scale shrinks.
            // Its alpha is 1 up to 0.18 and falls linearly to 0 at 0.35; at scale 0.265 it is 1 -
            // 0.085 / 0.17 = 0.5.
            if(scale < 0.35f)
            {
                if (scale > 0.18f)
                    alph = 1.0f - ((scale - 0.18f) / 0.17f);
                col.A = alph;
                col2.A = alph;
                col3.A = alph;
                col4.A = alph;
                col5.A = alph;
                // The flower is drawn at 0.5 * age / scale, but the stored MacroRadius is then
                // multiplied by 50. After Render it therefore holds 50 times the drawn size.
                MacroRadius = 0.5f * mAgeProportion / scale;
                DrawFlower(MacroRadius, col, col2, col3, col4, col5, mAttributes, facing, pos);
                MacroRadius *= 50.0f;
            }

            float hide_flower_min_scale = 0.17f;
            // Above scale 0.17 the normal-size flower is drawn. From 0.17 to 0.35 both versions
            // are drawn and cross-fade.
            if (scale > hide_flower_min_scale)
            {
                col = ColonyGame.GetFactionColour(Owner, 0);
                col2 = ColonyGame.GetFactionColour(Owner, 1);
                col3 = ColonyGame.GetFactionColour(Owner, 2);
                col4 = ColonyGame.GetFactionColour(Owner, 3);
                col5 = ColonyGame.GetFactionColour(Owner, 4);

                // The energy fraction tints three of the colours: green and blue are scaled by it,
                // and red moves toward 1 by the missing fraction. At a quarter energy, a red of
                // 0.2 becomes 0.2 + 0.8 * 0.75 = 0.8. col2 and col5 keep their faction colours.
                float prop = mCurrentEnergy / mMaxEnergy;
                col.G *= prop;
                col.B *= prop;

                col3.G *= prop;
                col3.B *= prop;

                col4.G *= prop;
                col4.B *= prop;

                prop = 1.0f - prop;
                col.R = col.R + (1.0f - col.R) * prop;
                col3.R = col3.R + (1.0f - col3.R) * prop;
                col4.R = col4.R + (1.0f - col4.R) * prop;
                const float hide_flower_max_scale = 0.35f;

                alph = 1.0f;
                if(scale < hide_flower_max_scale)
                {
                    // Alpha rises linearly from 0 at scale 0.17 to 1 at 0.35; at 0.26 it is 0.5.
                    alph = (scale - hide_flower_min_scale) / (hide_flower_max_scale - hide_flower_min_scale);
                }
                else
                {
                    alph = 1.0f;
                }
                
                col.A = alph;
                col2.A = alph;
                col3.A = alph;
                col4.A = alph;
                col5.A = alph;
                DrawFlower(size * mAgeProportion, col, col2, col3, col4, col5, mAttributes, facing, pos);
            }
            base.Render(scale);
        }

        

        /// <summary>
        /// Draws a flower from seven stretched Wing sprites around position. Every length and
        /// thickness comes from the attributes and is multiplied by size, so the whole shape scales
        /// evenly with age or zoom.
        /// </summary>
        public static void DrawFlower(float size, ColorF c1, ColorF c2, ColorF c3, ColorF c4, ColorF c5, Attributes attribs, float facingAngle, Vector3f position)
        {
            float wing_width = 8 + attribs.Energy * 12;
            
            float wing_height = wing_width / 12.5f;

            float wing_width2 = 15 + attribs.Energy * 20 + attribs.Speed * 6;
            float wing_height2 = 0.1f + attribs.Energy * 0.1f + attribs.Strength * 0.1f;

            float wing_width3 = 3 + attribs.Energy * 9 + attribs.Speed * 15;
            float wing_height3 = 0.15f + attribs.Energy * 0.1f - attribs.Speed * 0.12f;

            float wing_width4 = 14 + attribs.Energy * 21 + attribs.Strength * 15;
            float wing_height4 = 0.2f + attribs.Energy * 0.2f + attribs.Strength * 0.1f;

            wing_width *= size;
            wing_height *= size;
            wing_width2 *= size;
            wing_height2 *= size;
            wing_width3 *= size;
            wing_height3 *= size;
            wing_width4 *= size;
            wing_height4 *= size;

            float height_from_body = 5 * size;
            float height_from_body2 = 8 * size;

            Vector3f x = new Vector3f(facingAngle);
            // The first two sprites are offset along world X by y, not turned with the facing, and
            // sit behind the body along the facing vector x. The second is half as wide and half
            // as thick as the first.
            Vector3f y = new Vector3f(wing_width * 1.2f, 0, 0);

            Game.DrawSprite(Game.TextureIndex.Wing, position + y - x * wing_width - x * height_from_body, position - y - x* wing_width - x * height_from_body, c2, c2, wing_height, wing_height);
            y = new Vector3f(wing_width * 0.6f, 0, 0);

            Game.DrawSprite(Game.TextureIndex.Wing, position + y - x * wing_width / 2 - x * height_from_body, position - y - x* wing_width/2 - x * height_from_body, c3, c3, wing_height / 2, wing_height / 2);

            // This sprite runs from behind the body to ahead of it along the facing, blending c3
            // into c1.
            Game.DrawSprite(Game.TextureIndex.Wing, position - x * height_from_body2, position + x * wing_width2, c3, c1, wing_height2, wing_height2);

            // Two sprites fan out 0.75 radians either side of the facing, running from c2 to c5.
            y = new Vector3f(facingAngle + 0.75f);
            Game.DrawSprite(Game.TextureIndex.Wing, position - x * height_from_body, position + y * wing_width3, c2, c5, wing_height3, wing_height3);
            y = new Vector3f(facingAngle - 0.75f);
            Game.DrawSprite(Game.TextureIndex.Wing, position - x * height_from_body, position + y * wing_width3, c2, c5, wing_height3, wing_height3);

            // x is rebuilt 1.55 radians off the facing. The last two sprites start on opposite
            // sides of the body along this new x and reach out 2.1 radians either side of the
            // facing.
            x = new Vector3f(facingAngle + 1.55f);

            y = new Vector3f(facingAngle + 2.1f);
            Game.DrawSprite(Game.TextureIndex.Wing, position - x * height_from_body, position + y * wing_width4, c3, c4, wing_height4, wing_height4);

            y = new Vector3f(facingAngle - 2.1f);
            Game.DrawSprite(Game.TextureIndex.Wing, position + x * height_from_body, position + y * wing_width4, c3, c4, wing_height4, wing_height4);
        }

        public bool PlantOnRandomDysonTree()
        {
            if(mCurrentAsteroid != null)
            {
                // Each PlantOn helper asks the current asteroid for a tree of one kind and plants
                // on it. With no asteroid or no tree it returns false and changes nothing.
                Structure tree = mCurrentAsteroid.GetRandomDysonTree(false);
                if(tree != null)
                {
                    return Plant(tree);
                }
            }

            return false;
        }


        public bool PlantOnRandomDefenseTree()
        {
            if (mCurrentAsteroid != null)
            {
                Structure tree = mCurrentAsteroid.GetRandomDefenseTree(false);
                if (tree != null)
                {
                    return Plant(tree);
                }
            }

            return false;
        }

        public bool PlantOnRandomTree()
        {
            if (mCurrentAsteroid != null)
            {
                Structure tree = mCurrentAsteroid.GetRandomTree(false);
                if (tree != null)
                {
                    return Plant(tree);
                }
            }

            return false;
        }

        public bool Plant(Structure tree)
        {
            // Only an idle flower can be planted; in any other state nothing changes and false is
            // returned. The flower leaves its asteroid before switching to Planting, and the tree
            // gets a back reference that the Active setter clears if the flower is deactivated
            // while planted.
            if (mStateMachine.GetCurrentStateName() == State.Idle)
            {
                mTarget = tree;
                // Any tree that is not a StructureDefense counts as Dyson.
                mEnhancement = tree is StructureDefense ? EnhancementType.Defense : EnhancementType.Dyson;
                LeavingAsteroid();
                mStateMachine.Transition(State.Planting);
                tree.EnhancingFlower = this;
                return true;
            }

            return false;
        }

        public override void Die()
        {
            base.Die();

            // A held hum channel is stopped when the flower dies.
            if (mLoopChannel != -1)
                Game.Instance.FlowerSounds.GetChannel(mLoopChannel).Stop();
        }

        public void SoundLoopUpdate()
        {
            float vol = Globals.Flowers.MaxVolume;
            int left = 0;
            int right = 0;
            int targetvol = 0;

            // GetSoundVolumes fills in the panning and the goal volume, given MaxVolume.
            GetSoundVolumes(ref left, ref right, ref targetvol, vol);
            mTargetVolume = targetvol;

            // Flowers on the tree, idle or planted are silent; only moving flowers hum.
            if (mStateMachine.CurrentState.Name == State.OnTree || mStateMachine.CurrentState.Name == State.Idle || mStateMachine.CurrentState.Name == State.Planted)
                mTargetVolume = 0;

            // Each call closes 10% of the gap to the goal. From silence with a goal of 100, the
            // volume runs 10, 19, 27.1 and onward. Once the goal drops to 0, the volume shrinks by
            // 10% per call.
            mCurrentVolume += (mTargetVolume - mCurrentVolume) * 0.1f;
            // Subtracting 0.1 before truncating lets the hum reach 0 once the eased value is under
            // 1.1; a value of 1.05 gives 0 rather than 1, even though the eased value only ever
            // approaches zero.
            int volume = (int)(mCurrentVolume - 0.1f);

            if (volume < 0)
                volume = 0;

            // A channel is claimed only when the hum becomes audible; if none is free, the next
            // call tries again. Owner 1 plays the "flower" loop and other owners "eflower".
            // Panning and volume are first applied on the following call.
            if (mLoopChannel == -1)
            {
                if (volume > 0)
                {
                    bool result = Game.Instance.FlowerSounds.GetFreeChannel(ref mLoopChannel);

                    if (result)
                    {
                        if (Owner == 1)
                            Game.Instance.FlowerSounds.PlayLoopedSoundInChannel(mLoopChannel, "flower", 0);
                        else
                            Game.Instance.FlowerSounds.PlayLoopedSoundInChannel(mLoopChannel, "eflower", 0);
                    }
                }
            }
            else
            {
                // At zero volume the channel is stopped and released, so a silent flower holds no
                // channel.
                if (volume == 0)
                {
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel).Stop();
                    mLoopChannel = -1;
                    leftpan = 0;
                    rightpan = 0;
                }
                else
                {
                    leftpan = left;
                    rightpan = right;
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel).SetPanning(leftpan, rightpan);
                    Game.Instance.FlowerSounds.GetChannel(mLoopChannel).Volume = volume;
                }
            }
        }

        protected override void OnGrownToFull()
        {
            base.OnGrownToFull();
            // Only owner 1's flowers are counted by the data recorder.
            if(Owner == 1)
            {
                Game.Instance.DataRecorder.RecordFlowerGrown();
            }
        }
    }
}
