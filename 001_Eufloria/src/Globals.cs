/*
 * Binds tunable game and program settings to named entries in directories of Game.Vada and exposes
 * them as static typed properties. Globals.Register calls the Register of each nested class. Each
 * of those resolves its directory name to an index with GetDirIndex, takes the VarDir at that
 * index, stores the entry for each key in a slot of a private static array, and calls Set on it
 * with a default. Every property reads its slot through .Int or .Float and writes through Set, so
 * the values live in the VarDir entries, not in these classes. Register has to run before any
 * property is used, because the slots are filled only there.
 */
using Jalromex;

namespace Eufloria
{
	/// <summary>
	/// Has no state of its own. All state sits in each nested class's slot array and its mDirIndex
	/// field.
	/// </summary>
	class Globals
	{
		/// <summary>
		/// Calls the Register of each nested class in turn. Calling it again repeats every lookup
		/// and calls Set with the defaults again. A new nested class needs its Register added here,
		/// or its slots stay unfilled.
		/// </summary>
		public static void Register()
		{
			Agents.Register();
			Asteroids.Register();
			AI.Register();
			Structures.Register();
			StructuresDefense.Register();
			Missiles.Register();
			Flowers.Register();
			Mines.Register();
			Camera.Register();
			G.Register();
			P.Register();
		}

		/// <summary>
		/// Holds a single setting, bound to the EXTRAVIEW entry of the camera directory.
		/// </summary>
		public class Camera
		{
			/// <summary>
			/// Reads the value through .Float, while Register passes the integer literal 1000 to
			/// Set. How the two are converted is up to VarDir.
			/// </summary>
			public static float ViewSupplement { get { return mDirs[0].Float; } set { mDirs[0].Set(value); } }

			/// <summary>
			/// Must run before ViewSupplement is used, since slot 0 is filled only here.
			/// </summary>
			public static void Register()
			{
				// Resolves the directory name to an index, then takes the VarDir by indexing
				// Game.Vada. Every Register in this class uses the same two steps.
				mDirIndex = Game.Vada.GetDirIndex("camera");
				VarDir dir = Game.Vada[mDirIndex];
				// The slot is assigned before Set is called on it, so the default of 1000 goes to
				// the entry just fetched for EXTRAVIEW.
				mDirs[0] = dir["EXTRAVIEW"]; mDirs[0].Set(1000);
			}

			/// <summary>
			/// Stays -1 until Register stores the index of the camera directory.
			/// </summary>
			private static int mDirIndex = -1;
			/// <summary>
			/// Shared by the accessors and Register. Only index 0 is filled, and any new setting
			/// needs an index below the length of 20.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[20];
		};

