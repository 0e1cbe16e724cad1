/*
 * Runs one level of the game. The constructor loads level data and its Lua script, builds
 * factions, team colours, entity pools and the asteroid field, connects the asteroid graph, and
 * then runs a short warm-up before play begins. Each frame, Update resumes the script coroutine,
 * checks dark-mode win and lose, handles dialog and pause input, and calls GameUpdate to advance
 * empires, the network and every pool. Render draws the world through the camera and quad tree,
 * then draws screen-space overlays. Many public methods are bound to Lua names so level scripts
 * can query and steer the game, and Shutdown removes the UI windows and releases the pools.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Tao.OpenGl;
using SdlDotNet.Core;
using SdlDotNet.Audio;
using SdlDotNet.Input;
using SdlDotNet.Graphics;

using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.Core;
using Jalromex.UI;
using Jalromex.Debugging;

using Eufloria.Levels;

namespace Eufloria
{
	class ColonyGame
	{
		/// <summary>
		/// Level type and index choose which embedded level data and script the constructor loads;
		/// Save writes them and Load reads them back.
		/// </summary>
		private Game.LevelType mLevelType = Game.LevelType.Campaign;
		private int mLevelIndex = 0;

		/// <summary>
		/// Set by Quit or by the dark-mode end dialog; Update reports the level as over only once
		/// this is set and the fader has finished.
		/// </summary>
		private bool mQuit;
		/// <summary>
		/// Result reported alongside mQuit; Quit and the dark-mode checks in Update overwrite it.
		/// </summary>
		public bool Win;

		/// <summary>
		/// Faction count including neutral faction 0 and player faction 1. CreateFactions replaces
		/// the default with the number of rows in the team palette, and every faction loop in this
		/// class stays below it.
		/// </summary>
		public static int NumFactions = 3;
		/// <summary>
		/// Bitmask with one bit per faction, where bit n stands for faction n. The constructor
		/// resets it to bit 1 only, value 2, so faction 1 starts set and the rest start cleared.
		/// </summary>
		public static int RenderingMask = (1 << 1);

		/// <summary>
		/// Asteroids are indexed by pool position, which differs from their ID; GetAsteroid
		/// searches by ID.
		/// </summary>
		private Pool<Asteroid> mAsteroids;
		public AsteroidNetwork Network;

		/// <summary>
		/// Width of a square play area centred on the origin, computed near the end of the
		/// constructor; ConstrainToWorld clamps positions to half of it on each side.
		/// </summary>
		private float mPlayAreaSize = 0;

		/// <summary>
		/// Round-robin index of the single asteroid whose CheckSeedlings runs in the current frame.
		/// </summary>
		public int AsteroidTicker = 0;
		private bool mInitialised = false;

		private Pool<Particle> mParticles;
		private Pool<Explosion> mExplosions;
		private Pool<Missile> mMissiles;
		private Pool<Grass> mGrass;
		private Pool<Flower> mFlowers;
		private Pool<Mine> mMines;

		/// <summary>
		/// Accumulated game time in seconds after frame clamping and time skip; exposed as Time and
		/// to Lua as GetGameTime.
		/// </summary>
		private double mTimeCount = 0;

		private Pool<Agent> mAgentPool;
		private Camera mCamera;
		/// <summary>
		/// Created only after the asteroid field is final, so its existence also marks the end of
		/// level setup for ConstrainToWorld.
		/// </summary>
		private QuadTree mQuadTree;

		public double ParseTime = 0;
		public double AStarParseTime = 0;

		private double RenderTime = 0;
		private double LastRenderTime = 0;
		private double UpdateTime = 0;
		private double LastUpdateTime = 0;

		private GameEntity mSelectedEntity;

		/// <summary>
		/// Debug display level cycled 0, 1, 2 with F12. Level 1 shows text and per-asteroid info,
		/// and level 2 also draws the quad tree.
		/// </summary>
		private int mRenderDebugInfo = 0;

		private SelectionWindow mMenu;
		private Empire[] mEmpires;
		private EnemyAI[] mAIs;
		/// <summary>
		/// Length of mAIs, which is NumFactions minus the human count.
		/// </summary>
		private int mNumAIs;
		/// <summary>
		/// Debug speed multiplier applied to each simulation step, kept between 1 and 30 by the
		/// plus and minus keys.
		/// </summary>
		private int mTimeSkip = 1;
		private bool mLimitCamera = true;
		/// <summary>
		/// 1 in normal play and 0 in demo mode, where every faction is run by an AI.
		/// </summary>
		private int mNumHumans = 1;

		/// <summary>
		/// Team palette image, loaded by the first colour call and kept for all later games. Each
		/// row is one team, and columns 0 to 4 hold its shades.
		/// </summary>
		private static SdlDotNet.Graphics.Surface mFactionPalette = null;
		/// <summary>
		/// Indexed [faction, shade]. It has one more row than the palette because faction 0 gets
		/// its own fixed row and palette rows are dealt to factions from 1 upward.
		/// </summary>
		private static ColorF[,] mFactionColours = null;

		private bool mPaused = false;
		private PauseMenuNew mPauseMenuNew = null;

		public int FightSoundTimer = 0;

		private int mFrameCounter = 0;

		/// <summary>
		/// Cleared by any CreateAsteroidRing call, so a level or script that builds its own ring
		/// stops SetUpAsteroids from adding the default belt.
		/// </summary>
		private bool mCreateDefaultRing = true;
		/// <summary>
		/// Set when SetUpAsteroids adds the default belt; the spreading passes then push moveable
		/// asteroids back out to the belt radius.
		/// </summary>
		private bool mXMLGeneratedRing = false;

		/// <summary>
		/// True when a level script was run; Update resumes the coroutine co only when this is set.
		/// </summary>
		private bool mUsingLua = false;

		private DebugWindow mDebugWindow = null;
		/// <summary>
		/// The general dialog pauses the game while open, and Update closes it on any result or
		/// Escape. Script messages use mLuaDialog instead, which only GetDialogActive and
		/// TryTogglePause consult.
		/// </summary>
		private Dialog mGeneralDialog = null;
		private Dialog mLuaDialog = null;

		private AsteroidToolTip mAsteroidToolTip = null;

		private Level mCurrentLevel;

		internal Game.LevelType LevelType { get { return mLevelType; } set { mLevelType = value; } }
		public int LevelIndex { get { return mLevelIndex; } set { mLevelIndex = value; } }

		private bool mDemoMode;

		private bool mOverlayAsteroidTooltips = false;

		/// <summary>
		/// In dark mode a quit request takes effect only while the pause menu is showing; in every
		/// other mode it always applies. The fade-out starts only on the first accepted call, but
		/// later calls still overwrite Win.
		/// </summary>
		public void Quit(bool win)
		{
			bool tryQuit = false;
			if (LevelType == Game.LevelType.DarkMode)
			{
				if (!PauseMenu.Hidden)
				{
					tryQuit = true;
				}
			}
			else
			{
				tryQuit = true;
			}

			if (tryQuit)
			{
				if (!mQuit)
				{
					Game.Instance.Fader.FadeOut(1);
				}
				mQuit = true;
				Win = win;
			}
		}

		public Pool<Asteroid> Asteroids { get { return mAsteroids; } }
		private int mNumAsteroids { get { return mAsteroids.Count; } }

		/// <summary>
		/// Clamps each axis to plus or minus half the play area; for example, with a size of 6000
		/// an X of 3500 becomes 3000. Nothing is clamped until the quad tree exists, so positions
		/// set during level setup and asteroid spreading are left alone.
		/// </summary>
		public void ConstrainToWorld(ref Vector3f position)
		{
			if (mQuadTree != null)
			{
				if (position.X < -mPlayAreaSize / 2)
				{
					position.X = -mPlayAreaSize / 2;
				}
				if (position.X > mPlayAreaSize / 2)
				{
					position.X = mPlayAreaSize / 2;
				}
				if (position.Y < -mPlayAreaSize / 2)
				{
					position.Y = -mPlayAreaSize / 2;
				}
				if (position.Y > mPlayAreaSize / 2)
				{
					position.Y = mPlayAreaSize / 2;
				}
			}
		}

		public bool Initialised
		{
			get
			{
				return mInitialised;
			}
		}


		public Pool<Explosion> Explosions
		{
			get
			{
				return mExplosions;
			}
			set
			{
				mExplosions = value;
			}
		}

		public Pool<Missile> Missiles
		{
			get
			{
				return mMissiles;
			}
			set
			{
				mMissiles = value;
			}
		}

		public Pool<Grass> Grass
		{
			get
			{
				return mGrass;
			}
			set
			{
				mGrass = value;
			}
		}

		/// <summary>
		/// Clears the faction's bit; with the starting mask 2, MaskFaction(1) gives 0.
		/// UnmaskFaction sets the bit again, and both change the static mask shared by all games.
		/// </summary>
		public static void MaskFaction(int faction)
		{
			RenderingMask &= ~(1 << faction);
		}

		public static void UnmaskFaction(int faction)
		{
			RenderingMask |= (1 << faction);
		}

		public double Time
		{
			get
			{
				return mTimeCount;
			}
		}

		internal Pool<Agent> Seedlings
		{
			get
			{
				return mAgentPool;
			}
			set
			{
				mAgentPool = value;
			}
		}

		public Camera Camera
		{
			get
			{
				return mCamera;
			}
		}

		public bool LimitCamera
		{
			get
			{
				return mLimitCamera;
			}
			set
			{
				mLimitCamera = value;
			}
		}

		internal QuadTree QuadTree
		{
			get
			{
				return mQuadTree;
			}
		}

		public GameEntity SelectedEntity
		{
			get
			{
				return mSelectedEntity;
			}
		}

		public int DebugInfo
		{
			get
			{
				return mRenderDebugInfo;
			}
		}

		public SelectionWindow InfoBox
		{
			get
			{
				return mMenu;
			}
		}

		/// <summary>
		/// Searches by owning faction rather than by index. In normal play the AI for faction n of
		/// 2 or more sits at mAIs[n-1], and faction 0's AI sits at mAIs[0]. Returns null for a
		/// faction with no AI, such as the player's in normal play.
		/// </summary>
		public EnemyAI GetAI(int faction)
		{
			for (int i = 0; i < mAIs.Length; i++)
			{
				if (mAIs[i].Owner == faction)
				{
					return mAIs[i];
				}
			}
			return null;
		}

		public PauseMenuNew PauseMenu { get { return mPauseMenuNew; } }
		/// <summary>
		/// Alpha 200 out of 255 gives colours that are slightly translucent.
		/// </summary>
		private ColorF MakeColorF(int r, int g, int b)
		{
			return new ColorF(System.Drawing.Color.FromArgb(200, r, g, b));
		}

		public ColonyGame(Game.LevelType levelType, int levelIndex, string levelFileName, bool demoMode)
		{
			// Fixed bit!
			byte[] fileBytes = null;
			byte[] levelBytes = null;

			mLevelIndex = levelIndex;
			mLevelType = levelType;

			Win = false;
			// Random starting offset among the loaded satellite loop sounds, exposed through
			// SatelliteLoopOffset.
			mSatelliteLoopOffset = Game.GameRandom.Next(Game.Instance.SatelliteLoops.NumLoadedSounds);

			// Entities reach the running game through this static, so it is set before any pool,
			// asteroid or seedling is created below.
			GameEntity.CGame = this;

			ColonyGame.RenderingMask = (1 << 1);
			Game.Instance.Fader.FadeIn(2);
			// Fixed bit over.

			mDemoMode = demoMode;

			mCurrentLevel = new Level();
			// An index of -1 means a level loaded from levelFileName plus ".level". Other indices
			// look up embedded level data, and only the indices listed have any; the rest skip
			// LoadLevel and leave the Level empty.
			if (levelIndex != -1)
			{
				if (levelType == Game.LevelType.Arena)
				{
					switch (levelIndex)
					{
						case 1:
							fileBytes = Levels2.Level_Arena_1l;
							break;
						case 3:
							fileBytes = Levels2.Level_Arena_3l;
							break;
						case 4:
							fileBytes = Levels2.Level_Arena_4l;
							break;
						case 5:
							fileBytes = Levels2.Level_Arena_5l;
							break;
						case 6:
							fileBytes = Levels2.Level_Arena_6l;
							break;
						case 7:
							fileBytes = Levels2.Level_Arena_7l;
							break;
						case 8:
							fileBytes = Levels2.Level_Arena_8l;
							break;
					}
				}
				else
				{
					switch (levelIndex)
					{
						case 2:
							fileBytes = Levels2.Level_02l;
							break;
						case 3:
							fileBytes = Levels2.Level_03l;
							break;
						case 10:
							fileBytes = Levels2.Level_10l;
							break;
						case 12:
							fileBytes = Levels2.Level_12l;
							break;
						case 13:
							fileBytes = Levels2.Level_13l;
							break;
						case 16:
							fileBytes = Levels2.Level_16l;
							break;
						case 18:
							fileBytes = Levels2.Level_18l;
							break;
						case 19:
							fileBytes = Levels2.Level_19l;
							break;
						case 20:
							fileBytes = Levels2.Level_20l;
							break;
						case 21:
							fileBytes = Levels2.Level_21l;
							break;
						case 22:
							fileBytes = Levels2.Level_22l;
							break;
						case 23:
							fileBytes = Levels2.Level_23l;
							break;
						case 25:
							fileBytes = Levels2.Level_25l;
							break;
					}
				}
				if (fileBytes != null)
				{
					mCurrentLevel.LoadLevel(fileBytes);
				}
			}
			else
			{
				mCurrentLevel.LoadLevel(levelFileName + ".level");
			}
			Game.Instance.ColonyGame = this;

			// A value of 1 selects the fixed blue player and red enemy scheme; any other value
			// deals palette rows to factions in random order.
			if (Globals.P.AccessibleColours == 1)
			{
				// Colorblind
				SetAccessibleTeamColours();
			}
			else
			{
				// default
				RandomiseTeamColours();
			}

			// Must follow the colour setup, because CreateFactions takes NumFactions from the
			// palette that the colour methods load.
			CreateFactions(demoMode);

			mCamera = new Camera(this);
			// Pool capacities cap how many of each entity can exist at once; Particle, GetFlower
			// and GetMine check Get for a null result.
			mAsteroids = new Pool<Asteroid>(500);
			mAgentPool = new Pool<Agent>(4000);
			Network = new AsteroidNetwork(this);

			mParticles = new Pool<Particle>(4000);
			mExplosions = new Pool<Explosion>(500);
			mMissiles = new Pool<Missile>(500);
			mGrass = new Pool<Grass>(4000);
			mFlowers = new Pool<Flower>(200);
			mMines = new Pool<Mine>(200);

			SelectionWindow.ResetButtons();

			// reset LUA functions
			Game.Instance.Lua.DoString("OnAsteroidTaken = nil");
			Game.Instance.Lua.DoString("OnAsteroidRevealed = nil");
			Game.Instance.Lua.DoString("LevelSetup = nil");
			Game.Instance.Lua.DoString("LevelLogic = nil");
			Game.Instance.Lua.DoString("LevelDraw = nil");
			Game.Instance.Lua.DoString("ScreenDraw = nil");
			Game.Instance.Lua.DoString("OnAsteroidSelected = nil OnAsteroidClicked = nil OnMouseLeftClicked = nil OnMouseRightClicked = nil OnMouseLeftDown = nil OnMouseLeftUp = nil OnMouseRightDown = nil OnMouseRightUp = nil OnMouseLeftDownScreen = nil OnMouseLeftUpScreen = nil OnMouseRightDownScreen = nil OnMouseRightUpScreen = nil");
			// Must come after the reset and before any script runs, because the scripts below
			// execute immediately and may call these functions.
			RegisterLuaFunctions();

			// Custom levels take their script from a ".lua" file beside the level file; if that
			// file is absent, no coroutine is created and mUsingLua stays false.
			if (levelType == Game.LevelType.Custom)
			{
				string luaFile = levelFileName + ".lua";
				if (File.Exists(luaFile))
				{
					mUsingLua = true;
					// Runs the script, calls its LevelSetup, then wraps LevelLogic in the
					// coroutine co that Update resumes each frame. Errors are printed to the
					// console and rethrown, so construction fails.
					try
					{
						Game.Instance.Lua.DoFile(luaFile);
						Game.Instance.Lua.DoString("LevelSetup()");
						Game.Instance.Lua.DoString("co = coroutine.create(LevelLogic)");
					}
					catch (Exception ex)
					{
						Game.Console.Output(ex.Message);
						throw;
					}
				}
			}
			else
			{
				// Built-in levels carry their script as embedded bytes. ClassicSettings 0 picks
				// the Levels2 tables; any other value picks the Eufloria.Levels.Levels tables.
				if (levelType == Game.LevelType.Arena)
				{
					if (Globals.P.ClassicSettings == 0)
					{
						switch (levelIndex)
						{
							case 1:
								levelBytes = Levels2.Level_Arena_1;
								break;
							case 2:
								levelBytes = Levels2.Level_Arena_2;
								break;
							case 3:
								levelBytes = Levels2.Level_Arena_3;
								break;
							case 4:
								levelBytes = Levels2.Level_Arena_4;
								break;
							case 5:
								levelBytes = Levels2.Level_Arena_5;
								break;
							case 6:
								levelBytes = Levels2.Level_Arena_6;
								break;
							case 7:
								levelBytes = Levels2.Level_Arena_7;
								break;
							case 8:
								levelBytes = Levels2.Level_Arena_8;
								break;
						}
					}
					else
					{
						switch (levelIndex)
						{
							case 1:
								levelBytes = Eufloria.Levels.Levels.Level_Arena_1;
								break;
							case 2:
								levelBytes = Eufloria.Levels.Levels.Level_Arena_2;
								break;
							case 3:
								levelBytes = Eufloria.Levels.Levels.Level_Arena_3;
								break;
							case 4:
								levelBytes = Eufloria.Levels.Levels.Level_Arena_4;
								break;
							case 5:
								levelBytes = Eufloria.Levels.Levels.Level_Arena_5;
								break;
							case 6:
								levelBytes = Eufloria.Levels.Levels.Level_Arena_6;
								break;
							case 7:
								levelBytes = Eufloria.Levels.Levels.Level_Arena_7;
								break;
							case 8:
								levelBytes = Eufloria.Levels.Levels.Level_Arena_8;
								break;
						}
					}
				}
				else
				{
					if (Globals.P.ClassicSettings == 0)
					{
						switch (levelIndex)
						{
							case 1:
								levelBytes = Levels2.Level_01;
								break;
							case 2:
								levelBytes = Levels2.Level_02;
								break;
							case 3:
								levelBytes = Levels2.Level_03;
								break;
							case 4:
								levelBytes = Levels2.Level_04;
								break;
							case 5:
								levelBytes = Levels2.Level_05;
								break;
							case 6:
								levelBytes = Levels2.Level_06;
								break;
							case 7:
								levelBytes = Levels2.Level_07;
								break;
							case 8:
								levelBytes = Levels2.Level_08;
								break;
							case 9:
								levelBytes = Levels2.Level_09;
								break;
							case 10:
								levelBytes = Levels2.Level_10;
								break;
							case 11:
								levelBytes = Levels2.Level_11;
								break;
							case 12:
								levelBytes = Levels2.Level_12;
								break;
							case 13:
								levelBytes = Levels2.Level_13;
								break;
							case 14:
								levelBytes = Levels2.Level_14;
								break;
							case 15:
								levelBytes = Levels2.Level_15;
								break;
							case 16:
								levelBytes = Levels2.Level_16;
								break;
							case 17:
								levelBytes = Levels2.Level_17;
								break;
							case 18:
								levelBytes = Levels2.Level_18;
								break;
							case 19:
								levelBytes = Levels2.Level_19;
								break;
							case 20:
								levelBytes = Levels2.Level_20;
								break;
							case 21:
								levelBytes = Levels2.Level_21;
								break;
							case 22:
								levelBytes = Levels2.Level_22;
								break;
							case 23:
								levelBytes = Levels2.Level_23;
								break;
							case 24:
								levelBytes = Levels2.Level_24;
								break;
							case 25:
								levelBytes = Levels2.Level_25;
								break;
						}
					}
					else
					{
						switch (levelIndex)
						{
							case 1:
								levelBytes = Eufloria.Levels.Levels.Level_01;
								break;
							case 2:
								levelBytes = Eufloria.Levels.Levels.Level_02;
								break;
							case 3:
								levelBytes = Eufloria.Levels.Levels.Level_03;
								break;
							case 4:
								levelBytes = Eufloria.Levels.Levels.Level_04;
								break;
							case 5:
								levelBytes = Eufloria.Levels.Levels.Level_05;
								break;
							case 6:
								levelBytes = Eufloria.Levels.Levels.Level_06;
								break;
							case 7:
								levelBytes = Eufloria.Levels.Levels.Level_07;
								break;
							case 8:
								levelBytes = Eufloria.Levels.Levels.Level_08;
								break;
							case 9:
								levelBytes = Eufloria.Levels.Levels.Level_09;
								break;
							case 10:
								levelBytes = Eufloria.Levels.Levels.Level_10;
								break;
							case 11:
								levelBytes = Eufloria.Levels.Levels.Level_11;
								break;
							case 12:
								levelBytes = Eufloria.Levels.Levels.Level_12;
								break;
							case 13:
								levelBytes = Eufloria.Levels.Levels.Level_13;
								break;
							case 14:
								levelBytes = Eufloria.Levels.Levels.Level_14;
								break;
							case 15:
								levelBytes = Eufloria.Levels.Levels.Level_15;
								break;
							case 16:
								levelBytes = Eufloria.Levels.Levels.Level_16;
								break;
							case 17:
								levelBytes = Eufloria.Levels.Levels.Level_17;
								break;
							case 18:
								levelBytes = Eufloria.Levels.Levels.Level_18;
								break;
							case 19:
								levelBytes = Eufloria.Levels.Levels.Level_19;
								break;
							case 20:
								levelBytes = Eufloria.Levels.Levels.Level_20;
								break;
							case 21:
								levelBytes = Eufloria.Levels.Levels.Level_21;
								break;
							case 22:
								levelBytes = Eufloria.Levels.Levels.Level_22;
								break;
							case 23:
								levelBytes = Eufloria.Levels.Levels.Level_23;
								break;
							case 24:
								levelBytes = Eufloria.Levels.Levels.Level_24;
								break;
							case 25:
								levelBytes = Eufloria.Levels.Levels.Level_25;
								break;
						}
					}
				}
				mUsingLua = true;
				try
				{
					// Decodes the bytes as ASCII into a buffer of equal length, one char per byte.
					// The script runs only when the decoder reports the whole input consumed.
					Decoder dec = Encoding.ASCII.GetDecoder();
					char[] chars = new char[levelBytes.Length];
					int charsUsed;
					int bytesUsed;
					bool completed;
					dec.Convert(levelBytes, 0, levelBytes.Length, chars, 0, levelBytes.Length, true, out charsUsed, out bytesUsed, out completed);

					if (completed)
					{
						Game.Instance.Lua.DoString(new string(chars));
						Game.Instance.Lua.DoString("LevelSetup()");
						Game.Instance.Lua.DoString("co = coroutine.create(LevelLogic)");
					}
				}
				catch (Exception ex)
				{
					Game.Console.Output(ex.Message);
					throw;
				}
			}

			// Picks an enemy faction count between the two globals, inclusive at both ends because
			// Next excludes its upper bound. For example, min 1 and max 3 yields 1, 2 or 3, which
			// activates factions starting at 2; ActivateFaction ignores any past NumFactions.
			int minEnemyFactions = Globals.G.EnemyFactionsMin;
			int maxEnemyFactions = Globals.G.EnemyFactionsMax;
			int enemyFactions = Game.LevelRandom.Next(minEnemyFactions, maxEnemyFactions + 1);
			for (int i = 0; i < enemyFactions; i++)
			{
				ActivateFaction(i + 2);
			}

			for (int i = 0; i < mNumAIs; i++)
			{
				// Every AI, including faction 0's, starts with the global grace timer, replacing
				// the 15 that CreateFactions gave faction 1's AI in demo mode.
				mAIs[i].GraceTimer = Globals.AI.GraceTimer;
			}

			// Raises the shared MinSendDistance setting to at least MinAsteroidSeparation.
			Globals.Asteroids.MinSendDistance = Math.Max(Globals.Asteroids.MinSendDistance, Globals.G.MinAsteroidSeparation);

			// Level content is created before SetUpAsteroids, so the default belt only fills the
			// count left over by asteroids the level already made.
			mCurrentLevel.Create();

			SetUpAsteroids();
			// Refreshes each empire's asteroid lists so the OwnedAsteroids check below sees
			// ownership assigned by the level or script.
			Empire.UpdateAsteroidLists(mEmpires);

			// Unless the level or script placed the camera, it centres on the first asteroid.
			// Camera positions are stored negated, hence the multiplication by -1.
			if (!mCamera.InitialPositionGiven)
			{
				mCamera.Position = mCamera.Target = mAsteroids[0].Position * -1;
			}

			// Each non-neutral faction that is still active but owns no asteroid gets one random
			// empty asteroid with a Dyson structure, revealed to it and stocked with starting
			// seedlings. The player's home is also activated with all attributes at 0.5, and the
			// camera jumps there. Factions the level already placed are left as they are.
			for (int empire = 1; empire < NumFactions; empire++)
			{
				if (mEmpires[empire].Defeated == false)
				{
					int startingSeedlings;
					if (empire == 1)
					{
						startingSeedlings = Globals.G.StartingSeedlingsPlayer;
					}
					else
					{
						startingSeedlings = Globals.G.StartingSeedlings;
					}

					bool commandCentreExists = mEmpires[empire].OwnedAsteroids.Count > 0;

					if (!commandCentreExists)
					{
						int numAsteroids = 1;
						for (int i = 0; i < numAsteroids; i++)
						{
							Asteroid a = GetRandomEmptyAsteroid();
							if (a != null)
							{
								a.Owner = empire;
								if (empire == 1 && i == 0)
								{
									a.Activate(new Attributes(0.5f, 0.5f, 0.5f));
									mCamera.Position = mCamera.Target = a.Position * -1;
								}
								a.AddStructure(StructureType.Dyson, empire, true);
								a.Reveal(empire);
								a.AddSeedlings(startingSeedlings);
							}
						}
					}
				}
			}

			// Neutral asteroids are revealed to faction 0.
			for (int asteroidIndex = 0; asteroidIndex < mNumAsteroids; asteroidIndex++)
			{
				if (mAsteroids[asteroidIndex].Owner == 0)
				{
					mAsteroids[asteroidIndex].Reveal(0);
				}
			}

			// Each neutral asteroid with no faction-0 seedlings has a GreysProbability chance of
			// receiving Next(GreysMin, GreysMax) of them, with the max excluded. Each is set at a
			// random angle 50 units beyond the asteroid's radius; a radius of 100 places them 150
			// from its centre.
			for (int asteroidIndex = 0; asteroidIndex < mNumAsteroids; asteroidIndex++)
			{
				if (mAsteroids[asteroidIndex].Owner == 0)
				{
					if (mAsteroids[asteroidIndex].GetNumSeedlings(0) == 0)
					{
						if (Game.LevelRandom.NextDouble() < Globals.G.GreysProbability)
						{
							int numGreys = Game.LevelRandom.Next(Globals.G.GreysMin, Globals.G.GreysMax);
							for (int i = 0; i < numGreys; i++)
							{
								Agent seedling = GetSeedling(mAsteroids[asteroidIndex].Attribs);
								if (seedling != null)
								{
									Vector3f offs = mAsteroids[asteroidIndex].Position;
									float theta = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
									float r = mAsteroids[asteroidIndex].Radius + 50;
									offs.X += (float)Math.Sin(theta) * r;
									offs.Y += (float)Math.Cos(theta) * r;
									seedling.Activate(mAsteroids[asteroidIndex], 0);
									seedling.Position = offs;
								}
							}
						}
					}
				}
			}

			// Joins any disconnected groups of asteroids, then recomputes neighbours for all of
			// them so the send distances it widened take effect.
			FixNodemapIslands();
			FindAsteroidNeighbours();

			// Builds a bounding box of asteroid centres padded by five times the maximum radius.
			// The starting values lie past any expected coordinate, so the first asteroid replaces
			// them.
			float minPosX = 111111;
			float maxPosX = -111111;
			float minPosY = 111111;
			float maxPosY = -111111;
			foreach (Asteroid a in mAsteroids.Actives)
			{
				minPosX = Math.Min(minPosX, a.Position.X - Globals.Asteroids.MaxRadius * 5);
				maxPosX = Math.Max(maxPosX, a.Position.X + Globals.Asteroids.MaxRadius * 5);
				minPosY = Math.Min(minPosY, a.Position.Y - Globals.Asteroids.MaxRadius * 5);
				maxPosY = Math.Max(maxPosY, a.Position.Y + Globals.Asteroids.MaxRadius * 5);
			}

			// Uses twice the largest absolute extent so the square is centred on the origin and
			// still covers the box. For example, padded X from -3000 to 2000 and Y from -1000 to
			// 1500 gives 6000.
			mPlayAreaSize = Math.Max(Math.Max(Math.Abs(maxPosX), Math.Abs(minPosX)), Math.Max(Math.Abs(maxPosY), Math.Abs(minPosY))) * 2;

			// Doubles from 2 up to the first power of two that reaches the play area; 6000 becomes
			// 8192. The tree is centred on the box centre, not the origin, so a centre of (-500,
			// 250) puts its corner at (-4596, -3846).
			int worldSize = 2;
			while (worldSize < mPlayAreaSize)
			{
				worldSize *= 2;
			}

			int centreX = (int)(minPosX + (float)((maxPosX - minPosX) / 2));
			int centreY = (int)(minPosY + (float)((maxPosY - minPosY) / 2));

			mQuadTree = new QuadTree(null, worldSize, new Vector2i(centreX - worldSize / 2, centreY - worldSize / 2));

			mPauseMenuNew = new PauseMenuNew();
			Game.UI.AddWindow(mPauseMenuNew);

			mDebugWindow = new DebugWindow(Game.UI, null, new System.Drawing.Rectangle(0, 0, 450, 250));
			mDebugWindow.Hide();
			Game.UI.AddWindow(mDebugWindow);

			mMenu = new SelectionWindow(Game.UI, null, new System.Drawing.Rectangle(0, 0, 400, 64));
			Game.UI.AddWindow(mMenu);

			// One menu update with a small step before the first frame.
			mMenu.Update(0.01f);

			mAsteroidToolTip = new AsteroidToolTip();
			mAsteroidToolTip.Hide();
			Game.UI.AddWindow(mAsteroidToolTip);
			mAsteroidToolTip.CursorTooltip = true;

			// Dark mode changes shared AI, flower and grey settings after the AIs exist, so
			// ApplyDarkModeSettings also pushes the new values into each AI.
			if (mLevelType == Game.LevelType.DarkMode)
			{
				ApplyDarkModeSettings();
			}

			Game.UI.Update(Game.Keys, Game.Mouse);


			// Runs 40 frames of 0.016 seconds with rendering, treating input as taken so the
			// selection menu is skipped. The level therefore starts with about 0.64 seconds of
			// game time already run.
			for (int i = 0; i < 40; i++)
			{
				this.GameUpdate(0.016f, true);
				Render();
			}

			// GameUpdate cleared this flag during the warm-up; setting it again makes NeverUpdated
			// read true until the first unpaused frame of Update.
			mNeverUpdated = true;
			mInitialised = true;

			EufloriaMusicPlayer.Instance.PlayRandomGameTune();
		}

		/// <summary>
		/// Overwrites shared Globals values and has each AI reread them before setting its own
		/// expand chance. Grey probability becomes 0.1 plus 1.1 times the old value, so 0.2 becomes
		/// 0.32. Grey min and max are scaled by 1.2 and truncated, so 5 becomes 6.
		/// </summary>
		private void ApplyDarkModeSettings()
		{
			Globals.Flowers.Available = 1;
			Globals.Structures.FlowerProbability += 0.15f;
			Globals.AI.GreedyExpansion = 0.42f;
			Globals.AI.MinAttackTime = 8;
			Globals.AI.MaxAttackTime = 20;
			Globals.AI.MinFlowerTime = 2;
			Globals.AI.MaxFlowerTime = 4;
			Globals.AI.MinGatherTime = 8;
			Globals.AI.MaxGatherTime = 15;
			Globals.AI.MinScoutTime = 2;
			Globals.AI.MaxScoutTime = 5;
			Globals.AI.GraceTimer = 10;
			Globals.AI.ExpandBlind = 0.02f;
			Globals.AI.MinPlantTime = 1;
			Globals.AI.MaxPlantTime = 3;
			Globals.AI.BattleSavvy = 0.75f;

			for (int ai = 0; ai < mNumAIs; ai++)
			{
				mAIs[ai].ReadGlobals();
				mAIs[ai].RandomiseExpandToValuableChance = 0.3f;
			}

			Globals.G.GreysProbability = 0.1f + Globals.G.GreysProbability * 1.1f;
			Globals.G.GreysMin = (int)(Globals.G.GreysMin * 1.2f);
			Globals.G.GreysMax = (int)(Globals.G.GreysMax * 1.2f);
		}

		/// <summary>
		/// For every ordered pair of active asteroids it steps the network once and asks for a
		/// path. While there is none, it gathers the island reachable from the origin, widens the
		/// send distance of the island member nearest the target by 250, recomputes that member's
		/// neighbours, and asks again. Cost grows with the square of the asteroid count, and each
		/// pair repeats until the islands join.
		/// </summary>
		private void FixNodemapIslands()
		{
			bool fixIslands = true;
			if (fixIslands)
			{
				foreach (Asteroid origin in mAsteroids.Actives)
				{
					foreach (Asteroid target in mAsteroids.Actives)
					{
						if (target == origin) continue;

						List<Asteroid> path = null;
						while (path == null)
						{
							Network.Update(1);
							path = Network.GetPathNow(origin, target, false, true, 0);
							if (path == null)
							{
								// no path between these planets: make one
								List<Asteroid> island = new List<Asteroid>();
								List<Asteroid> biggerIsland = new List<Asteroid>();
								AddSendableNeighbours(origin, island);
								Asteroid nearest = this.GetNearestAsteroid(target, island);
								nearest.SendDistance += 250;
								nearest.FindNeighbours(mAsteroids.Actives);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first flood fill that adds source, then recursively adds each neighbour source can
		/// send to that is not yet listed. The Contains checks stop cycles; the list is searched
		/// linearly, so large islands cost quadratic time.
		/// </summary>
		private void AddSendableNeighbours(Asteroid source, List<Asteroid> island)
		{
			if (!island.Contains(source))
			{
				island.Add(source);
			}
			foreach (Asteroid a in source.Neighbours)
			{
				if (!island.Contains(a))
				{
					if (source.CanSendTo(a))
					{
						island.Add(a);
						AddSendableNeighbours(a, island);
					}
				}
			}
		}

		/// <summary>
		/// The nearest == null test makes the first member count even beyond the 100000 starting
		/// distance, so a non-empty island never yields null. The island always holds its origin.
		/// </summary>
		private Asteroid GetNearestAsteroid(Asteroid target, List<Asteroid> island)
		{
			float dist = 100000f;
			float minDist = dist;
			Asteroid nearest = null;
			foreach (Asteroid a in island)
			{
				Vector3f dirVect = target.Position - a.Position;
				dist = dirVect.Length;
				if (dist < minDist || nearest == null)
				{
					minDist = dist;
					nearest = a;
				}
			}
			return nearest;
		}

		/// <summary>
		/// Counts enemy factions, index 2 and up, that are not marked defeated.
		/// </summary>
		public int GetNumActiveEnemyAIs()
		{
			int numActiveAIs = 0;
			for (int f = 2; f < NumFactions; f++)
			{
				if (mEmpires[f].Defeated == false)
				{
					numActiveAIs++;
				}
			}
			return numActiveAIs;
		}

		public int GetNumFactions()
		{
			return ColonyGame.NumFactions;
		}

		/// <summary>
		/// Binds each Lua name to the public method found by its C# name through reflection, some
		/// under different names: GetGameTime maps to GameTime, AddAsteroidRing to
		/// CreateAsteroidRing, and Pause to PauseLua. Renaming one of these methods or making it
		/// non-public breaks the lookup, and adding an overload makes GetMethod throw for an
		/// ambiguous match.
		/// </summary>
		private void RegisterLuaFunctions()
		{
			Game.Instance.Lua.RegisterFunction("GameRunning", this, this.GetType().GetMethod("GameRunning"));
			Game.Instance.Lua.RegisterFunction("RemoveAsteroid", this, this.GetType().GetMethod("RemoveAsteroid"));
			Game.Instance.Lua.RegisterFunction("AddAsteroid", this, this.GetType().GetMethod("AddAsteroid"));
			Game.Instance.Lua.RegisterFunction("AddAsteroidWithAttribs", this, this.GetType().GetMethod("AddAsteroidWithAttribs"));
			Game.Instance.Lua.RegisterFunction("GetAsteroid", this, this.GetType().GetMethod("GetAsteroid"));
			Game.Instance.Lua.RegisterFunction("GetRandomAsteroid", this, this.GetType().GetMethod("GetRandomAsteroid"));
			Game.Instance.Lua.RegisterFunction("GetRandomRangeAsteroid", this, this.GetType().GetMethod("GetRandomRangeAsteroid"));
			Game.Instance.Lua.RegisterFunction("GetRandomEmptyAsteroid", this, this.GetType().GetMethod("GetRandomEmptyAsteroid"));
			Game.Instance.Lua.RegisterFunction("GetRandomRangeEmptyAsteroid", this, this.GetType().GetMethod("GetRandomRangeEmptyAsteroid"));
			Game.Instance.Lua.RegisterFunction("GetGameTime", this, this.GetType().GetMethod("GameTime"));
			Game.Instance.Lua.RegisterFunction("MessageBox", this, this.GetType().GetMethod("MessageBox"));
			Game.Instance.Lua.RegisterFunction("AddAsteroidRing", this, this.GetType().GetMethod("CreateAsteroidRing"));
			Game.Instance.Lua.RegisterFunction("GetDialogActive", this, this.GetType().GetMethod("GetDialogActive"));
			Game.Instance.Lua.RegisterFunction("Pause", this, this.GetType().GetMethod("PauseLua"));
			Game.Instance.Lua.RegisterFunction("Unpause", this, this.GetType().GetMethod("Unpause"));
			Game.Instance.Lua.RegisterFunction("GetNumInactiveFactions", this, this.GetType().GetMethod("GetNumInactiveFactions"));
			Game.Instance.Lua.RegisterFunction("GetFirstInactiveFactionID", this, this.GetType().GetMethod("GetFirstInactiveFactionID"));
			Game.Instance.Lua.RegisterFunction("GetRandomInactiveFactionID", this, this.GetType().GetMethod("GetRandomInactiveFactionID"));
			Game.Instance.Lua.RegisterFunction("Quit", this, this.GetType().GetMethod("Quit"));
			Game.Instance.Lua.RegisterFunction("GetEmpire", this, this.GetType().GetMethod("GetEmpire"));
			Game.Instance.Lua.RegisterFunction("GetAI", this, this.GetType().GetMethod("GetAI"));
			Game.Instance.Lua.RegisterFunction("SetDysonTreeButtonAvailable", this, this.GetType().GetMethod("SetDysonTreeButtonAvailable"));
			Game.Instance.Lua.RegisterFunction("SetDefenseTreeButtonAvailable", this, this.GetType().GetMethod("SetDefenseTreeButtonAvailable"));
			Game.Instance.Lua.RegisterFunction("SetFlowerDefenseButtonAvailable", this, this.GetType().GetMethod("SetFlowerDefenseButtonAvailable"));
			Game.Instance.Lua.RegisterFunction("SetFlowerSeederButtonAvailable", this, this.GetType().GetMethod("SetFlowerSeederButtonAvailable"));
			Game.Instance.Lua.RegisterFunction("SetTreeInfoAvailable", this, this.GetType().GetMethod("SetTreeInfoAvailable"));
			Game.Instance.Lua.RegisterFunction("SetEnemyInfoAvailable", this, this.GetType().GetMethod("SetEnemyInfoAvailable"));
			Game.Instance.Lua.RegisterFunction("SetCoreInfoAvailable", this, this.GetType().GetMethod("SetCoreInfoAvailable"));
			Game.Instance.Lua.RegisterFunction("SetAttribsInfoAvailable", this, this.GetType().GetMethod("SetAttribsInfoAvailable"));
			Game.Instance.Lua.RegisterFunction("SetCameraPosition", this, this.GetType().GetMethod("SetCameraPosition"));
			Game.Instance.Lua.RegisterFunction("GetCameraX", this, this.GetType().GetMethod("GetCameraX"));
			Game.Instance.Lua.RegisterFunction("GetCameraY", this, this.GetType().GetMethod("GetCameraY"));
			Game.Instance.Lua.RegisterFunction("GetCameraZoom", this, this.GetType().GetMethod("GetCameraZoom"));
			Game.Instance.Lua.RegisterFunction("SetCameraTarget", this, this.GetType().GetMethod("SetCameraTarget"));
			Game.Instance.Lua.RegisterFunction("SetCameraPositionToAsteroidID", this, this.GetType().GetMethod("SetCameraPositionToAsteroidID"));
			Game.Instance.Lua.RegisterFunction("SetCameraTargetToAsteroidID", this, this.GetType().GetMethod("SetCameraTargetToAsteroidID"));
			Game.Instance.Lua.RegisterFunction("SetCameraZoom", this, this.GetType().GetMethod("SetCameraZoom"));
			Game.Instance.Lua.RegisterFunction("SetCameraZoomNow", this, this.GetType().GetMethod("SetCameraZoomNow"));
			Game.Instance.Lua.RegisterFunction("GetNumFactions", this, this.GetType().GetMethod("GetNumFactions"));
			Game.Instance.Lua.RegisterFunction("PlayWinSound", this, this.GetType().GetMethod("PlayWinSound"));
			Game.Instance.Lua.RegisterFunction("PlayLoseSound", this, this.GetType().GetMethod("PlayLoseSound"));
			Game.Instance.Lua.RegisterFunction("GetLODAlpha", this, this.GetType().GetMethod("GetLODAlpha"));
			Game.Instance.Lua.RegisterFunction("GetCameraScale", this, this.GetType().GetMethod("GetCameraScale"));
			Game.Instance.Lua.RegisterFunction("IsOnScreen", this, this.GetType().GetMethod("IsOnScreen"));
			Game.Instance.Lua.RegisterFunction("RevealAll", this, this.GetType().GetMethod("RevealAll"));
			Game.Instance.Lua.RegisterFunction("GetNumAsteroids", this, this.GetType().GetMethod("GetNumAsteroids"));
		}

		/// <summary>
		/// Picks the win sound by level type; any other type plays nothing.
		/// </summary>
		public void PlayWinSound()
		{
			int volume = (int)(Globals.P.SoundEffectVolume);
			switch (mLevelType)
			{
				case Game.LevelType.Campaign:
					Game.Instance.MiscSounds.PlaySound("winstory", volume);
					break;
				case Game.LevelType.DarkMode:
					Game.Instance.MiscSounds.PlaySound("windark", volume);
					break;
				case Game.LevelType.Arena:
					Game.Instance.MiscSounds.PlaySound("winarena", volume);
					break;
				case Game.LevelType.Custom:
					Game.Instance.MiscSounds.PlaySound("win", volume);
					break;
			}
		}

		public void PlayLoseSound()
		{
			int volume = (int)(Globals.P.SoundEffectVolume);
			Game.Instance.MiscSounds.PlaySound("lose", volume);
		}

		/// <summary>
		/// Builds one empire per faction. In normal play the player is a plain Empire at index 1;
		/// mAIs[0] owns faction 0 and mAIs[f] owns faction f+1. With 4 palette rows, mAIs therefore
		/// holds owners 0, 2 and 3, and mEmpires is AI 0, player, AI 2, AI 3. In demo mode there is
		/// no human: mAIs[f] owns faction f, and mEmpires matches mAIs one for one.
		/// </summary>
		public void CreateFactions(bool demoMode)
		{
			if (demoMode)
			{
				mNumHumans = 0;
			}
			else
			{
				mNumHumans = 1;
			}

			// Requires the palette to be loaded already, which one of the colour methods does.
			ColonyGame.NumFactions = ColonyGame.GetNumStaticTeamColours();

			mEmpires = new Empire[ColonyGame.NumFactions];
			mNumAIs = ColonyGame.NumFactions - mNumHumans;
			mAIs = new EnemyAI[mNumAIs];

			for (int f = 0; f < mNumAIs; f++)
			{
				int owner = f + mNumHumans;
				if (f == 0)
				{
					owner = 0;
				}
				mAIs[f] = new EnemyAI(owner, this);
			}

			// Static back-reference for Empire code, set before the player's Empire is
			// constructed.
			Empire.ColonyGame = this;
			mEmpires[0] = mAIs[0];

			if (!demoMode)
			{
				mEmpires[1] = new Empire(1);
				for (int f = 1; f < mNumAIs; f++)
				{
					mEmpires[f + 1] = mAIs[f];
				}
			}
			else
			{
				for (int f = 1; f < mNumAIs; f++)
				{
					mEmpires[f] = mAIs[f];
				}
				// wait for AIs to build ships
				mAIs[1].GraceTimer = 15;
				// The AI playing faction 1 takes the player's home like any active faction.
				mAIs[1].Activate();
			}
		}

		/// <summary>
		/// Gives faction 0 near-black, faction 1 fixed blue shades and every other faction the same
		/// red shades, using only the palette's row count. The rotation over factions mirrors
		/// RandomiseTeamColours, so faction indices 2 to numTeams get filled.
		/// </summary>
		public static void SetAccessibleTeamColours()
		{
			if (mFactionPalette == null)
			{
				mFactionPalette = new SdlDotNet.Graphics.Surface("Resources/teams.png");
			}
			int numTeams = mFactionPalette.Height;

			mFactionColours = new ColorF[numTeams + 1, 5];

			mFactionColours[0, 0] = new ColorF(0, 0, 0, 0.9f);
			mFactionColours[0, 1] = new ColorF(0, 0, 0, 0.9f);
			mFactionColours[0, 2] = new ColorF(0, 0, 0, 0.9f);
			mFactionColours[0, 3] = new ColorF(0, 0, 0, 0.9f);
			mFactionColours[0, 4] = new ColorF(0, 0, 0, 0.9f);

			// Keeps the player's row number from exceeding the palette's row count.
			int pTeam = Math.Min(Globals.P.PlayerColour, numTeams);

			int firstAIFaction = 1;
			int maxTeams = numTeams + 1;
			mFactionColours[1, 0] = new ColorF(0.1f, 0.1f, 0.8f, 0.9f);
			mFactionColours[1, 1] = new ColorF(0.2f, 0.2f, 0.9f, 0.9f);
			mFactionColours[1, 2] = new ColorF(0.3f, 0.3f, 1.0f, 0.9f);
			mFactionColours[1, 3] = new ColorF(0.1f, 0.1f, 0.3f, 0.9f);
			mFactionColours[1, 4] = new ColorF(0.2f, 0.2f, 0.5f, 0.9f);

			firstAIFaction = 2;

			int nextTeam = Game.LevelRandom.Next(maxTeams - firstAIFaction) + firstAIFaction;

			for (int i = 0; i < numTeams; i++)
			{
				if (i != pTeam)
				{
					mFactionColours[nextTeam, 0] = new ColorF(0.8f, 0.1f, 0.1f, 0.9f);
					mFactionColours[nextTeam, 1] = new ColorF(0.9f, 0.2f, 0.2f, 0.9f);
					mFactionColours[nextTeam, 2] = new ColorF(1.0f, 0.3f, 0.3f, 0.9f);
					mFactionColours[nextTeam, 3] = new ColorF(0.3f, 0.1f, 0.1f, 0.9f);
					mFactionColours[nextTeam, 4] = new ColorF(0.5f, 0.2f, 0.2f, 0.9f);
					nextTeam++;

					if (nextTeam == maxTeams)
					{
						nextTeam = firstAIFaction;
					}
				}
			}
		}

		/// <summary>
		/// Gives faction 0 a fixed translucent grey and faction 1 the player's chosen row, then
		/// deals the other rows to the remaining factions from a random start with wrap-around. For
		/// example, 4 rows, player row 2 and start 3 give row 0 to faction 3, row 1 to faction 4,
		/// and after wrapping row 3 to faction 2. With PlayerColour -1 nothing is reserved, and all
		/// rows are dealt over factions 1 to numTeams.
		/// </summary>
		public static void RandomiseTeamColours()
		{
			if (mFactionPalette == null)
			{
				mFactionPalette = new SdlDotNet.Graphics.Surface("Resources/teams.png");
			}
			int numTeams = mFactionPalette.Height;

			mFactionColours = new ColorF[numTeams + 1, 5];

			mFactionColours[0, 0] = new ColorF(0.5f, 0.46f, 0.4f, 0.5f);
			mFactionColours[0, 1] = new ColorF(0.5f, 0.46f, 0.4f, 0.5f);
			mFactionColours[0, 2] = new ColorF(0.5f, 0.46f, 0.4f, 0.5f);
			mFactionColours[0, 3] = new ColorF(0.5f, 0.46f, 0.4f, 0.5f);
			mFactionColours[0, 4] = new ColorF(0.5f, 0.46f, 0.4f, 0.5f);

			int pTeam = Math.Min(Globals.P.PlayerColour, numTeams);

			int firstAIFaction = 1;
			int maxTeams = numTeams + 1;
			if (pTeam != -1)
			{
				ReadTeamColour(1, pTeam);
				firstAIFaction = 2;
			}

			// The random start lies between firstAIFaction inclusive and maxTeams exclusive.
			int nextTeam = Game.LevelRandom.Next(maxTeams - firstAIFaction) + firstAIFaction;


			for (int i = 0; i < numTeams; i++)
			{
				if (i != pTeam)
				{
					ReadTeamColour(nextTeam, i);
					nextTeam++;
					if (nextTeam == maxTeams)
					{
						nextTeam = firstAIFaction;
					}
				}
			}
		}

		/// <summary>
		/// Copies the five shade pixels of palette row y into faction owner's entries, with alpha
		/// fixed at 0.8.
		/// </summary>
		private static void ReadTeamColour(int owner, int y)
		{
			for (int i = 0; i < 5; i++)
			{
				ColorF c = new ColorF(mFactionPalette.GetPixel(new System.Drawing.Point(i, y)));
				c.A = 0.8f;
				mFactionColours[owner, i] = c;
			}
		}

		/// <summary>
		/// Reads the palette row directly, so team is a palette row, not a faction after shuffling.
		/// </summary>
		public static ColorF GetStaticTeamColour(int team, int colourIndex)
		{
			return new ColorF(mFactionPalette.GetPixel(new System.Drawing.Point(colourIndex, team))) { A = 0.8f };
		}

		/// <summary>
		/// Depends on the palette already being loaded.
		/// </summary>
		public static int GetNumStaticTeamColours()
		{
			return mFactionPalette.Height;
		}

		/// <summary>
		/// Closes the general dialog, removes the four windows the constructor added, shuts down
		/// every pool, and returns the backdrop to its default colour.
		/// </summary>
		public void Shutdown()
		{
			mMenu.Shutdown();

			RemoveGeneralDialog();
			Game.UI.RemoveWindow(mPauseMenuNew);
			Game.UI.RemoveWindow(mDebugWindow);
			Game.UI.RemoveWindow(mMenu);
			Game.UI.RemoveWindow(mAsteroidToolTip);

			mAsteroids.Shutdown();
			mAgentPool.Shutdown();
			mParticles.Shutdown();
			mExplosions.Shutdown();
			mMissiles.Shutdown();
			mGrass.Shutdown();
			mFlowers.Shutdown();
			mMines.Shutdown();

			Game.Instance.TargetBackdropColour = Game.Instance.DefaultBackdropColour;
		}

		/// <summary>
		/// Takes a particle from the pool with neutral attributes; when Get returns null the
		/// request is dropped without error. The overload below also sets the scale.
		/// </summary>
		public void Particle(ParticleType p, Vector3f pos, Vector3f vel, ColorF col, ColorF col2)
		{
			// add a particle to our particles list
			Particle particle = mParticles.Get(new Attributes(1, 1, 1));
			if (particle != null)
			{
				particle.Activate(p, pos, vel, col, col2);
			}
		}

		public void Particle(ParticleType p, Vector3f pos, Vector3f vel, ColorF col, ColorF col2, float scale)
		{
			// add a particle to our particles list
			Particle particle = mParticles.Get(new Attributes(1, 1, 1));
			if (particle != null)
			{
				particle.Activate(p, pos, vel, col, col2);
				particle.Scale = scale;
			}
		}

		/// <summary>
		/// Tops the field up to Globals.G.Asteroids with the default belt only if nothing called
		/// CreateAsteroidRing; a target of 60 with 15 already placed adds 45. Overlaps are then
		/// pushed apart, neighbours are found from the final positions, and asteroids not yet
		/// initialised are activated. Neighbours depend on positions, so spreading must come first.
		/// </summary>
		private void SetUpAsteroids()
		{
			if (mCreateDefaultRing)
			{
				int numAsteroids = Globals.G.Asteroids;
				numAsteroids -= mAsteroids.Count;
				if (numAsteroids > 0)
				{
					this.CreateAsteroidRing(numAsteroids, 0, 0, Globals.G.BeltRadius, Globals.G.BeltWidth / 2);
					mXMLGeneratedRing = true;
				}
			}

			SpreadOutAsteroidsOld();

			FindAsteroidNeighbours();

			InitialiseAsteroids();
		}

		/// <summary>
		/// Asteroids the level already activated keep their attributes, while the rest get random
		/// ones. PostInitialise runs on every asteroid once activation is done.
		/// </summary>
		private void InitialiseAsteroids()
		{
			for (int a = 0; a < mNumAsteroids; a++)
			{
				if (!mAsteroids[a].Initialised)
				{
					mAsteroids[a].Activate(new Attributes(GenAttributeValue(), GenAttributeValue(), GenAttributeValue()));
				}

				mAsteroids[a].PostInitialise();
			}
		}

		/// <summary>
		/// Picks one of AttributeDivisions evenly spaced values from 0 to 1, then raises it to the
		/// minimum. With 5 divisions the values are 0, 0.25, 0.5, 0.75 and 1, and a minimum of 0.3
		/// turns 0 and 0.25 into 0.3.
		/// </summary>
		private static float GenAttributeValue()
		{
			float val = (float)Game.LevelRandom.Next(Globals.Asteroids.AttributeDivisions);
			val /= (Globals.Asteroids.AttributeDivisions - 1);
			if (val < Globals.Asteroids.AttributeMinimum)
			{
				val = Globals.Asteroids.AttributeMinimum;
			}
			return val;
		}

		/// <summary>
		/// Pairwise relaxation for up to 1000 passes, ending early after a pass that moves nothing.
		/// Any pair closer than MinAsteroidSeparation plus both radii is pushed apart along the
		/// line between them. Each pair is visited twice per pass, once from each side.
		/// </summary>
		private void SpreadOutAsteroidsOld()
		{
			int iterations = 0;
			while (iterations++ < 1000)
			{
				bool moved = false;
				for (int a = 0; a < mNumAsteroids; a++)
				{
					for (int b = 0; b < mNumAsteroids; b++)
					{
						if (b == a)
						{
							continue;
						}

						Vector3f separation = mAsteroids[a].Position - mAsteroids[b].Position;
						float distance = Globals.G.MinAsteroidSeparation + mAsteroids[a].Radius + mAsteroids[b].Radius;

						float length = separation.Length;
						// Coincident centres give no direction to normalise, so a is first nudged
						// 10 units along X.
						if (length < 0.01f)
						{
							mAsteroids[a].Position.X += 10;
							separation = mAsteroids[a].Position - mAsteroids[b].Position;
							length = separation.Length;
						}

						if (length < distance)
						{
							separation.Normalize();
							float ratioA = 0.5f;
							float ratioB = 0.5f;
							if (mAsteroids[a].Moveable == false)
							{
								ratioA = 0;
								ratioB *= 2.0f;
							}
							if (mAsteroids[b].Moveable == false)
							{
								ratioB = 0;
								ratioA *= 2.0f;
							}
							if (mAsteroids[b].Moveable == false && mAsteroids[a].Moveable == false)
							{
								ratioB = 0;
								ratioA = 0;
							}
							// If both can move, each moves a quarter of the required distance, so
							// 400 needed gives 100 each. If one is fixed, the other moves half; if
							// both are fixed, neither moves.
							Vector3f movement = separation * ratioA * distance / 2;
							mAsteroids[a].Move(movement);

							movement = separation * ratioB * distance / 2;
							mAsteroids[b].Move(-movement);
							moved = true;
						}
					}
					// Moveable default-belt asteroids inside BeltRadius are pushed out onto it;
					// (300, 400), length 500, with a belt radius of 1000 moves to (600, 800).
					if (mAsteroids[a].Moveable == true)
					{
						if (mXMLGeneratedRing)
						{
							if (mAsteroids[a].Position.Length < Globals.G.BeltRadius)
							{
								Vector3f newPos = mAsteroids[a].Position;
								newPos.Normalize();
								newPos *= Globals.G.BeltRadius;
								mAsteroids[a].Move(newPos - mAsteroids[a].Position);
							}
						}
					}
				}

				if (moved == false)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Force-based spreading that keeps a damped velocity per asteroid. Each iteration resets
		/// heat, sums repulsion from overlapping pairs (each pair once), clamps every step to
		/// between 1 and 100 units, and moves. It stops after 5000 iterations, or once the highest
		/// heat has stayed below 0.2 for more than 50 iterations in a row. Holding Ctrl and A at
		/// the start draws every iteration at a scale that widens as asteroids near the edges.
		/// </summary>
		private void SpreadOutAsteroids()
		{
			int iterations = 0;
			int superIterations = 0;

			Game.Keys.Update();
			bool watchAsteroids = Game.Keys.KeyHeld(Key.LeftControl) && Game.Keys.KeyHeld(Key.A);

			float worldScale = 10f;
			float width = Video.Screen.Width / 2;
			float height = Video.Screen.Height / 2;
			while (iterations++ < 5000)
			{
				if (watchAsteroids)
				{
					Gl.glClearColor(0, 0, 0, 1);
					Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

					Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
					Gl.glPointSize(3);
					Gl.glDisable(Gl.GL_DEPTH_TEST);
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
					GLSurface.Mode2D = true;

					Gl.glTranslatef(width, height, 0);
					Gl.glScalef(1 / worldScale, 1 / worldScale, 1);
				}

				for (int a = 0; a < mNumAsteroids; a++)
				{
					if (watchAsteroids)
					{
						float x = mAsteroids[a].Position.X / worldScale;
						if (x > width * 0.9f)
						{
							worldScale *= 1.01f;
						}
						if (x < -width * 0.9f)
						{
							worldScale *= 1.01f;
						}
						float y = mAsteroids[a].Position.Y / worldScale;
						if (y > height * 0.9f)
						{
							worldScale *= 1.01f;
						}
						if (y < -height * 0.9f)
						{
							worldScale *= 1.01f;
						}

						Game.DrawSprite(Game.TextureIndex.Point, mAsteroids[a].Position, 10 * worldScale, 1, new ColorF(1, 1 - mAsteroids[a].PreInitHeat, 1 - mAsteroids[a].PreInitHeat, 1));
						Batcher.Instance.Flush();
					}

					// Asteroids that barely overlapped last iteration stop outright; the rest keep
					// 95 percent of their velocity.
					if (mAsteroids[a].PreInitHeat < 0.05f)
					{
						mAsteroids[a].PreInitMovement *= 0;
					}
					mAsteroids[a].PreInitMovement *= 0.95f;
					mAsteroids[a].PreInitHeat = 0;
				}

				if (watchAsteroids)
				{
					SdlDotNet.Graphics.Video.GLSwapBuffers();
				}

				for (int a = 0; a < mNumAsteroids; a++)
				{
					for (int b = a; b < mNumAsteroids; b++)
					{
						if (b == a)
						{
							continue;
						}

						Vector3f separation = mAsteroids[a].Position - mAsteroids[b].Position;
						float distance = Globals.G.MinAsteroidSeparation + mAsteroids[a].Radius + mAsteroids[b].Radius;

						float length = separation.Length;
						if (length < 0.01f)
						{
							mAsteroids[a].Position.X += 10;
							separation = mAsteroids[a].Position - mAsteroids[b].Position;
							length = separation.Length;
						}

						if (length < distance)
						{
							// Heat is the overlap fraction, so a length of 300 against a required
							// 400 gives 0.25; each asteroid keeps the highest heat from any pair.
							mAsteroids[a].PreInitHeat = (float)Math.Max(mAsteroids[a].PreInitHeat, 1 - (length / distance));
							mAsteroids[b].PreInitHeat = (float)Math.Max(mAsteroids[b].PreInitHeat, 1 - (length / distance));

							separation.Normalize();
							// Push strength is 1 / (length/1000)², with the squared term floored
							// at 0.05 so the factor is at most 20; a length of 500 gives 4.
							length /= 1000;
							length *= length;

							if (length < 0.05f)
							{
								length = 0.05f;
							}

							separation *= (1 / length);

							float ratioA = 0.001f;
							float ratioB = 0.001f;
							if (mAsteroids[a].Moveable == false)
							{
								ratioA = 0;
								ratioB *= 2.0f;
							}
							if (mAsteroids[b].Moveable == false)
							{
								ratioB = 0;
								ratioA *= 2.0f;
							}
							if (mAsteroids[b].Moveable == false && mAsteroids[a].Moveable == false)
							{
								ratioB = 0;
								ratioA = 0;
							}

							Vector3f movement = separation * ratioA * distance / 2;
							mAsteroids[a].PreInitMovement += movement;

							movement = separation * ratioB * distance / 2;
							mAsteroids[b].PreInitMovement -= movement;
						}
					}
					if (mAsteroids[a].Moveable == true)
					{
						if (mXMLGeneratedRing)
						{
							if (mAsteroids[a].Position.Length < Globals.G.BeltRadius)
							{
								Vector3f newPos = mAsteroids[a].Position;
								newPos.Normalize();
								newPos *= Globals.G.BeltRadius;
								Vector3f movement = newPos - mAsteroids[a].Position;
								mAsteroids[a].PreInitMovement += movement;
							}
						}
					}
				}

				float maxMovement = 0;
				float maxHeat = 0;
				// ok, now do movement
				for (int a = 0; a < mNumAsteroids; a++)
				{
					// A squared step above 10000 means more than 100 units and is cut to 100. A
					// non-trivial step under 1 unit is raised to exactly 1.
					float movementLength = mAsteroids[a].PreInitMovement.LengthSquared;
					if (movementLength > 10000)
					{
						mAsteroids[a].PreInitMovement.Normalize();
						mAsteroids[a].PreInitMovement *= 100;
					}

					if (movementLength > 0.001f)
					{
						if (movementLength < 1)
						{
							mAsteroids[a].PreInitMovement.Normalize();
							mAsteroids[a].PreInitMovement *= 1;
						}
					}

					maxMovement = (float)Math.Max(maxMovement, mAsteroids[a].PreInitMovement.LengthSquared);
					maxHeat = (float)Math.Max(maxHeat, mAsteroids[a].PreInitHeat);
					mAsteroids[a].Move(mAsteroids[a].PreInitMovement);
				}

				float theMovement = (float)Math.Sqrt(maxMovement);
				// Counts consecutive calm iterations and resets the count whenever any asteroid
				// still overlaps noticeably.
				if (maxHeat < 0.2f)
				{
					superIterations++;
					if (superIterations > 50)
					{
						break;
					}
				}
				else
				{
					superIterations = 0;
				}
			}
			Game.Keys.Update();
		}

		/// <summary>
		/// Also disables the default belt. It places as many asteroids evenly around the centre
		/// circle as fit at MinAsteroidSeparation along the circumference, each jittered by up to
		/// 25 units toward negative X and Y. The remainder go at random angles and radii within
		/// ringRadius of centreRadius. With centre radius 1000 the circumference is about 6283, so
		/// a separation of 500 fits 12, and 20 asteroids give 12 evenly spaced and 8 scattered.
		/// </summary>
		public void CreateAsteroidRing(int numAsteroids, float x, float y, float centreRadius, float ringRadius)
		{
			mCreateDefaultRing = false;
			// create a ring of a few asteroids up to the new asteroid radius
			// first decide how many evenly spaced inner asteroids we can have
			float circum = 2 * (float)(centreRadius * Math.PI);
			int maxInnerAsteroids = numAsteroids;
			int innerAsteroids = Math.Min(maxInnerAsteroids, (int)(circum / Globals.G.MinAsteroidSeparation));
			int outerAsteroids = (maxInnerAsteroids - innerAsteroids);

			float startAngle = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
			float angleInc = ((float)Math.PI * 2) / innerAsteroids;
			for (int a = 0; a < innerAsteroids; a++)
			{
				float angle = startAngle + (a * angleInc);
				// Wraps the angle back into one turn.
				while (angle > Math.PI * 2)
				{
					angle -= (float)Math.PI * 2;
				}
				float r = centreRadius;
				float range = 50;
				float xoffs = x - range / 2 + (float)((range / 2) * Game.LevelRandom.NextDouble());
				float yoffs = y - range / 2 + (float)((range / 2) * Game.LevelRandom.NextDouble());
				Vector3f offs = new Vector3f(xoffs, yoffs, 0) + new Vector3f(angle) * r;
				Asteroid newAsteroid = mAsteroids.Get(ColonyGame.GetRandomAttributes());
				newAsteroid.ID = this.GetFreeAsteroidID();
				newAsteroid.Position = offs;
			}

			for (int a = 0; a < outerAsteroids; a++)
			{
				// Next excludes its upper bound and returns whole units.
				float radius = Game.LevelRandom.Next((int)(centreRadius - ringRadius), (int)(centreRadius + ringRadius));
				float angle = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2);
				Vector3f offs = new Vector3f(x, y, 0) + new Vector3f(angle) * radius;
				Asteroid newAsteroid = mAsteroids.Get(ColonyGame.GetRandomAttributes());
				newAsteroid.ID = this.GetFreeAsteroidID();
				newAsteroid.Position = offs;
			}
		}

		public static Attributes GetRandomAttributes()
		{
			return new Attributes(GenAttributeValue(), GenAttributeValue(), GenAttributeValue());
		}

		private void FindAsteroidNeighbours()
		{
			for (int a = 0; a < mNumAsteroids; a++)
			{
				mAsteroids[a].FindNeighbours(mAsteroids.Actives);
			}
		}

		/// <summary>
		/// Returns null when the pool yields nothing, and callers such as the grey spawning check
		/// for it.
		/// </summary>
		public Agent GetSeedling(Attributes a)
		{
			return mAgentPool.Get(a);
		}

		public Flower GetFlower(Structure parentStructure)
		{
			Flower flower = mFlowers.Get(parentStructure.Attribs);
			if (flower != null)
			{
				flower.ParentStructure = parentStructure;
			}
			return flower;
		}

		/// <summary>
		/// The parent is cleared explicitly so the returned flower has none; GetMine(Attributes)
		/// does the same for mines.
		/// </summary>
		public Flower GetFlower(Attributes attribs)
		{
			Flower flower = mFlowers.Get(attribs);
			if (flower != null)
			{
				flower.ParentStructure = null;
			}
			return flower;
		}

		public Mine GetMine(Structure parentStructure)
		{
			Mine mine = mMines.Get(parentStructure.Attribs);
			if (mine != null)
			{
				mine.ParentStructure = parentStructure;
			}
			return mine;
		}

		public Mine GetMine(Attributes attribs)
		{
			Mine mine = mMines.Get(attribs);
			if (mine != null)
			{
				mine.ParentStructure = null;
			}
			return mine;
		}

		/// <summary>
		/// Only asteroids closer than 100000 units count, so the result is null when none are.
		/// </summary>
		public Asteroid GetNearestAsteroid(Vector3f position)
		{
			float dist = 100000f;
			float minDist = dist;
			Asteroid nearest = null;
			for (int i = 0; i < mNumAsteroids; i++)
			{
				Vector3f dirVect = position - mAsteroids[i].Position;
				dist = dirVect.Length;
				if (dist < minDist)
				{
					minDist = dist;
					nearest = mAsteroids[i];
				}
			}
			return nearest;
		}

		/// <summary>
		/// The camera holds the negated world point it centres on, so that point maps to the screen
		/// centre. With the camera on (100, 50) and scale 2, a point at (110, 50) lands 20 pixels
		/// right of centre.
		/// </summary>
		public Vector2f GetScreenCoords(Vector3f position)
		{
			float scale = mCamera.Scale;
			float posX = ((position.X + mCamera.Position.X) * scale) + Game.Instance.ScreenWidth / 2;
			float posY = ((position.Y + mCamera.Position.Y) * scale) + Game.Instance.ScreenHeight / 2;
			return new Vector2f(posX, posY);
		}

		/// <summary>
		/// Three detail levels cross-fade with camera scale. Level 0 is full at 0.1 and below and
		/// gone by 0.15; level 1 rises over 0.1 to 0.15, holds to 0.3 and falls by 0.39; level 2
		/// rises over 0.3 to 0.39. At 0.125 levels 0 and 1 each get 0.5, at 0.345 levels 1 and 2
		/// each get 0.5, and any other lod returns 0.
		/// </summary>
		public float GetLODAlpha(int lod)
		{
			float lod_0_min = 0.1f;
			float lod_0_max = 0.15f;

			float lod_1_min = 0.1f;
			float lod_1_start = 0.15f;
			float lod_1_end = 0.3f;
			float lod_1_max = 0.39f;

			float lod_2_min = 0.3f;
			float lod_2_max = 0.39f;
			float scale = mCamera.Scale;

			float alpha = 0;
			switch (lod)
			{
				case 0:
					if (scale < lod_0_max)
					{
						if (scale > lod_0_min)
						{
							alpha = 1 - ((scale - lod_0_min) / (lod_0_max - lod_0_min));
						}
						else
						{
							alpha = 1;
						}
					}
					break;
				case 1:
					if (scale > lod_1_min && scale < lod_1_max)
					{
						if (scale < lod_1_start)
						{
							alpha = (scale - lod_1_min) / (lod_1_start - lod_1_min);
						}
						else if (scale < lod_1_end)
						{
							alpha = 1;
						}
						else
						{
							alpha = 1 - ((scale - lod_1_end) / (lod_1_max - lod_1_end));
						}
					}
					break;
				case 2:
					if (scale > lod_2_min)
					{
						if (scale < lod_2_max)
						{
							alpha = (scale - lod_2_min) / (lod_2_max - lod_2_min);
						}
						else
						{
							alpha = 1;
						}
					}
					break;
			}

			return alpha;
		}

		/// <summary>
		/// Replaces any open general dialog and pauses; Update unpauses when the dialog closes.
		/// </summary>
		public void ShowDialog(List<string> message, bool OK, bool Cancel)
		{
			RemoveGeneralDialog();

			mGeneralDialog = new Dialog(message, OK, Cancel);
			Game.UI.AddWindow(mGeneralDialog);
			mPaused = true;
		}

		public void ShowDialog(string message, bool OK, bool Cancel)
		{
			RemoveGeneralDialog();

			mGeneralDialog = new Dialog(message, OK, Cancel);
			Game.UI.AddWindow(mGeneralDialog);
			mPaused = true;
		}

		public float GetCameraScale()
		{
			return mCamera.Scale;
		}

		/// <summary>
		/// Closes the window through its close message before dropping the reference.
		/// </summary>
		private void RemoveGeneralDialog()
		{
			if (mGeneralDialog != null)
			{
				mGeneralDialog.ReceiveMessage(null, new CloseEventArgs());
				mGeneralDialog = null;
			}
		}

		/// <summary>
		/// Called every frame, logical updates
		/// </summary>
		public bool Update(float time)
		{
			// Resumes the level coroutine once per frame, even while paused, until it has
			// finished. A Lua error from the resume comes back in comessage and is printed instead
			// of thrown.
			if (mUsingLua)
			{
				Game.Instance.Lua.DoString("coresult = true");
				Game.Instance.Lua.DoString("comessage = \"nothing\"");
				Game.Instance.Lua.DoString("if coroutine.status(co) ~= \"dead\" then coresult, comessage = coroutine.resume(co) end");
				Game.Instance.Lua.DoString("if not coresult then print(comessage) end");
			}

			// These checks run before the dialog block below so they see an OK result before that
			// block clears the dialog. The player loses with no Dyson trees and no seedlings, and
			// wins on owning every asteroid. The first such frame shows the message; Escape closes
			// it instead, so it reappears next frame while the condition holds.
			if (LevelType == Game.LevelType.DarkMode)
			{
				if (GetEmpire(1).NumDysonTrees == 0)
				{
					if (GetEmpire(1).NumSeedlings == 0)
					{
						Pause();

						// lose
						if (mGeneralDialog == null && !mQuit)
						{
							ShowDialog(Game.GetString("LostDarkMode"), true, false);
						}
						else if (mGeneralDialog != null && mGeneralDialog.Result == Dialog.DialogResult.OK)
						{
							if (!mQuit)
							{
								this.RemoveGeneralDialog();
								Game.Instance.Fader.FadeOut(1);
							}
							mQuit = true;
							Win = false;
						}
					}
				}

				if (GetEmpire(1).GetNumOwnedAsteroids() == mAsteroids.Count)
				{
					Pause();

					// win
					if (mGeneralDialog == null && !mQuit)
					{
						ShowDialog(Game.GetString("WonDarkMode"), true, false);
					}
					else if (mGeneralDialog != null && mGeneralDialog.Result == Dialog.DialogResult.OK)
					{
						if (!mQuit)
						{
							this.RemoveGeneralDialog();
							Game.Instance.Fader.FadeOut(1);
						}
						mQuit = true;
						Win = true;
					}
				}
			}

			// Captured once so GameUpdate sees this frame's UI input state.
			bool InputStolen = Game.Instance.UIInput;

			mCamera.Update(time);
			UpdateHum();

			if (Game.Instance.DebugMenusEnabled)
			{
				if (Game.Keys.KeyJustPressed(SdlDotNet.Input.Key.F4))
				{
					if (mDebugWindow.Hidden)
					{
						mDebugWindow.Show();
					}
					else
					{
						mDebugWindow.Hide();
					}
				}
			}

			mFrameCounter++;
			if (FightSoundTimer > 0)
			{
				FightSoundTimer--;
			}

			// When limiting, the camera is held to the player's empire at index 1.
			if (mLimitCamera)
			{
				mCamera.LimitTo(mEmpires[1], time);
			}
			else
			{
				mCamera.Delimit();
			}

			// In demo mode a finished level quits straight away with its result, with no dialog.
			if (mDemoMode && mCurrentLevel.Finished != Level.EndResult.NotFinished)
			{
				Quit(mCurrentLevel.Finished == Level.EndResult.Win);
			}

			// Any result, or Escape, closes the general dialog and unpauses. If the level has
			// finished, closing it also quits with the level's result.
			if (mGeneralDialog != null)
			{
				if (mGeneralDialog.Result != Dialog.DialogResult.NotFinished || Game.Keys.KeyJustPressed(SdlDotNet.Input.Key.Escape))
				{
					mGeneralDialog.ReceiveMessage(null, new CloseEventArgs());
					mGeneralDialog = null;
					mPaused = false;
					if (mCurrentLevel.Finished != Level.EndResult.NotFinished)
					{
						Quit(mCurrentLevel.Finished == Level.EndResult.Win);
					}
				}
			}
			else
			{
				// Without a dialog, Escape toggles the pause menu, subject to the checks in
				// TryTogglePause.
				if (Game.Keys.KeyJustPressed(SdlDotNet.Input.Key.Escape))
				{
					TryTogglePause();
				}

			}

			if (Game.Keys.KeyHeld(Key.Tab))
			{
				mOverlayAsteroidTooltips = true;
			}
			else
			{
				mOverlayAsteroidTooltips = false;
			}

			// Paused frames still run the coroutine, camera, hum and input above; only the
			// simulation stops.
			if (!mPaused)
			{
				time = GameUpdate(time, InputStolen);
			}

			// Becomes true once a quit has been accepted and the fade-out has completed, which
			// tells the caller to end this level.
			bool result = mQuit && Game.Instance.Fader.Ready;

			return result;
		}

		/// <summary>
		/// Volume scales linearly with zoom from 1 (silent) to 40 (full); a zoom of 20.5 gives half
		/// of MaxVolume, multiplied by both volume settings. The looped hum restarts on channel 0
		/// whenever the channel is free, and its volume is updated every frame.
		/// </summary>
		private void UpdateHum()
		{
			// humming noise proportional to camera zoom
			float minDist = 40;
			float maxDist = 1;
			float d = (mCamera.Zoom - maxDist) / (minDist - maxDist);
			if (d < 0) d = 0;
			if (d > 1) d = 1;
			int maxVol = Globals.Asteroids.MaxVolume;
			int volume = (int)(d * maxVol * Globals.P.SoundEffectVolume * Globals.P.AsteroidVolume);

			if (Game.Instance.HumSound.ChannelFree(0))
			{
				Game.Instance.HumSound.PlayLoopedSoundInChannel(0, "hum", volume);
			}
			Game.Instance.HumSound.SetChannelVolume(0, volume);
		}

		bool mNeverUpdated = true;

		private int mSatelliteLoopOffset = 0;

		public int SatelliteLoopOffset { get { return mSatelliteLoopOffset; } set { mSatelliteLoopOffset = value; } }

		public bool OverlayAsteroidTooltips { get { return mOverlayAsteroidTooltips; } }

		public bool NeverUpdated { get { return mNeverUpdated; } }

		public bool DemoMode { get { return mDemoMode; } }

		/// <summary>
		/// Clamps the step to 0.05 seconds, so a 0.2 second stall advances only 0.05, then
		/// multiplies it by the time skip, so skip 30 advances up to 1.5 seconds. It updates the
		/// level, the clock, empires after their asteroid lists are refreshed, the selection menu,
		/// the network, and then each pool, and returns the scaled step.
		/// </summary>
		private float GameUpdate(float time, bool InputStolen)
		{
			Game.Profiler.Reset();
			Game.StartProfile(12, "Game update");
			mNeverUpdated = false;
			if (time > 0.05f)
			{
				time = 0.05f;
			}

			time *= mTimeSkip;

			mCurrentLevel.Update(time);

			mTimeCount += time;


			float cameraScale = mCamera.Scale;

			LastUpdateTime = UpdateTime;
			UpdateTime = 0;
			AStarParseTime = 0;
			// Update stuff

			PrecisionTimer timer = new PrecisionTimer();
			timer.Start();

			Game.StartProfile(13, "AI");
			Empire.UpdateAsteroidLists(mEmpires);
			foreach (Empire p in mEmpires)
			{
				p.Update(time);
			}

			Game.StopProfile();

			Game.StartProfile(14, "Menu");
			if (!InputStolen)
			{
				// this needs to be here to select asteroids
				mMenu.Update(time);
			}
			Game.StopProfile();

			Game.StartProfile(15, "Asteroid network");
			Network.Update(time);
			Game.StopProfile();

			Game.StartProfile(16, "Asteroids");
			mAsteroids.Update(time);

			// we do a reasonable chunk of work on every asteroid
			AsteroidTicker++;
			// One asteroid per frame runs CheckSeedlings, so with 40 asteroids each is checked
			// once every 40 frames. The test uses >= so the ticker also wraps when the asteroid
			// count shrinks.
			if (AsteroidTicker >= mNumAsteroids)
			{
				AsteroidTicker = 0;
			}

			// Keeps an empty pool from being indexed.
			if (mNumAsteroids > 0)
			{
				mAsteroids[AsteroidTicker].CheckSeedlings();
			}
			Game.StopProfile();

			Game.StartProfile(17, "Seedlings");
			mAgentPool.Update(time);
			Game.StopProfile();

			Game.StartProfile(18, "Particles");
			mParticles.Update(time);
			Game.StopProfile();

			Game.StartProfile(19, "Missiles");
			mMissiles.Update(time);
			Game.StopProfile();

			Game.StartProfile(20, "Grass");
			mGrass.Update(time);
			Game.StopProfile();

			Game.StartProfile(21, "Explosions");
			mExplosions.Update(time);
			Game.StopProfile();

			Game.StartProfile(22, "Flowers");
			mFlowers.Update(time);
			Game.StopProfile();

			Game.StartProfile(23, "Mines");
			mMines.Update(time);
			Game.StopProfile();

			// The debug keys act only when debug menus are enabled; the time skip stays between 1
			// and 30.
			if (Game.Instance.DebugMenusEnabled)
			{
				if (Game.Keys.KeyJustPressed(Key.F12))
				{
					mRenderDebugInfo++;
					if (mRenderDebugInfo == 3)
					{
						mRenderDebugInfo = 0;
					}
				}

				if (Game.Keys.KeyJustPressed(Key.KeypadPlus))
				{
					if (mTimeSkip < 30)
					{
						mTimeSkip++;
					}
				}
				if (Game.Keys.KeyJustPressed(Key.KeypadMinus))
				{
					if (mTimeSkip > 1)
					{
						mTimeSkip--;
					}
				}
				if (Game.Keys.KeyJustPressed(Key.Equals))
				{
					if (mTimeSkip < 30)
					{
						mTimeSkip++;
					}
				}
				if (Game.Keys.KeyJustPressed(Key.Minus))
				{
					if (mTimeSkip > 1)
					{
						mTimeSkip--;
					}
				}
			}

			timer.Stop();
			double span = timer.Duration(1);
			double msec = span / 1000000;
			UpdateTime += msec;
			Game.StopProfile();
			return time;
		}

		/// <summary>
		/// Does nothing while a general dialog or an unanswered script message is open. Otherwise
		/// it flips the pause menu and matches the paused state to whether the menu is visible.
		/// </summary>
		public void TryTogglePause()
		{
			if (mGeneralDialog == null && !this.GetDialogActive())
			{
				mPauseMenuNew.Toggle();
				if (mPauseMenuNew.Hidden)
				{
					Unpause();
				}
				else
				{
					Pause();
				}
			}
		}

		/// <summary>
		/// Called every frame, draw stuff
		/// </summary>
		public void Render()
		{
			// Sets an orthographic projection in screen pixels with Y pointing down, then pushes
			// again for the camera view. World drawing happens between the pushes and the first
			// pop; overlays drawn after that pop use screen pixels, and the last pop restores the
			// caller's matrix. The batcher is flushed between stages so they draw in this order.
			Game.StartProfile(24, "Render");
			ParseTime = 0;
			float cameraScale = mCamera.Scale;
			LastRenderTime = RenderTime;

			RenderTime = 0.0f;

			ColorF backColour = Game.Instance.BackdropColour;
			Gl.glClearColor(backColour.R, backColour.G, backColour.B, 1.0f);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight); // redundant here but whatever. use the full screen size for the main viewport
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();

			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();

			PrecisionTimer stopWatch = new PrecisionTimer();
			stopWatch.Start();

			Gl.glLoadIdentity();
			Gl.glOrtho(0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight, 0, 100, -100);

			Gl.glPushMatrix();
			mCamera.SetView();

			float invScale = 1 / cameraScale;

			System.Drawing.RectangleF screenRect = mCamera.GetScreenRect();
			BoundingBox2D screenBox = new BoundingBox2D(new Vector2f(screenRect.Left, screenRect.Top), new Vector2f(screenRect.Right, screenRect.Bottom));

			// The level's LevelDraw runs with the camera view set, so it draws in world
			// coordinates.
			Game.Instance.Lua.DoString("if LevelDraw ~= nil then LevelDraw() end");

			Game.StartProfile(25, "Entity render");
			mQuadTree.Render(cameraScale, screenBox);
			Game.StopProfile();

			// The quad tree's own debug drawing appears only at debug level 2.
			if (mRenderDebugInfo > 1)
			{
				mQuadTree.DebugRender(cameraScale, screenBox);
			}

			Game.StartProfile(28, "Flushing batcher");
			Batcher.Instance.Flush();
			Game.StopProfile();

			foreach (Asteroid a in mAsteroids.Actives)
			{
				a.RenderAtmosphere(cameraScale);
			}

			Game.StartProfile(26, "Drawing atmosphere");
			Game.AtmosphereBlitter.Flush();
			Game.StopProfile();

			Game.StartProfile(27, "Drawing rock texture");
			Game.Instance.DrawAsteroidRock(false, new ColorF(1, 1, 1, 0.25f));
			Game.StopProfile();

			// World-space selection overlays are hidden while paused.
			if (!mPaused)
			{
				mMenu.RenderWorld(cameraScale);
			}

			Game.StartProfile(28, "Flushing batcher");
			Batcher.Instance.Flush();
			Game.StopProfile();

			Game.StartProfile(27, "Drawing rock texture");
			mMenu.DrawEmpire(true);
			Game.Instance.DrawEmpirePhase1();
			mMenu.DrawEmpire(false);
			Game.Instance.DrawEmpirePhase2(new ColorF(1, 0.5f, 0.5f, mMenu.NoFlyAlpha * 0.05f), new ColorF(0, 1, 0, mMenu.NoFlyAlpha * 0.3f));
			Game.StopProfile();

			Game.StartProfile(28, "Flushing batcher");
			Batcher.Instance.Flush();
			Game.StopProfile();

			VectorRenderer.Render();

			Gl.glPopMatrix();

			stopWatch.Stop();

			double span = stopWatch.Duration(1);
			double msec = span / 1000000;
			RenderTime += msec;
			Game.StopProfile();

			// Debug text starts at the top of the screen in rows 10 pixels apart; y counts rows.
			if (mRenderDebugInfo > 0)
			{
				Vector2f scrPos = this.GetScreenCoords(new Vector3f(0, 0, 0));
				if (mRenderDebugInfo > 0)
				{
					for (int i = 0; i < mNumAsteroids; i++)
					{
						if (mCamera.IsOnScreen(mAsteroids[i].Position))
						{
							scrPos = this.GetScreenCoords(mAsteroids[i].Position);
							mAsteroids[i].DrawInfo(1, cameraScale);
						}

					}
				}

				int y = 0;

				Game.Font.PrintString(Game.Vada.LastLoadedFile, Game.Instance.ScreenWidth / 2 - Game.Font.GetStringWidth(Game.Vada.LastLoadedFile) / 2, y * 10, System.Drawing.Color.Black);
				Game.Font.PrintString("fps: " + Game.TickArgs.Fps, 10, y * 10, System.Drawing.Color.Black);
				Game.Font.PrintString("time: " + mTimeCount.ToString("#.#"), 110, y * 10, System.Drawing.Color.Black);
				if (mTimeSkip > 1)
				{
					Game.Font.PrintString("timeskip: " + mTimeSkip, 210, y * 10, System.Drawing.Color.Black);
				}

				y++;
				Game.Font.PrintString("scale: " + cameraScale.ToString("#.###"), 10, y * 10, System.Drawing.Color.Black);
				y++;

				int numParticles = mParticles.NumActives;
				Game.Font.PrintString("particles: " + numParticles, 10, y * 10, System.Drawing.Color.Black);
				y++;

				int numAgents = mAgentPool.NumActives;
				Game.Font.PrintString("agents: " + numAgents, 10, y * 10, System.Drawing.Color.Black);
				y++;

				// Asteroid network
				y++;
				Game.Font.PrintString("network: " + Network.IterationsLeftThisFrame + " iterations remaining (min: "+(Network.MinIterationsLeftEver)+")", 10, y * 10, System.Drawing.Color.MidnightBlue);
				y++;

				// Prints each profile, then its children indented beneath it.
				foreach (ProfileElement p in Game.Profiler.Profiles.Values)
				{
					Game.Font.PrintString(p.Name + ": " + p.Time.ToString("#.00") + "ms", 10, y * 10, System.Drawing.Color.MidnightBlue);
					y++;
					int spaces = 1;
					y = PrintProfileChildren(y, p, spaces);
				}

				y++;
				// For each AI prints its counts and draws a line from its text row to each army
				// asteroid on screen.
				foreach (EnemyAI ai in mAIs)
				{
					Game.Font.PrintString("AI " + ai.Owner + " Seedlings: " + ai.NumSeedlings, 10, y * 10, System.Drawing.Color.Black);
					y++;
					Game.Font.PrintString("Last decision: " + ai.LastDecision, 10, y * 10, System.Drawing.Color.Black);
					y++;
					Game.Font.PrintString("Asteroids: " + ai.OwnedAsteroids.Count, 10, y * 10, System.Drawing.Color.Black);
					y++;
					Game.Font.PrintString("Armies: " + ai.mArmies.Count, 10, y * 10, System.Drawing.Color.Black);
					foreach (Asteroid a in ai.mArmies)
					{
						scrPos = this.GetScreenCoords(a.Position);
						Game.DrawLine(new Vector3f(100, y * 10 + 5, 0), new Vector3f(scrPos.X, scrPos.Y, 0), GetFactionColour(ai.Owner), 1);
					}
					y++;
				}


				mCurrentLevel.RenderScreen();
			}
			// ScreenDraw runs after the first pop, so it draws in screen pixels.
			Game.Instance.Lua.DoString("if ScreenDraw ~= nil then ScreenDraw() end");
			Batcher.Instance.Flush();

			// Stretches the 512 by 512 background source over the whole screen last, in white with
			// the vignette alpha.
			GLSprite background = Game.GetSprite(Game.TextureIndex.Background);
			if (background != null)
			{
				Gl.glDisable(Gl.GL_ALPHA_TEST);
				background.Draw(new System.Drawing.Rectangle(0, 0, 512, 512), new System.Drawing.Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight), System.Drawing.Color.FromArgb((int)Game.Instance.VignetteAlphaAsByte, 255, 255, 255));
			}
			Batcher.Instance.Flush();

			Gl.glPopMatrix();
		}

		/// <summary>
		/// Lua entry point for testing whether a circle in world space is visible.
		/// </summary>
		public bool IsOnScreen(float x, float y, float radius)
		{
			return mCamera.IsOnScreen(new Vector3f(x, y), radius);
		}

		/// <summary>
		/// Prints each child of profile on its own row, prefixed by "--  " once per depth,
		/// recursing depth-first. It returns the next free row so the caller continues below.
		/// </summary>
		private static int PrintProfileChildren(int y, ProfileElement profile, int spaces)
		{
			string spacing = "";
			for (int s = 0; s < spaces; s++)
			{
				spacing += "--  ";
			}
			foreach (ProfileElement p in profile.Children.Values)
			{
				Game.Font.PrintString(spacing + p.Name + ": " + p.Time.ToString("#.00") + "ms", 10, y * 10, System.Drawing.Color.MidnightBlue);
				y++;
				y = PrintProfileChildren(y, p, spaces + 1);
			}
			return y;
		}

		/// <summary>
		/// Returns shade 1 of the faction's five shades.
		/// </summary>
		public static ColorF GetFactionColour(int Owner)
		{
			return mFactionColours[Owner, 1];
		}

		public static ColorF GetFactionColour(int Owner, int colour)
		{
			return mFactionColours[Owner, colour];
		}

		/// <summary>
		/// Equals the palette's row count plus one.
		/// </summary>
		public static int GetNumFactionColours()
		{
			return mFactionColours.GetLength(0);
		}

		/// <summary>
		/// In normal play the AI for faction n of 2 or more is mAIs[n-1], so faction 2 maps to
		/// mAIs[1].
		/// </summary>
		public bool EnemyDiscovered(int faction)
		{
			return mAIs[faction - 1].Discovered;
		}

		public void SetEnemyDiscovered(int faction)
		{
			mAIs[faction - 1].Discovered = true;
		}

		public bool GameRunning()
		{
			return !mQuit;
		}

		/// <summary>
		/// Converts Lua's doubles to floats and gives the asteroid the lowest free ID.
		/// </summary>
		public Asteroid AddAsteroidWithAttribs(double x, double y, double a, double b, double c)
		{
			Asteroid newAsteroid = mAsteroids.Get(new Attributes((float)a, (float)b, (float)c));
			newAsteroid.ID = this.GetFreeAsteroidID();
			newAsteroid.Position.X = (float)x;
			newAsteroid.Position.Y = (float)y;
			// Before initialisation the constructor's spreading settles positions. Afterwards a
			// zero-length Move runs Move's handling for the new position without shifting it.
			if (this.Initialised)
			{
				newAsteroid.Move(new Vector3f(0, 0, 0));
			}
			return newAsteroid;
		}

		public Asteroid AddAsteroid(double x, double y)
		{
			Asteroid newAsteroid = mAsteroids.Get(ColonyGame.GetRandomAttributes());
			newAsteroid.ID = this.GetFreeAsteroidID();
			newAsteroid.Position.X = (float)x;
			newAsteroid.Position.Y = (float)y;
			if (this.Initialised)
			{
				newAsteroid.Move(new Vector3f(0, 0, 0));
			}
			return newAsteroid;
		}

		/// <summary>
		/// Searches by ID, not by pool index, and returns null when no asteroid has that ID.
		/// </summary>
		public Asteroid GetAsteroid(int index)
		{
			for (int i = 0; i < mAsteroids.Count; i++)
			{
				if (index == mAsteroids[i].ID)
				{
					return mAsteroids[i];
				}
			}
			return null;
		}

		/// <summary>
		/// An unknown ID does nothing.
		/// </summary>
		public void RemoveAsteroid(int ID)
		{
			Asteroid found = this.GetAsteroid(ID);
			if (found != null)
			{
				found.Deactivate();
				found.Active = false;
			}
		}

		/// <summary>
		/// Picks by pool index over the whole pool.
		/// </summary>
		public Asteroid GetRandomAsteroid()
		{
			Asteroid a = mAsteroids[Game.GameRandom.Next(mAsteroids.Count)];
			return a;
		}

		/// <summary>
		/// Starts at a random index and walks forward with wrap-around, checking each asteroid
		/// once; 10 asteroids starting at 7 check 7, 8, 9 and then 0 to 6. Returns the first
		/// unowned asteroid with no seedlings and no trees, or null.
		/// </summary>
		public Asteroid GetRandomEmptyAsteroid()
		{
			for (int attempts = 0, index = Game.GameRandom.Next(mAsteroids.Count); attempts < mAsteroids.Count; attempts++)
			{
				Asteroid a = mAsteroids[index];
				if (a.Owner == 0 && a.GetNumSeedlings() == 0 && a.GetNumTrees() == 0)
				{
					return a;
				}
				index++;
				if (index >= mAsteroids.Count)
				{
					index -= mAsteroids.Count;
				}
			}
			return null;
		}

		/// <summary>
		/// Same search limited to indices start through end-1 after clamping to the pool; start 2
		/// and end 6, beginning at 4, checks 4, 5, 2 and 3.
		/// </summary>
		public Asteroid GetRandomRangeEmptyAsteroid(int start, int end)
		{
			start = Math.Max(0, start);
			end = Math.Min(end, mAsteroids.Count);
			for (int attempts = 0, index = Game.GameRandom.Next(start, end); attempts < end - start; attempts++)
			{
				Asteroid a = mAsteroids[index];
				if (a.Owner == 0 && a.GetNumSeedlings() == 0 && a.GetNumTrees() == 0)
				{
					return a;
				}
				index++;
				if (index >= end)
				{
					index -= (end - start);
				}
			}
			return null;
		}

		/// <summary>
		/// Start is clamped at 0 and end at the pool count, and end is exclusive.
		/// </summary>
		public Asteroid GetRandomRangeAsteroid(int start, int end)
		{
			start = Math.Max(0, start);
			end = Math.Min(end, mAsteroids.Count);
			Asteroid a = mAsteroids[Game.GameRandom.Next(start, end)];
			return a;
		}

		/// <summary>
		/// Ignored in dark mode and demo mode. The message is a key looked up through
		/// Game.GetString, and the dialog is added deferred and closes itself on OK. It does not
		/// pause the game, but GetDialogActive reports it until answered.
		/// </summary>
		public void MessageBox(string message)
		{
			if (LevelType == Game.LevelType.DarkMode)
			{
				return;
			}

			if (mDemoMode)
			{
				return;
			}

			string displayMessage = Game.GetString(message);
			mLuaDialog = new Dialog(displayMessage, true, false);
			Game.UI.AddWindowDeferred(mLuaDialog);
			mLuaDialog.CloseOnOK = true;
		}

		public double GameTime()
		{
			return mTimeCount;
		}

		/// <summary>
		/// Returns null for an index past the last empire.
		/// </summary>
		public Empire GetEmpire(int empire)
		{
			if (empire < mEmpires.Length)
			{
				return mEmpires[empire];
			}
			return null;
		}

		public bool GetDialogActive()
		{
			if (mLuaDialog == null)
			{
				return false;
			}
			return(mLuaDialog.Result == Dialog.DialogResult.NotFinished);
		}

		/// <summary>
		/// The camera stores negated world coordinates, so the getters negate them back. Setting
		/// InitialPositionGiven stops the constructor from moving the camera to the first asteroid.
		/// </summary>
		public void SetCameraPosition(float x, float y)
		{
			mCamera.Position = mCamera.Target = new Vector3f(-x, -y, 0);
			mCamera.InitialPositionGiven = true;
		}

		public float GetCameraX()
		{
			return -mCamera.Position.X;
		}

		public float GetCameraY()
		{
			return -mCamera.Position.Y;
		}

		public void SetCameraTarget(float x, float y)
		{
			mCamera.Target = new Vector3f(-x, -y, 0);
		}

		public void SetCameraPositionToAsteroidID(int ID)
		{
			// The ID is compared with the asteroid count before the search by ID; the Target
			// variant below does the same.
			if (ID < Asteroids.Count)
			{
				Asteroid found = this.GetAsteroid(ID);
				if (found != null)
				{
					mCamera.Position = mCamera.Target = -found.Position;
					mCamera.InitialPositionGiven = true;
				}
			}
		}

		public void SetCameraTargetToAsteroidID(int ID)
		{
			if (ID < Asteroids.Count)
			{
				Asteroid found = this.GetAsteroid(ID);
				if (found != null)
				{
					mCamera.Target = -found.Position;
				}
			}
		}

		public void SetCameraZoom(float zoom)
		{
			mCamera.Zoom = zoom;
		}

		public float GetCameraZoom()
		{
			return mCamera.Zoom;
		}

		public void SetCameraZoomNow(float zoom)
		{
			mCamera.SetZoomNow(zoom);
		}

		public void Pause()
		{
			mPaused = true;
		}

		/// <summary>
		/// Script pause requests are ignored in dark mode.
		/// </summary>
		public void PauseLua()
		{
			if (LevelType == Game.LevelType.DarkMode)
			{
				return;
			}

			mPaused = true;
		}

		public void Unpause()
		{
			mPaused = false;
		}

		/// <summary>
		/// Factions at or past NumFactions are ignored, and only a faction currently marked
		/// defeated is activated.
		/// </summary>
		private void ActivateFaction(int faction)
		{
			if (faction >= NumFactions)
			{
				return;
			}
			if (mEmpires[faction].Defeated)
			{
				mEmpires[faction].Activate();
			}
		}

		/// <summary>
		/// Counts enemy factions, index 2 and up, that are marked defeated.
		/// </summary>
		public int GetNumInactiveFactions()
		{
			int num = 0;
			for (int f = 2; f < NumFactions; f++)
			{
				if (mEmpires[f].Defeated)
				{
					num++;
				}
			}
			return num;
		}

		public int GetFirstInactiveFactionID()
		{
			for (int f = 2; f < NumFactions; f++)
			{
				if (mEmpires[f].Defeated)
				{
					return f;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns -1 when no enemy faction is inactive, otherwise a uniformly chosen inactive one.
		/// </summary>
		public int GetRandomInactiveFactionID()
		{
			List<int> potentialFactions = new List<int>();
			for (int f = 2; f < NumFactions; f++)
			{
				if (mEmpires[f].Defeated)
				{
					potentialFactions.Add(f);
				}
			}
			if (potentialFactions.Count == 0)
			{
				return -1;
			}
			return potentialFactions[Game.GameRandom.Next(potentialFactions.Count)];
		}

		/// <summary>
		/// Script entry points that forward to the static button and info settings in
		/// SelectionWindow.
		/// </summary>
		public void SetDysonTreeButtonAvailable(bool available)
		{
			SelectionWindow.SetDysonTreeButtonAvailable(available);
		}

		public void SetDefenseTreeButtonAvailable(bool available)
		{
			SelectionWindow.SetDefenseTreeButtonAvailable(available);
		}

		public bool GetDefenseTreeButtonAvailable()
		{
			return SelectionWindow.GetDefenseTreeButtonAvailable();
		}

		public void SetFlowerDefenseButtonAvailable(bool available)
		{
			SelectionWindow.SetFlowerDefenseButtonAvailable(available);
		}

		public void SetFlowerSeederButtonAvailable(bool available)
		{
			SelectionWindow.SetFlowerSeederButtonAvailable(available);
		}

		public void SetTreeInfoAvailable(bool available)
		{
			SelectionWindow.SetTreeInfoAvailable(available);
		}

		public void SetEnemyInfoAvailable(bool available)
		{
			SelectionWindow.SetEnemyInfoAvailable(available);
		}

		public void SetCoreInfoAvailable(bool available)
		{
			SelectionWindow.SetCoreInfoAvailable(available);
		}

		public void SetAttribsInfoAvailable(bool available)
		{
			SelectionWindow.SetAttribsInfoAvailable(available);
		}

		/// <summary>
		/// Binary layout is int level type, int level index, float play area size, int asteroid
		/// ticker, bool initialised, int active asteroid count, then each active asteroid's own
		/// record. Load reads in exactly this order, so the two must change together. The file goes
		/// into the Saves folder, replacing any file of that name.
		/// </summary>
		public void Save(string filename)
		{
			string folderPath = "Saves/";
			string fullPath = folderPath + filename;

			using (FileStream fs = new FileStream(fullPath, FileMode.Create))
			{
				BinaryWriter w = new BinaryWriter(fs);

				w.Write((int)mLevelType);
				w.Write(mLevelIndex);

				w.Write(mPlayAreaSize);
				w.Write(AsteroidTicker);
				w.Write(mInitialised);

				w.Write(mAsteroids.NumActives);
				for (int a = 0; a < mAsteroids.NumActives; a++)
				{
					mAsteroids.Actives[a].Save(w);
				}
				w.Flush();
			}
		}

		/// <summary>
		/// Returns false when the file is missing. It takes one asteroid from the pool per saved
		/// record with placeholder attributes of 1, then lets each read its own state from the
		/// stream in saved order.
		/// </summary>
		public bool Load(string filename)
		{
			string folderPath = "Saves/";
			string fullPath = folderPath + filename;

			if (!File.Exists(fullPath))
			{
				return false;
			}

			using (FileStream fs = new FileStream(fullPath, FileMode.Open))
			{
				BinaryReader r = new BinaryReader(fs);

				mLevelType = (Game.LevelType)r.ReadInt32();
				mLevelIndex = r.ReadInt32();

				mPlayAreaSize = r.ReadSingle();

				AsteroidTicker = r.ReadInt32();
				mInitialised = r.ReadBoolean();

				int numAsteroids = r.ReadInt32();

				for (int i = 0; i < numAsteroids; i++)
				{
					Attributes a = new Attributes(1, 1, 1);
					mAsteroids.Get(a);
				}
				for (int a = 0; a < numAsteroids; a++)
				{
					mAsteroids.Actives[a].Load(r);
				}
			}
			return true;
		}

		public int GetNumAsteroids()
		{
			return Asteroids.Count;
		}

		/// <summary>
		/// Reveals every asteroid to faction 1.
		/// </summary>
		public void RevealAll()
		{
			int num = Asteroids.Count;
			for (int a = 0; a < num; a++)
			{
				mAsteroids[a].Reveal(1);
			}
		}

		/// <summary>
		/// Returns the smallest ID below the asteroid count that no asteroid uses; IDs 0, 1 and 3
		/// give 2. Every candidate is checked against every asteroid, so the cost grows with the
		/// square of the count.
		/// </summary>
		public int GetFreeAsteroidID()
		{
			int freeID = 0;
			if (mAsteroids.Count > 0)
			{
				for (; freeID < mAsteroids.Count; freeID++)
				{
					bool found = false;
					for (int a = 0; a < mAsteroids.Count; a++)
					{
						if (mAsteroids[a].ID == freeID)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						return freeID;
					}
				}
			}
			return 0;
		}
	}
}