		/// <summary>
		/// Flower settings from the flowers directory: a grow time, min/max ranges with a rule
		/// value for speed and for health, an availability count and a volume.
		/// </summary>
		public class Flowers
		{
			/// <summary>
			/// Getters use slots 0 to 8 in the same order Register binds them. SpeedPower reads the
			/// key SpeedPowerRule, and HealthPower reads HealthPowerRule.
			/// </summary>
			public static float GrowTime { get { return mDirs[0].Float; } set { mDirs[0].Set(value); } }
			public static float MinSpeed { get { return mDirs[1].Float; } set { mDirs[1].Set(value); } }
			public static float MaxSpeed { get { return mDirs[2].Float; } set { mDirs[2].Set(value); } }
			public static float SpeedPower { get { return mDirs[3].Float; } set { mDirs[3].Set(value); } }
			public static float MinHealth { get { return mDirs[4].Float; } set { mDirs[4].Set(value); } }
			public static float MaxHealth { get { return mDirs[5].Float; } set { mDirs[5].Set(value); } }
			public static float HealthPower { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			/// <summary>
			/// The only integer setting in this class, read through .Int. It defaults to 1.
			/// </summary>
			public static int Available { get { return mDirs[7].Int; } set { mDirs[7].Set(value); } }
			public static float MaxVolume { get { return mDirs[8].Float; } set { mDirs[8].Set(value); } }

			/// <summary>
			/// Binds slots 0 to 8 with these defaults: GrowTime 120, speed 10 to 60, health 10 to
			/// 40, both rules 1, Available 1 and MaxVolume 60.
			/// </summary>
			public static void Register()
			{
				mDirIndex = Game.Vada.GetDirIndex("flowers");
				VarDir dir = Game.Vada[mDirIndex];
				mDirs[0] = dir["GrowTime"]; mDirs[0].Set(120);
				mDirs[1] = dir["MinSpeed"]; mDirs[1].Set(10);
				mDirs[2] = dir["MaxSpeed"]; mDirs[2].Set(60);
				mDirs[3] = dir["SpeedPowerRule"]; mDirs[3].Set(1);
				mDirs[4] = dir["MinHealth"]; mDirs[4].Set(10);
				mDirs[5] = dir["MaxHealth"]; mDirs[5].Set(40);
				mDirs[6] = dir["HealthPowerRule"]; mDirs[6].Set(1);
				mDirs[7] = dir["Available"]; mDirs[7].Set(1);
				mDirs[8] = dir["MaxVolume"]; mDirs[8].Set(60);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// The length of 40 bounds the slot index. Register fills 0 to 8. Mines has its own
			/// array and directory, so keys with the same names there hold separate values.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[40];
		};

		/// <summary>
		/// Settings from the mines directory. The first seven slots use the same layout and keys as
		/// Flowers but live in the mines directory with their own defaults, so changing one class
		/// never changes the other.
		/// </summary>
		public class Mines
		{
			public static float GrowTime { get { return mDirs[0].Float; } set { mDirs[0].Set(value); } }
			public static float MinSpeed { get { return mDirs[1].Float; } set { mDirs[1].Set(value); } }
			public static float MaxSpeed { get { return mDirs[2].Float; } set { mDirs[2].Set(value); } }
			public static float SpeedPower { get { return mDirs[3].Float; } set { mDirs[3].Set(value); } }
			public static float MinHealth { get { return mDirs[4].Float; } set { mDirs[4].Set(value); } }
			public static float MaxHealth { get { return mDirs[5].Float; } set { mDirs[5].Set(value); } }
			public static float HealthPower { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			/// <summary>
			/// NumberOfLasers is the only integer setting here. The laser power, explosion power
			/// and explosion radius values each take a min, max and rule in consecutive slots.
			/// </summary>
			public static int NumberOfLasers { get { return mDirs[7].Int; } set { mDirs[7].Set(value); } }
			public static float LaserPowerMin { get { return mDirs[8].Float; } set { mDirs[8].Set(value); } }
			public static float LaserPowerMax { get { return mDirs[9].Float; } set { mDirs[9].Set(value); } }
			public static float LaserPowerRule { get { return mDirs[10].Float; } set { mDirs[10].Set(value); } }
			public static float ExplosionPowerMin { get { return mDirs[11].Float; } set { mDirs[11].Set(value); } }
			public static float ExplosionPowerMax { get { return mDirs[12].Float; } set { mDirs[12].Set(value); } }
			public static float ExplosionPowerRule { get { return mDirs[13].Float; } set { mDirs[13].Set(value); } }
			public static float ExplosionRadiusMin { get { return mDirs[14].Float; } set { mDirs[14].Set(value); } }
			public static float ExplosionRadiusMax { get { return mDirs[15].Float; } set { mDirs[15].Set(value); } }
			/// <summary>
			/// Reads the key ExplosionRadiusPowerRule, so the property name and the stored key
			/// differ.
			/// </summary>
			public static float ExplosionRadiusPower { get { return mDirs[16].Float; } set { mDirs[16].Set(value); } }
			public static float LaserRange { get { return mDirs[17].Float; } set { mDirs[17].Set(value); } }

			/// <summary>
			/// Binds slots 0 to 17 in index order. Health defaults are 100 to 400, ten times those
			/// of Flowers. The three lasers have power 1 to 10, explosion power and radius both run
			/// 10 to 100, and LaserRange is 300.
			/// </summary>
			public static void Register()
			{
				mDirIndex = Game.Vada.GetDirIndex("mines");
				VarDir dir = Game.Vada[mDirIndex];
				mDirs[0] = dir["GrowTime"]; mDirs[0].Set(120);
				mDirs[1] = dir["MinSpeed"]; mDirs[1].Set(10);
				mDirs[2] = dir["MaxSpeed"]; mDirs[2].Set(60);
				mDirs[3] = dir["SpeedPowerRule"]; mDirs[3].Set(1);
				mDirs[4] = dir["MinHealth"]; mDirs[4].Set(100);
				mDirs[5] = dir["MaxHealth"]; mDirs[5].Set(400);
				mDirs[6] = dir["HealthPowerRule"]; mDirs[6].Set(1);
				mDirs[7] = dir["NumberOfLasers"]; mDirs[7].Set(3);
				mDirs[8] = dir["LaserPowerMin"]; mDirs[8].Set(1);
				mDirs[9] = dir["LaserPowerMax"]; mDirs[9].Set(10);
				mDirs[10] = dir["LaserPowerRule"]; mDirs[10].Set(1);
				mDirs[11] = dir["ExplosionPowerMin"]; mDirs[11].Set(10);
				mDirs[12] = dir["ExplosionPowerMax"]; mDirs[12].Set(100);
				mDirs[13] = dir["ExplosionPowerRule"]; mDirs[13].Set(1);
				mDirs[14] = dir["ExplosionRadiusMin"]; mDirs[14].Set(10);
				mDirs[15] = dir["ExplosionRadiusMax"]; mDirs[15].Set(100);
				mDirs[16] = dir["ExplosionRadiusPowerRule"]; mDirs[16].Set(1);
				mDirs[17] = dir["LaserRange"]; mDirs[17].Set(300);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// Length 40. Register fills slots 0 to 17.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[40];
		};

		/// <summary>
		/// Missile settings from the missiles directory: four ammo counts; min/max/rule groups for
		/// damage, radius, speed and reload; and single values for trigger distance, turn rate,
		/// launch duration and check timer.
		/// </summary>
		public class Missiles
		{
			/// <summary>
			/// The four ammo counts are integers with defaults 1, 2, 4 and 8. Each is double the
			/// one before.
			/// </summary>
			public static int AmmoAvailable1 { get { return mDirs[0].Int; } set { mDirs[0].Set(value); } }
			public static int AmmoAvailable2 { get { return mDirs[1].Int; } set { mDirs[1].Set(value); } }
			public static int AmmoAvailable3 { get { return mDirs[2].Int; } set { mDirs[2].Set(value); } }
			public static int AmmoAvailable4 { get { return mDirs[3].Int; } set { mDirs[3].Set(value); } }
			public static float DamageMin { get { return mDirs[4].Float; } set { mDirs[4].Set(value); } }
			public static float DamageMax { get { return mDirs[5].Float; } set { mDirs[5].Set(value); } }
			public static float DamagePowerRule { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			public static float RadiusMin { get { return mDirs[7].Float; } set { mDirs[7].Set(value); } }
			public static float RadiusMax { get { return mDirs[8].Float; } set { mDirs[8].Set(value); } }
			public static float RadiusPowerRule { get { return mDirs[9].Float; } set { mDirs[9].Set(value); } }
			/// <summary>
			/// SpeedMin and SpeedMax read the keys MinSpeed and MaxSpeed, and SpeedPowerRule reads
			/// SpeedPowerRule. The stored names therefore differ from the first two property names.
			/// </summary>
			public static float SpeedMin { get { return mDirs[10].Float; } set { mDirs[10].Set(value); } }
			public static float SpeedMax { get { return mDirs[11].Float; } set { mDirs[11].Set(value); } }
			public static float SpeedPowerRule { get { return mDirs[12].Float; } set { mDirs[12].Set(value); } }
			public static float TriggerDistance { get { return mDirs[13].Float; } set { mDirs[13].Set(value); } }
			public static float ReloadMin { get { return mDirs[14].Float; } set { mDirs[14].Set(value); } }
			public static float ReloadMax { get { return mDirs[15].Float; } set { mDirs[15].Set(value); } }
			/// <summary>
			/// Reads the key ReloadRule.
			/// </summary>
			public static float ReloadPowerRule { get { return mDirs[16].Float; } set { mDirs[16].Set(value); } }
			public static float TurnRate { get { return mDirs[17].Float; } set { mDirs[17].Set(value); } }
			public static float LaunchDuration { get { return mDirs[18].Float; } set { mDirs[18].Set(value); } }
			public static float CheckTimer { get { return mDirs[19].Float; } set { mDirs[19].Set(value); } }

			/// <summary>
			/// Binds all 20 slots, 0 to 19, which fills the array exactly. LaunchDuration and
			/// CheckTimer take the float literals 3.0 and 1.5. Every other default is an integer
			/// literal.
			/// </summary>
			public static void Register()
			{
				mDirIndex = Game.Vada.GetDirIndex("missiles");
				VarDir dir = Game.Vada[mDirIndex];
				mDirs[0] = dir["AmmoAvailable1"]; mDirs[0].Set(1);
				mDirs[1] = dir["AmmoAvailable2"]; mDirs[1].Set(2);
				mDirs[2] = dir["AmmoAvailable3"]; mDirs[2].Set(4);
				mDirs[3] = dir["AmmoAvailable4"]; mDirs[3].Set(8);
				mDirs[4] = dir["DamageMin"]; mDirs[4].Set(1);
				mDirs[5] = dir["DamageMax"]; mDirs[5].Set(3);
				mDirs[6] = dir["DamagePowerRule"]; mDirs[6].Set(2);
				mDirs[7] = dir["RadiusMin"]; mDirs[7].Set(50);
				mDirs[8] = dir["RadiusMax"]; mDirs[8].Set(400);
				mDirs[9] = dir["RadiusPowerRule"]; mDirs[9].Set(4);
				mDirs[10] = dir["MinSpeed"]; mDirs[10].Set(50);
				mDirs[11] = dir["MaxSpeed"]; mDirs[11].Set(500);
				mDirs[12] = dir["SpeedPowerRule"]; mDirs[12].Set(3);
				mDirs[13] = dir["TriggerDistance"]; mDirs[13].Set(30);
				mDirs[14] = dir["ReloadMin"]; mDirs[14].Set(5);
				mDirs[15] = dir["ReloadMax"]; mDirs[15].Set(1);
				mDirs[16] = dir["ReloadRule"]; mDirs[16].Set(1);
				mDirs[17] = dir["TurnRate"]; mDirs[17].Set(3);
				mDirs[18] = dir["LaunchDuration"]; mDirs[18].Set(3.0f);
				mDirs[19] = dir["CheckTimer"]; mDirs[19].Set(1.5f);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// Register uses all 20 slots, so a new missile setting needs a longer array first.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[20];
		};

		/// <summary>
		/// Agent settings from the agents directory. A second group carries the Super suffix and
		/// covers attack distance, repeat time, speed, damage, turn rate, regen and health. Slot
		/// numbers do not follow declaration order, so check each property's index against Register
		/// rather than counting lines.
		/// </summary>
		public class Agents
		{
			public static float MaxSpeed { get { return mDirs[0].Float; } set { mDirs[0].Set(value); } }
			public static float MinSpeed { get { return mDirs[1].Float; } set { mDirs[1].Set(value); } }
			public static float SpeedPower { get { return mDirs[2].Float; } set { mDirs[2].Set(value); } }
			/// <summary>
			/// Reads the key CheckForEnemiesTimer, default 1.
			/// </summary>
			public static float WanderAttackTime { get { return mDirs[3].Float; } set { mDirs[3].Set(value); } }
			public static float AttackRepeatTime { get { return mDirs[4].Float; } set { mDirs[4].Set(value); } }
			public static float MinDamage { get { return mDirs[5].Float; } set { mDirs[5].Set(value); } }
			public static float MaxDamage { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			/// <summary>
			/// Uses slot 14, not 7. Slots 7 to 13 hold altitude, attack distance, sound volume and
			/// the health values.
			/// </summary>
			public static float DamagePower { get { return mDirs[14].Float; } set { mDirs[14].Set(value); } }
			public static float MinAltitude { get { return mDirs[7].Float; } set { mDirs[7].Set(value); } }
			public static float MaxAltitude { get { return mDirs[8].Float; } set { mDirs[8].Set(value); } }
			public static float AttackDist { get { return mDirs[9].Float; } set { mDirs[9].Set(value); } }
			/// <summary>
			/// An integer read from the key AttackSoundVolume, default 24.
			/// </summary>
			public static int BomVolume { get { return mDirs[10].Int; } set { mDirs[10].Set(value); } }
			public static float MinHealth { get { return mDirs[11].Float; } set { mDirs[11].Set(value); } }
			public static float MaxHealth { get { return mDirs[12].Float; } set { mDirs[12].Set(value); } }
			public static float HealthPower { get { return mDirs[13].Float; } set { mDirs[13].Set(value); } }
			public static float RegenRate { get { return mDirs[15].Float; } set { mDirs[15].Set(value); } }
			public static float NoseLengthMin { get { return mDirs[16].Float; } set { mDirs[16].Set(value); } }
			public static float NoseLengthMax { get { return mDirs[17].Float; } set { mDirs[17].Set(value); } }
			public static float TurnRate { get { return mDirs[18].Float; } set { mDirs[18].Set(value); } }
			public static float AttackTravellerMultiplier { get { return mDirs[19].Float; } set { mDirs[19].Set(value); } }
			public static float AttackAgentDistanceSuper { get { return mDirs[20].Float; } set { mDirs[20].Set(value); } }
			public static float AttackRepeatTimeSuper { get { return mDirs[21].Float; } set { mDirs[21].Set(value); } }
			/// <summary>
			/// The Super values occupy slots 20, 21 and 25 to 32. The three send thresholds sit
			/// between them at 22 to 24.
			/// </summary>
			public static float MaxSpeedSuper { get { return mDirs[25].Float; } set { mDirs[25].Set(value); } }
			public static float MinSpeedSuper { get { return mDirs[26].Float; } set { mDirs[26].Set(value); } }
			public static float MinDamageSuper { get { return mDirs[27].Float; } set { mDirs[27].Set(value); } }
			public static float MaxDamageSuper { get { return mDirs[28].Float; } set { mDirs[28].Set(value); } }
			public static float TurnRateSuper { get { return mDirs[29].Float; } set { mDirs[29].Set(value); } }
			public static float RegenRateSuper { get { return mDirs[30].Float; } set { mDirs[30].Set(value); } }
			public static float MinHealthSuper { get { return mDirs[31].Float; } set { mDirs[31].Set(value); } }
			public static float MaxHealthSuper { get { return mDirs[32].Float; } set { mDirs[32].Set(value); } }

			/// <summary>
			/// All three send thresholds default to 0.6.
			/// </summary>
			public static float SendThresholdEnergy { get { return mDirs[22].Float; } set { mDirs[22].Set(value); } }
			public static float SendThresholdStrength { get { return mDirs[23].Float; } set { mDirs[23].Set(value); } }
			public static float SendThresholdSpeed { get { return mDirs[24].Float; } set { mDirs[24].Set(value); } }

			/// <summary>
			/// Binds slots 0 to 32 out of index order: slot 14 comes right after 6. Each statement
			/// touches only its own slot, so a slot's contents depend on the key and default given,
			/// not on where the statement sits in the list.
			/// </summary>
			public static void Register()
			{
				mDirIndex = Game.Vada.GetDirIndex("agents");
				VarDir dir = Game.Vada[mDirIndex];
				// The speed keys use the long forms MaximumSpeed and MinimumSpeed. The defaults
				// are 400 and 50, with a rule of 4.
				mDirs[0] = dir["MaximumSpeed"]; mDirs[0].Set(400);
				mDirs[1] = dir["MinimumSpeed"]; mDirs[1].Set(50);
				mDirs[2] = dir["SpeedPowerRule"]; mDirs[2].Set(4);
				mDirs[3] = dir["CheckForEnemiesTimer"]; mDirs[3].Set(1);
				mDirs[4] = dir["AttackRepeatTime"]; mDirs[4].Set(0.5f);
				mDirs[5] = dir["MinimumAgentDamage"]; mDirs[5].Set(1);
				mDirs[6] = dir["MaximumAgentDamage"]; mDirs[6].Set(5);
				mDirs[14] = dir["AgentDamagePowerRule"]; mDirs[14].Set(4);
				mDirs[7] = dir["MinimumDesiredAltitude"]; mDirs[7].Set(50);
				mDirs[8] = dir["MaximumDesiredAltitude"]; mDirs[8].Set(100);
				mDirs[9] = dir["AttackAgentDistance"]; mDirs[9].Set(50);
				mDirs[10] = dir["AttackSoundVolume"]; mDirs[10].Set(24);
				mDirs[11] = dir["MinimumHealth"]; mDirs[11].Set(5);
				mDirs[12] = dir["MaximumHealth"]; mDirs[12].Set(100);
				mDirs[13] = dir["EnergyHealthPowerRule"]; mDirs[13].Set(4);
				mDirs[15] = dir["RegenRate"]; mDirs[15].Set(0.1f);
				mDirs[16] = dir["NoseLengthMin"]; mDirs[16].Set(1);
				mDirs[17] = dir["NoseLengthMax"]; mDirs[17].Set(8);
				mDirs[18] = dir["TurnRate"]; mDirs[18].Set(2);
				mDirs[19] = dir["AttackTravellerMultiplier"]; mDirs[19].Set(2);
				// The Super attack distance defaults to 300, against 50 for the normal value. The
				// Super repeat time is 0.2, against 0.5.
				mDirs[20] = dir["AttackAgentDistanceSuper"]; mDirs[20].Set(300);
				mDirs[21] = dir["AttackRepeatTimeSuper"]; mDirs[21].Set(0.2f);
				mDirs[22] = dir["SendThresholdEnergy"]; mDirs[22].Set(0.6f);
				mDirs[23] = dir["SendThresholdStrength"]; mDirs[23].Set(0.6f);
				mDirs[24] = dir["SendThresholdSpeed"]; mDirs[24].Set(0.6f);
				// The Super speed, damage, regen and health defaults match the normal ones:
				// 400/50, 1/5, 0.1 and 5/100.
				mDirs[25] = dir["MaxSpeedSuper"]; mDirs[25].Set(400);
				mDirs[26] = dir["MinSpeedSuper"]; mDirs[26].Set(50);
				mDirs[27] = dir["MinDamageSuper"]; mDirs[27].Set(1);
				mDirs[28] = dir["MaxDamageSuper"]; mDirs[28].Set(5);
				mDirs[30] = dir["RegenRateSuper"]; mDirs[30].Set(0.1f);
				mDirs[31] = dir["MinHealthSuper"]; mDirs[31].Set(5);
				mDirs[32] = dir["MaxHealthSuper"]; mDirs[32].Set(100);
				mDirs[29] = dir["TurnRate"]; mDirs[29].Set(2);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// Length 40. The highest index Register binds is 32.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[40];
		};

		/// <summary>
		/// Asteroid settings from the asteroids directory: volumes, a tree limit, a radius range,
		/// size-from-attribute values, attribute bounds, send values, a core health range and two
		/// caps.
		/// </summary>
		public class Asteroids
		{
			/// <summary>
			/// Several keys differ from the property names. MaxVolume reads volume, TakeoverVolume
			/// reads conquervolume, MaxTrees reads maxtrees, SendVolume reads sendvolume and
			/// CoreHealthPower reads CoreHealthPowerRule.
			/// </summary>
			public static int MaxVolume { get { return mDirs[0].Int; } set { mDirs[0].Set(value); } }
			public static int TakeoverVolume { get { return mDirs[1].Int; } set { mDirs[1].Set(value); } }
			public static int MaxTrees { get { return mDirs[2].Int; } set { mDirs[2].Set(value); } }
			public static float MinRadius { get { return mDirs[3].Float; } set { mDirs[3].Set(value); } }
			public static float MaxRadius { get { return mDirs[4].Float; } set { mDirs[4].Set(value); } }
			public static float RadiusPowerRule { get { return mDirs[5].Float; } set { mDirs[5].Set(value); } }
			public static float SizeFromEnergy { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			public static float SizeFromStrength { get { return mDirs[7].Float; } set { mDirs[7].Set(value); } }
			public static float SizeFromSpeed { get { return mDirs[8].Float; } set { mDirs[8].Set(value); } }
			public static float AttributeMinimum { get { return mDirs[9].Float; } set { mDirs[9].Set(value); } }
			/// <summary>
			/// An integer with a default of 100. AttributeMinimum beside it is a float with a
			/// default of 0.1.
			/// </summary>
			public static int AttributeDivisions { get { return mDirs[10].Int; } set { mDirs[10].Set(value); } }
			public static int SendVolume { get { return mDirs[11].Int; } set { mDirs[11].Set(value); } }
			public static int AsteroidSelectRadius { get { return mDirs[12].Int; } set { mDirs[12].Set(value); } }
			public static float MinSendDistance { get { return mDirs[13].Float; } set { mDirs[13].Set(value); } }
			public static float MaxSendDistance { get { return mDirs[14].Float; } set { mDirs[14].Set(value); } }
			public static float SendPowerRule { get { return mDirs[15].Float; } set { mDirs[15].Set(value); } }
			public static float MinCoreHealth { get { return mDirs[16].Float; } set { mDirs[16].Set(value); } }
			public static float MaxCoreHealth { get { return mDirs[17].Float; } set { mDirs[17].Set(value); } }
			public static float CoreHealthPower { get { return mDirs[18].Float; } set { mDirs[18].Set(value); } }
			/// <summary>
			/// Reads the key AgentCap, default 500. SpawnCap defaults to 32.
			/// </summary>
			public static int SeedlingCap { get { return mDirs[19].Int; } set { mDirs[19].Set(value); } }
			public static int SpawnCap { get { return mDirs[20].Int; } set { mDirs[20].Set(value); } }

			/// <summary>
			/// Binds slots 0 to 20 in index order. Radius runs 100 to 500, send distance 2000 to
			/// 5000 and core health 50 to 200, each with a rule of 1.
			/// </summary>
			public static void Register()
			{
				// Keeps the directory name in a local, but passes it to GetDirIndex the same way
				// the other classes pass a literal.
				string dirname = "asteroids";
				mDirIndex = Game.Vada.GetDirIndex(dirname);
				VarDir dir = Game.Vada[mDirIndex];
				mDirs[0] = dir["volume"]; mDirs[0].Set(30);
				mDirs[1] = dir["conquervolume"]; mDirs[1].Set(64);
				mDirs[2] = dir["maxtrees"]; mDirs[2].Set(5);
				mDirs[3] = dir["MinRadius"]; mDirs[3].Set(100.0f);
				mDirs[4] = dir["MaxRadius"]; mDirs[4].Set(500.0f);
				mDirs[5] = dir["RadiusPowerRule"]; mDirs[5].Set(1);
				mDirs[6] = dir["SizeFromEnergy"]; mDirs[6].Set(150);
				mDirs[7] = dir["SizeFromStrength"]; mDirs[7].Set(150);
				mDirs[8] = dir["SizeFromSpeed"]; mDirs[8].Set(150);
				mDirs[9] = dir["AttributeMinimum"]; mDirs[9].Set(0.1f);
				mDirs[10] = dir["AttributeDivisions"]; mDirs[10].Set(100);
				mDirs[11] = dir["sendvolume"]; mDirs[11].Set(20);
				mDirs[12] = dir["asteroidSelectRadius"]; mDirs[12].Set(600);
				mDirs[13] = dir["MinSendDistance"]; mDirs[13].Set(2000.0f);
				mDirs[14] = dir["MaxSendDistance"]; mDirs[14].Set(5000.0f);
				mDirs[15] = dir["SendPowerRule"]; mDirs[15].Set(1);
				mDirs[16] = dir["MinCoreHealth"]; mDirs[16].Set(50);
				mDirs[17] = dir["MaxCoreHealth"]; mDirs[17].Set(200);
				mDirs[18] = dir["CoreHealthPowerRule"]; mDirs[18].Set(1);
				mDirs[19] = dir["AgentCap"]; mDirs[19].Set(500);
				mDirs[20] = dir["SpawnCap"]; mDirs[20].Set(32);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// Length 30. Register fills 0 to 20.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[30];
		};

		/// <summary>
		/// Tree settings from the structures directory. StructuresDefense repeats most of this
		/// layout with the same keys in its own directory, so the two have to be edited separately.
		/// </summary>
		public class Structures
		{
			public static int TreeCost { get { return mDirs[0].Int; } set { mDirs[0].Set(value); } }
			public static float MinHealth { get { return mDirs[1].Float; } set { mDirs[1].Set(value); } }
			public static float MaxHealth { get { return mDirs[2].Float; } set { mDirs[2].Set(value); } }
			public static float HealthPower { get { return mDirs[3].Float; } set { mDirs[3].Set(value); } }
			/// <summary>
			/// RegenRate sits at slot 18 and the three damage values at 15 to 17, out of
			/// declaration order.
			/// </summary>
			public static float RegenRate { get { return mDirs[18].Float; } set { mDirs[18].Set(value); } }
			public static float LevelTime1 { get { return mDirs[4].Float; } set { mDirs[4].Set(value); } }
			public static float LevelTime2 { get { return mDirs[5].Float; } set { mDirs[5].Set(value); } }
			public static float LevelTime3 { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			public static float LevelTime4 { get { return mDirs[7].Float; } set { mDirs[7].Set(value); } }
			public static float SpawnTime1 { get { return mDirs[8].Float; } set { mDirs[8].Set(value); } }
			public static float SpawnTime2 { get { return mDirs[9].Float; } set { mDirs[9].Set(value); } }
			public static float SpawnTime3 { get { return mDirs[10].Float; } set { mDirs[10].Set(value); } }
			public static float SpawnTime4 { get { return mDirs[11].Float; } set { mDirs[11].Set(value); } }
			public static float SoundVolume { get { return mDirs[12].Float; } set { mDirs[12].Set(value); } }
			public static float MinSoundTime { get { return mDirs[13].Float; } set { mDirs[13].Set(value); } }
			public static float MaxSoundTime { get { return mDirs[14].Float; } set { mDirs[14].Set(value); } }
			/// <summary>
			/// MaxDamage, MinDamage and DamagePower read the keys FullAgeDamageMultiplier,
			/// ZeroAgeDamageMultiplier and DamageReductionPower.
			/// </summary>
			public static float MaxDamage { get { return mDirs[15].Float; } set { mDirs[15].Set(value); } }
			public static float MinDamage { get { return mDirs[16].Float; } set { mDirs[16].Set(value); } }
			public static float DamagePower { get { return mDirs[17].Float; } set { mDirs[17].Set(value); } }
			/// <summary>
			/// FlowerProbability, RootSpeed and the two thickness values use slots 19 to 22. Only
			/// this class binds flower and root entries.
			/// </summary>
			public static float FlowerProbability { get { return mDirs[19].Float; } set { mDirs[19].Set(value); } }
			public static float RootSpeed { get { return mDirs[20].Float; } set { mDirs[20].Set(value); } }
			public static float StartThickness { get { return mDirs[21].Float; } set { mDirs[21].Set(value); } }
			public static float OnGrowthThickness { get { return mDirs[22].Float; } set { mDirs[22].Set(value); } }

			/// <summary>
			/// Binds slots 0 to 22, with damage and regen (15 to 18) set before the level durations
			/// (4 to 7). The four level durations step through 30, 60, 90 and 120. The four spawn
			/// times fall through 30, 22, 12 and 9.
			/// </summary>
			public static void Register()
			{
				string dirname = "structures";
				mDirIndex = Game.Vada.GetDirIndex(dirname);
				VarDir dir = Game.Vada[mDirIndex];
				// TreeCost reads the key cost, default 15.
				mDirs[0] = dir["cost"]; mDirs[0].Set(15);
				mDirs[1] = dir["MinHealth"]; mDirs[1].Set(100);
				mDirs[2] = dir["MaxHealth"]; mDirs[2].Set(300);
				mDirs[3] = dir["HealthPowerRule"]; mDirs[3].Set(3);
				mDirs[15] = dir["FullAgeDamageMultiplier"]; mDirs[15].Set(0.3f);
				mDirs[16] = dir["ZeroAgeDamageMultiplier"]; mDirs[16].Set(1.0f);
				mDirs[17] = dir["DamageReductionPower"]; mDirs[17].Set(3);
				mDirs[18] = dir["RegenRate"]; mDirs[18].Set(0.1f);
				mDirs[4] = dir["LevelDuration1"]; mDirs[4].Set(30);
				mDirs[5] = dir["LevelDuration2"]; mDirs[5].Set(60);
				mDirs[6] = dir["LevelDuration3"]; mDirs[6].Set(90);
				mDirs[7] = dir["LevelDuration4"]; mDirs[7].Set(120);
				mDirs[8] = dir["spawntime1"]; mDirs[8].Set(30);
				mDirs[9] = dir["spawntime2"]; mDirs[9].Set(22);
				mDirs[10] = dir["spawntime3"]; mDirs[10].Set(12);
				mDirs[11] = dir["spawntime4"]; mDirs[11].Set(9);
				mDirs[12] = dir["SoundVolume"]; mDirs[12].Set(30);
				mDirs[13] = dir["MinSoundTime"]; mDirs[13].Set(15);
				mDirs[14] = dir["MaxSoundTime"]; mDirs[14].Set(100);
				mDirs[19] = dir["FlowerProbability"]; mDirs[19].Set(0.1f);
				mDirs[20] = dir["RootSpeed"]; mDirs[20].Set(40.0f);
				mDirs[21] = dir["StartThickness"]; mDirs[21].Set(2.0f);
				mDirs[22] = dir["OnGrowthThickness"]; mDirs[22].Set(1.5f);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// Length 30. The highest index Register binds is 22.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[30];
		};

		/// <summary>
		/// Settings from the structuresdefense directory. Slots 0 to 11 and 15 to 18 use the same
		/// keys and defaults as Structures. There are no sound, flower or root entries, and the
		/// thickness values sit at slots 19 and 20.
		/// </summary>
		public class StructuresDefense
		{
			public static int TreeCost { get { return mDirs[0].Int; } set { mDirs[0].Set(value); } }
			public static float MinHealth { get { return mDirs[1].Float; } set { mDirs[1].Set(value); } }
			public static float MaxHealth { get { return mDirs[2].Float; } set { mDirs[2].Set(value); } }
			public static float HealthPower { get { return mDirs[3].Float; } set { mDirs[3].Set(value); } }
			public static float RegenRate { get { return mDirs[18].Float; } set { mDirs[18].Set(value); } }
			public static float LevelTime1 { get { return mDirs[4].Float; } set { mDirs[4].Set(value); } }
			public static float LevelTime2 { get { return mDirs[5].Float; } set { mDirs[5].Set(value); } }
			public static float LevelTime3 { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			public static float LevelTime4 { get { return mDirs[7].Float; } set { mDirs[7].Set(value); } }
			public static float SpawnTime1 { get { return mDirs[8].Float; } set { mDirs[8].Set(value); } }
			public static float SpawnTime2 { get { return mDirs[9].Float; } set { mDirs[9].Set(value); } }
			public static float SpawnTime3 { get { return mDirs[10].Float; } set { mDirs[10].Set(value); } }
			public static float SpawnTime4 { get { return mDirs[11].Float; } set { mDirs[11].Set(value); } }
			public static float MaxDamage { get { return mDirs[15].Float; } set { mDirs[15].Set(value); } }
			public static float MinDamage { get { return mDirs[16].Float; } set { mDirs[16].Set(value); } }
			public static float DamagePower { get { return mDirs[17].Float; } set { mDirs[17].Set(value); } }
			/// <summary>
			/// In Structures these two values sit at 21 and 22, so slot numbers cannot be copied
			/// from one class to the other.
			/// </summary>
			public static float StartThickness { get { return mDirs[19].Float; } set { mDirs[19].Set(value); } }
			public static float OnGrowthThickness { get { return mDirs[20].Float; } set { mDirs[20].Set(value); } }

			/// <summary>
			/// Binds slots 0 to 11 and 15 to 20. Slots 12 to 14 hold sound settings in Structures
			/// but are not bound here, and no property here reads them.
			/// </summary>
			public static void Register()
			{
				string dirname = "structuresdefense";
				mDirIndex = Game.Vada.GetDirIndex(dirname);
				VarDir dir = Game.Vada[mDirIndex];
				mDirs[0] = dir["cost"]; mDirs[0].Set(15);
				mDirs[1] = dir["MinHealth"]; mDirs[1].Set(100);
				mDirs[2] = dir["MaxHealth"]; mDirs[2].Set(300);
				mDirs[3] = dir["HealthPowerRule"]; mDirs[3].Set(3);
				mDirs[15] = dir["FullAgeDamageMultiplier"]; mDirs[15].Set(0.3f);
				mDirs[16] = dir["ZeroAgeDamageMultiplier"]; mDirs[16].Set(1.0f);
				mDirs[17] = dir["DamageReductionPower"]; mDirs[17].Set(3);
				mDirs[18] = dir["RegenRate"]; mDirs[18].Set(0.1f);
				mDirs[4] = dir["LevelDuration1"]; mDirs[4].Set(30);
				mDirs[5] = dir["LevelDuration2"]; mDirs[5].Set(60);
				mDirs[6] = dir["LevelDuration3"]; mDirs[6].Set(90);
				mDirs[7] = dir["LevelDuration4"]; mDirs[7].Set(120);
				mDirs[8] = dir["spawntime1"]; mDirs[8].Set(30);
				mDirs[9] = dir["spawntime2"]; mDirs[9].Set(22);
				mDirs[10] = dir["spawntime3"]; mDirs[10].Set(12);
				mDirs[11] = dir["spawntime4"]; mDirs[11].Set(9);
				mDirs[19] = dir["StartThickness"]; mDirs[19].Set(2.0f);
				mDirs[20] = dir["OnGrowthThickness"]; mDirs[20].Set(1.5f);
			}

			private static int mDirIndex = -1;
			private static VarDir[] mDirs = new VarDir[30];
		};

		/// <summary>
		/// AI timing and behaviour settings from the AI directory. They are grouped as min/max
		/// timer pairs plus several fractional weights and two integer seedling thresholds.
		/// </summary>
		public class AI
		{
			/// <summary>
			/// These two read the keys MinTick and MaxTick, with defaults 5 and 12.
			/// </summary>
			public static float MinDecisionTime { get { return mDirs[0].Float; } set { mDirs[0].Set(value); } }
			public static float MaxDecisionTime { get { return mDirs[1].Float; } set { mDirs[1].Set(value); } }
			/// <summary>
			/// An integer read from the key Grace, default 750.
			/// </summary>
			public static int GraceTimer { get { return mDirs[2].Int; } set { mDirs[2].Set(value); } }

			public static float MinScoutTime { get { return mDirs[3].Float; } set { mDirs[3].Set(value); } }
			public static float MaxScoutTime { get { return mDirs[4].Float; } set { mDirs[4].Set(value); } }
			public static int MinScoutableArmy { get { return mDirs[5].Int; } set { mDirs[5].Set(value); } }

			public static float MinBattleAnalysisTime { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			public static float MaxBattleAnalysisTime { get { return mDirs[7].Float; } set { mDirs[7].Set(value); } }
			/// <summary>
			/// The weights default to 0.05, 0.33, 0.3, 0.5 and 1.3. Only AidEnthusiasm defaults
			/// above 1.
			/// </summary>
			public static float Cowardice { get { return mDirs[8].Float; } set { mDirs[8].Set(value); } }
			public static float BattleSavvy { get { return mDirs[9].Float; } set { mDirs[9].Set(value); } }
			public static float RecognisableThreatProportion { get { return mDirs[10].Float; } set { mDirs[10].Set(value); } }
			public static float ReinforcementGreed { get { return mDirs[11].Float; } set { mDirs[11].Set(value); } }
			public static float AidEnthusiasm { get { return mDirs[12].Float; } set { mDirs[12].Set(value); } }

			public static float MinExpansionTime { get { return mDirs[13].Float; } set { mDirs[13].Set(value); } }
			public static float MaxExpansionTime { get { return mDirs[14].Float; } set { mDirs[14].Set(value); } }
			/// <summary>
			/// An integer with a default of 10. The two expansion fractions after it default to 0.6
			/// and 0.25, and ExpandBlind defaults to 0.05.
			/// </summary>
			public static int MinExpansionForce { get { return mDirs[15].Int; } set { mDirs[15].Set(value); } }
			public static float ExpandToValuableAsteroidChance { get { return mDirs[16].Float; } set { mDirs[16].Set(value); } }
			public static float GreedyExpansion { get { return mDirs[17].Float; } set { mDirs[17].Set(value); } }
			public static float ExpandBlind { get { return mDirs[18].Float; } set { mDirs[18].Set(value); } }

			public static float MinAttackTime { get { return mDirs[19].Float; } set { mDirs[19].Set(value); } }
			public static float MaxAttackTime { get { return mDirs[20].Float; } set { mDirs[20].Set(value); } }

			public static float MinPlantTime { get { return mDirs[21].Float; } set { mDirs[21].Set(value); } }
			public static float MaxPlantTime { get { return mDirs[22].Float; } set { mDirs[22].Set(value); } }
			public static float MinFlowerTime { get { return mDirs[23].Float; } set { mDirs[23].Set(value); } }
			public static float MaxFlowerTime { get { return mDirs[24].Float; } set { mDirs[24].Set(value); } }

			public static float MinGatherTime { get { return mDirs[25].Float; } set { mDirs[25].Set(value); } }
			public static float MaxGatherTime { get { return mDirs[26].Float; } set { mDirs[26].Set(value); } }

			/// <summary>
			/// Both are integers, with defaults 10 and 4.
			/// </summary>
			public static int MinTotalSeedlings { get { return mDirs[27].Int; } set { mDirs[27].Set(value); } }
			public static int MinTotalAddPerAsteroid { get { return mDirs[28].Int; } set { mDirs[28].Set(value); } }

			/// <summary>
			/// Binds slots 0 to 28 in index order. In every timer pair the default min is below the
			/// max, for example scout 2 to 20, battle analysis 2 to 5 and gather 15 to 30.
			/// </summary>
			public static void Register()
			{
				string dirname = "AI";
				mDirIndex = Game.Vada.GetDirIndex(dirname);
				VarDir dir = Game.Vada[mDirIndex];
				mDirs[0] = dir["MinTick"]; mDirs[0].Set(5);
				mDirs[1] = dir["MaxTick"]; mDirs[1].Set(12);
				mDirs[2] = dir["Grace"]; mDirs[2].Set(750);
				mDirs[3] = dir["MinScoutTime"]; mDirs[3].Set(2);
				mDirs[4] = dir["MaxScoutTime"]; mDirs[4].Set(20);
				mDirs[5] = dir["MinScoutableArmy"]; mDirs[5].Set(3);

				mDirs[6] = dir["MinBattleAnalysisTime"]; mDirs[6].Set(2);
				mDirs[7] = dir["MaxBattleAnalysisTime"]; mDirs[7].Set(5);
				mDirs[8] = dir["Cowardice"]; mDirs[8].Set(0.05f);
				mDirs[9] = dir["BattleSavvy"]; mDirs[9].Set(0.33f);
				mDirs[10] = dir["RecognisableThreatProportion"]; mDirs[10].Set(0.3f);
				mDirs[11] = dir["ReinforcementGreed"]; mDirs[11].Set(0.5f);
				mDirs[12] = dir["AidEnthusiasm"]; mDirs[12].Set(1.3f);

				mDirs[13] = dir["MinExpansionTime"]; mDirs[13].Set(4);
				mDirs[14] = dir["MaxExpansionTime"]; mDirs[14].Set(16);
				mDirs[15] = dir["MinExpansionForce"]; mDirs[15].Set(10);
				mDirs[16] = dir["ExpandToValuableAsteroidChance"]; mDirs[16].Set(0.6f);
				mDirs[17] = dir["GreedyExpansion"]; mDirs[17].Set(0.25f);
				mDirs[18] = dir["ExpandBlind"]; mDirs[18].Set(0.05f);

				mDirs[19] = dir["MinAttackTime"]; mDirs[19].Set(15);
				mDirs[20] = dir["MaxAttackTime"]; mDirs[20].Set(30);

				mDirs[21] = dir["MinPlantTime"]; mDirs[21].Set(4);
				mDirs[22] = dir["MaxPlantTime"]; mDirs[22].Set(16);
				mDirs[23] = dir["MinFlowerTime"]; mDirs[23].Set(2);
				mDirs[24] = dir["MaxFlowerTime"]; mDirs[24].Set(8);

				mDirs[25] = dir["MinGatherTime"]; mDirs[25].Set(15);
				mDirs[26] = dir["MaxGatherTime"]; mDirs[26].Set(30);

				mDirs[27] = dir["MinTotalSeedlings"]; mDirs[27].Set(10);
				mDirs[28] = dir["MinTotalAddPerAsteroid"]; mDirs[28].Set(4);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// Length 30. The highest index Register binds is 28.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[30];
		};

		/// <summary>
		/// Program-level options from the program directory: audio, tooltips, display,
		/// accessibility, language, unlock flags, completion masks, progress and seen-intro flags.
		/// Unlike most other classes, it exposes VarDir objects directly through Dir and MusicOn.
		/// Its FullScreen setter also acts on the running game as well as storing the value.
		/// </summary>
		public class P
		{
			/// <summary>
			/// Returns the program VarDir by indexing Game.Vada with mDirIndex. It relies on
			/// Register having replaced the initial -1.
			/// </summary>
			public static VarDir Dir { get { return Game.Vada[mDirIndex]; } }
			/// <summary>
			/// Returns the entry in slot 0 (key music) rather than a number, so callers work with
			/// it through VarDir's own members. It has no setter.
			/// </summary>
			public static VarDir MusicOn { get { return mDirs[0]; } }
			public static float ToolTipWait { get { return mDirs[1].Float; } set { mDirs[1].Set(value); } }
			public static float ToolTipWaitUI { get { return mDirs[2].Float; } set { mDirs[2].Set(value); } }
			public static int AutoHide { get { return mDirs[3].Int; } set { mDirs[3].Set(value); } }
			/// <summary>
			/// Stores the value first, then calls Game.Instance.SetFullScreen with value != 0. Any
			/// nonzero value, such as 2, passes true, and 0 passes false. Register sets the default
			/// through mDirs[4].Set(0) directly, so registering does not call SetFullScreen.
			/// </summary>
			public static int FullScreen { get { return mDirs[4].Int; } set { 
					mDirs[4].Set(value);
					Game.Instance.SetFullScreen(value != 0);
				}
			}
			public static int SeenHelp { get { return mDirs[5].Int; } set { mDirs[5].Set(value); } }
			public static float FontSize { get { return mDirs[6].Float; } set { mDirs[6].Set(value); } }
			public static float BGFade { get { return mDirs[7].Float; } set { mDirs[7].Set(value); } }
			/// <summary>
			/// Defaults to -1, the only negative default in this class.
			/// </summary>
			public static int PlayerColour { get { return mDirs[8].Int; } set { mDirs[8].Set(value); } }
			public static int DrawSymbols { get { return mDirs[9].Int; } set { mDirs[9].Set(value); } }
			public static int AccessibleColours { get { return mDirs[10].Int; } set { mDirs[10].Set(value); } }
			public static float MusicVolume { get { return mDirs[11].Float; } set { mDirs[11].Set(value); } }
			public static float SoundEffectVolume { get { return mDirs[12].Float; } set { mDirs[12].Set(value); } }
			public static float AsteroidVolume { get { return mDirs[13].Float; } set { mDirs[13].Set(value); } }
			/// <summary>
			/// The unlock flags are integers that all default to 0.
			/// </summary>
			public static int UnlockChapter1 { get { return mDirs[14].Int; } set { mDirs[14].Set(value); } }
			public static int UnlockChapter2 { get { return mDirs[15].Int; } set { mDirs[15].Set(value); } }
			public static int UnlockChapter3 { get { return mDirs[16].Int; } set { mDirs[16].Set(value); } }
			public static int UnlockChapter4 { get { return mDirs[17].Int; } set { mDirs[17].Set(value); } }
			public static int UnlockChapter5 { get { return mDirs[18].Int; } set { mDirs[18].Set(value); } }
			public static int UnlockArenas { get { return mDirs[19].Int; } set { mDirs[19].Set(value); } }
			public static int UnlockDarkMode { get { return mDirs[20].Int; } set { mDirs[20].Set(value); } }
			/// <summary>
			/// Integer masks and progress values, all defaulting to 0 except LevelProgress2, which
			/// defaults to 2.
			/// </summary>
			public static int LevelCompleteMask { get { return mDirs[21].Int; } set { mDirs[21].Set(value); } }
			public static int LevelCompleteMask2 { get { return mDirs[22].Int; } set { mDirs[22].Set(value); } }
			public static int ArenaCompleteMask { get { return mDirs[23].Int; } set { mDirs[23].Set(value); } }
			public static int LevelProgress { get { return mDirs[24].Int; } set { mDirs[24].Set(value); } }
			public static int LevelProgress2 { get { return mDirs[25].Int; } set { mDirs[25].Set(value); } }
			public static int ArenaUnlockMask { get { return mDirs[26].Int; } set { mDirs[26].Set(value); } }
			public static int Language { get { return mDirs[27].Int; } set { mDirs[27].Set(value); } }
			public static int UpdateCheck { get { return mDirs[28].Int; } set { mDirs[28].Set(value); } }
			public static int SeenCampaignIntro { get { return mDirs[29].Int; } set { mDirs[29].Set(value); } }
			public static int SeenArenaIntro { get { return mDirs[30].Int; } set { mDirs[30].Set(value); } }
			public static int SeenDarkIntro { get { return mDirs[31].Int; } set { mDirs[31].Set(value); } }
			public static int CameraLock { get { return mDirs[32].Int; } set { mDirs[32].Set(value); } }
			public static int ClassicSettings { get { return mDirs[33].Int; } set { mDirs[33].Set(value); } }

			/// <summary>
			/// Binds slots 0 to 33 in index order. Early keys are lower case and sometimes differ
			/// from the property: ToolTipWait reads tooltiptime, and BGFade reads backgroundfade.
			/// From DrawSymbols on, each key matches its property name.
			/// </summary>
			public static void Register()
			{
				string dirname = "program";
				mDirIndex = Game.Vada.GetDirIndex(dirname);
				VarDir dir = Game.Vada[mDirIndex];
				mDirs[0] = dir["music"]; mDirs[0].Set(1);
				mDirs[1] = dir["tooltiptime"]; mDirs[1].Set(0.25f);
				mDirs[2] = dir["tooltiptimeui"]; mDirs[2].Set(0.25f);
				mDirs[3] = dir["autohide"]; mDirs[3].Set(0);
				mDirs[4] = dir["fullscreen"]; mDirs[4].Set(0);
				mDirs[5] = dir["seenhelp"]; mDirs[5].Set(0);
				mDirs[6] = dir["fontsize"]; mDirs[6].Set(0.30f);
				mDirs[7] = dir["backgroundfade"]; mDirs[7].Set(0.01f);
				mDirs[8] = dir["playercolour"]; mDirs[8].Set(-1);
				mDirs[9] = dir["DrawSymbols"]; mDirs[9].Set(0);
				mDirs[10] = dir["AccessibleColours"]; mDirs[10].Set(0);
				mDirs[11] = dir["MusicVolume"]; mDirs[11].Set(0.6f);
				mDirs[12] = dir["SoundEffectVolume"]; mDirs[12].Set(0.8f);
				mDirs[13] = dir["AsteroidVolume"]; mDirs[13].Set(0.4f);
				mDirs[14] = dir["UnlockChapter1"]; mDirs[14].Set(0);
				mDirs[15] = dir["UnlockChapter2"]; mDirs[15].Set(0);
				mDirs[16] = dir["UnlockChapter3"]; mDirs[16].Set(0);
				mDirs[17] = dir["UnlockChapter4"]; mDirs[17].Set(0);
				mDirs[18] = dir["UnlockChapter5"]; mDirs[18].Set(0);
				mDirs[19] = dir["UnlockArenas"]; mDirs[19].Set(0);
				mDirs[20] = dir["UnlockDarkMode"]; mDirs[20].Set(0);
				mDirs[21] = dir["LevelCompleteMask"]; mDirs[21].Set(0);
				mDirs[22] = dir["LevelCompleteMask2"]; mDirs[22].Set(0);
				mDirs[23] = dir["ArenaCompleteMask"]; mDirs[23].Set(0);
				mDirs[24] = dir["LevelProgress"]; mDirs[24].Set(0);
				mDirs[25] = dir["LevelProgress2"]; mDirs[25].Set(2);
				mDirs[26] = dir["ArenaUnlockMask"]; mDirs[26].Set(0);
				mDirs[27] = dir["Language"]; mDirs[27].Set(0);
				mDirs[28] = dir["UpdateCheck"]; mDirs[28].Set(1);
				mDirs[29] = dir["SeenCampaignIntro"]; mDirs[29].Set(0);
				mDirs[30] = dir["SeenArenaIntro"]; mDirs[30].Set(0);
				mDirs[31] = dir["SeenDarkIntro"]; mDirs[31].Set(0);
				mDirs[32] = dir["CameraLock"]; mDirs[32].Set(0);
				mDirs[33] = dir["ClassicSettings"]; mDirs[33].Set(0);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// Length 50. The highest index Register binds is 33.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[50];
		};

		/// <summary>
		/// Game generation settings from the game directory: an enemy faction range, belt radius
		/// and width, asteroid count and separation, starting seedlings, neighbour distance, and a
		/// probability with a min/max for greys.
		/// </summary>
		public class G
		{
			/// <summary>
			/// Returns the game VarDir through mDirIndex, the same way P.Dir does. It depends on
			/// Register having run.
			/// </summary>
			public static VarDir Dir { get { return Game.Vada[mDirIndex]; } }
			public static int EnemyFactionsMin { get { return mDirs[0].Int; } set { mDirs[0].Set(value); } }
			public static int EnemyFactionsMax { get { return mDirs[1].Int; } set { mDirs[1].Set(value); } }
			public static int BeltRadius { get { return mDirs[2].Int; } set { mDirs[2].Set(value); } }
			public static int BeltWidth { get { return mDirs[3].Int; } set { mDirs[3].Set(value); } }
			public static int Asteroids { get { return mDirs[4].Int; } set { mDirs[4].Set(value); } }
			public static int MinAsteroidSeparation { get { return mDirs[5].Int; } set { mDirs[5].Set(value); } }
			public static int StartingSeedlings { get { return mDirs[6].Int; } set { mDirs[6].Set(value); } }
			public static int StartingSeedlingsPlayer { get { return mDirs[7].Int; } set { mDirs[7].Set(value); } }
			public static int MaxAsteroidNeighbourDist { get { return mDirs[8].Int; } set { mDirs[8].Set(value); } }
			
			public static float GreysProbability { get { return mDirs[9].Float; } set { mDirs[9].Set(value); } }
			public static int GreysMin { get { return mDirs[10].Int; } set { mDirs[10].Set(value); } }
			public static int GreysMax { get { return mDirs[11].Int; } set { mDirs[11].Set(value); } }


			/// <summary>
			/// Binds slots 0 to 11 in index order. The first nine keys are upper case, while the
			/// three greys keys are mixed case.
			/// </summary>
			public static void Register()
			{
				string dirname = "game";
				mDirIndex = Game.Vada.GetDirIndex(dirname);
				VarDir dir = Game.Vada[mDirIndex];
				// Replaces dir with the result of GetDir("game"), so the keys below are looked up
				// on that result rather than on the VarDir found through mDirIndex.
				dir = Game.Vada.GetDir("game");
				mDirs[0] = dir["ENEMYFACTIONSMIN"]; mDirs[0].Set(3);
				mDirs[1] = dir["ENEMYFACTIONSMAX"]; mDirs[1].Set(6);
				mDirs[2] = dir["BELTRADIUS"]; mDirs[2].Set(7000);
				mDirs[3] = dir["BELTWIDTH"]; mDirs[3].Set(600);
				// Defaults of 52 asteroids, spaced at least 2000 apart, on a belt of radius 7000
				// and width 600. The neighbour distance on the next lines is 6000.
				mDirs[4] = dir["ASTEROIDS"]; mDirs[4].Set(52);
				mDirs[5] = dir["MINASTEROIDSEPARATION"]; mDirs[5].Set(2000);
				mDirs[6] = dir["STARTINGSEEDLINGS"]; mDirs[6].Set(10);
				// The player starts with 20 seedlings by default, against 10 in STARTINGSEEDLINGS.
				mDirs[7] = dir["STARTINGSEEDLINGSPLAYER"]; mDirs[7].Set(20);
				mDirs[8] = dir["MAXASTEROIDNEIGHBOURDIST"]; mDirs[8].Set(6000);
				// The greys probability defaults to 0.2, with a min of 5 and a max of 30.
				mDirs[9] = dir["GreysProbability"]; mDirs[9].Set(0.2f);
				mDirs[10] = dir["GreysMin"]; mDirs[10].Set(5);
				mDirs[11] = dir["GreysMax"]; mDirs[11].Set(30);
			}

			private static int mDirIndex = -1;
			/// <summary>
			/// Length 20. The highest index Register binds is 11.
			/// </summary>
			private static VarDir[] mDirs = new VarDir[20];
		};
	}
}
