using System;
using System.Collections.Generic;
using Jalromex.UI;
using Jalromex.Drawing;
using Jalromex.Filing;
using Jalromex.Maths;

namespace Eufloria
{
	/// <summary>
	/// Awards achievements once each, keeps a bit per award in an int mask, and saves the mask to a
	/// local file whenever one is awarded.
	/// </summary>
	class Achievements
	{
		/// <summary>
		/// Different achievements.
		/// </summary>
		public enum Awards
		{
			/// <summary>
			/// Each value is a bit index into both masks and also picks the icon file numbered
			/// value+1.
			/// </summary>
			Starboretum = 0,
			Illuminator,
			Megalopolis,
			Safety,
			Lightyear,
			Lightsecond,
			Pacifism,
			Martyrdom,
			Hero,
			Aggressor,
			Traveller,
			Megatraveller,
			Gardener,
			Minefield,
			Attrition,
			Besieged,
			Stalemate,
			Banzai,
			/// <summary>
			/// Must stay last: it sizes the icon arrays and bounds every loop over awards. Awards
			/// past bit 31 would not fit the int masks.
			/// </summary>
			NumAchievements
		}

		/// <summary>
		/// Number of achievements to worry about player achieving
		/// </summary>
		public static readonly int NumAchievements = (int) Awards.NumAchievements;

		private static Jalromex.Drawing.GLSprite[] mSprites = new GLSprite[(int) (Awards.NumAchievements)];
		public static Jalromex.Drawing.GLSprite[] Icons
		{
			get
			{
				return Achievements.mSprites;
			}
		}

		private static Jalromex.Drawing.GLSprite[] mGreySprites = new GLSprite[(int) (Awards.NumAchievements)];
		public static Jalromex.Drawing.GLSprite[] GreyIcons
		{
			get
			{
				return Achievements.mGreySprites;
			}
		}

		/// <summary>
		/// Basic implementation of serialised data
		/// </summary>
		[Serializable]
		private class Data
		{
			public int mAchievementMask = 0;
			/// <summary>
			/// Bits already sent to Steam, kept apart from mAchievementMask so an award is reported
			/// once even before it is granted locally.
			/// </summary>
			public int mSteamAchievementMask = 0;
		}

		/// <summary>
		/// Only allows the achievement data to be read back
		/// </summary>
		private sealed class DataBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Only the Data type may be rebuilt from the file. Any other type name throws, and
				// Load reports that as a failure.
				if (typeName == typeof(Data).FullName)
				{
					return typeof(Data);
				}
				throw new System.Runtime.Serialization.SerializationException("Unexpected type " + typeName);
			}
		}

		private string mFilename = "Resources/achievements.bin";		// Filename used to store data
		private Data mData = new Data();								// The achievement mask used to record unlocked awards

		List <AchievementWindow> mVisibleAchievements;					// Any achievements that show as a pop up...
		List<int> mSecretAchievements;									// Any secret achievements

		public Achievements()
		{
			mVisibleAchievements = new List<AchievementWindow>();
			mSecretAchievements = new List<int>();

			// Only Megalopolis is marked secret here. The list only answers IsAchievementSecret
			// and does not change how awards are granted.
			MakeAchievementSecret((int) (Awards.Megalopolis));
			
			for (int i = 0; i < (int) (Awards.NumAchievements); ++i)
			{
				TextureHandle handle;
				// Colour icon i comes from "(i+1).png" and the grey one from "_(i+1).png", so
				// Starboretum uses 1.png and _1.png.
				handle = TextureLoader.Instance.Load("Resources/Decorations/" + (i+1) + ".png");
				mSprites[i] = new GLSprite(TextureLoader.Instance.GetTexture(handle));
				handle = TextureLoader.Instance.Load("Resources/Decorations/_" + (i+1) + ".png");
				mGreySprites[i] = new GLSprite(TextureLoader.Instance.GetTexture(handle));
			}
		}

		/// <summary>
		/// Update existing achievement windows
		/// </summary>
		public void Update()
		{
			List<AchievementWindow> finished = new List<AchievementWindow>();

			// Finished windows are only collected here and removed after the loop, so the loop
			// does not skip entries. YIndex is set before removal, so gaps close up on the next
			// Update.
			for (int i = 0; i < mVisibleAchievements.Count; ++i)
			{
				if (mVisibleAchievements[i].Finished)
				{
					finished.Add(mVisibleAchievements[i]);
				}

				mVisibleAchievements[i].YIndex = i;
			}

			foreach (AchievementWindow win in finished)
			{
				mVisibleAchievements.Remove(win);
				Game.UI.RemoveWindow(win);
			}

			bool complete;

			if (Game.Instance.Initialised)
			{
				for (int i = 0; i < (int) Achievements.Awards.NumAchievements; ++i)
				{
					complete = CheckAchievement(i);
					if (complete) TryAwardAchievement(i);
					// An award held locally but not yet unlocked on Steam is reported again, which
					// covers awards earned while Steam was not ready.
					if (Game.Instance.SteamMode && IsAchievementAwarded(i) && !Game.Instance.Steam.IsAchievementUnlocked(i)) AwardSteamAchievement(i);
				}
			}

			// Runs every frame in Steam mode, even before the game is initialised.
			if (Game.Instance.SteamMode) ProcessSteamAchievements();
		}

		/// <summary>
		/// Checks to see if the achievement should be awarded yet.
		/// If not awarded go through each of the achievement types to check for awardeyness
		/// </summary>
		/// <param name="i"></param>
		private bool CheckAchievement(int i)
		{
			bool ret = false;

			// An award already granted always returns false, so it is never checked again.
			if (!IsAchievementAwarded( i ))
			{
				switch ((Awards) i)
				{
					case Awards.Starboretum:
						ret = CheckGameComplete( i );
						break;
					case Awards.Illuminator:
						ret = CheckDMMComplete( i );
						break;
					case Awards.Megalopolis:
						// Award checks from here on index per-level records directly, so those
						// arrays must hold at least 25 entries.
						ret = Game.Instance.DataRecorder.Records.mMaxSeedlingsOnOneAsteroid >= 4000;
						break;
					case Awards.Safety:
						// Needs both zero friendly tree deaths on level 23 and level 23 set in the
						// completion mask. A level never played also has a zero death count.
						ret = Game.Instance.DataRecorder.Records.mFriendlyTreesDiedRecords[23] == 0 && (Globals.P.LevelCompleteMask & (1 << 23)) != 0;
						break;
					case Awards.Lightyear:
						// Level 24 must be cleared in under 60*60 = 3600 seconds of recorded time.
						ret = (Globals.P.LevelCompleteMask & (1 << 24)) != 0 && Game.Instance.DataRecorder.Records.mLevelTimeRecords[24] < 60*60;
						break;
					case Awards.Lightsecond:
						double time = 0;
						// Adds up the times of levels 0 to 24. The total must be under 10*60*60 =
						// 36000 seconds.
						for (int x = 0; x < GameDataRecorder.NumLevels; x++)
						{
							time += Game.Instance.DataRecorder.Records.mLevelTimeRecords[x];
						}
						ret = Game.Instance.DataRecorder.Records.mGameCompleted && time < 10*60*60;
						break;
					case Awards.Pacifism:
						ret = Game.Instance.DataRecorder.Records.mEnemyDefenseTreesDestroyedRecords[16] == 0 && (Globals.P.LevelCompleteMask & (1<<16)) != 0 ;
						break;
					case Awards.Martyrdom:
						// These cases stay false here because CheckAsteroidStats awards them from
						// battle statistics.
						ret = false;	// Lose 300 friendly plants, handled in game..
						break;
					case Awards.Hero:
						int seedlings = 0;
						for ( int x = 0; x < GameDataRecorder.NumLevels; x++ )
						{
							seedlings += Game.Instance.DataRecorder.Records.mHiddenSeedlingsFoundRecords[x];
						}
						ret = seedlings >= 700;
						break;
					case Awards.Aggressor:
						ret = false;	// Destroy 200 hostile plants, handled in game..
						break;
					case Awards.Traveller:
						ret = Game.Instance.DataRecorder.Records.mAsteroidsDiscoveredBySS > 0;
						break;
					case Awards.Megatraveller:
						ret = Game.Instance.DataRecorder.Records.mMaxSuperSeedlingTravelDistance > 50000;
						break;
					case Awards.Gardener:
						ret = false; // 10 flowers, handled in game..
						break;
					case Awards.Minefield:
						ret = false; // 5 mines, handled in game..
						break;
					case Awards.Attrition:
						// 600 seconds, not own player asteroid, handled in game...
						ret = false;
						break;
					case Awards.Besieged:
						// 300 seconds own player asteroid, handled in game...
						ret = false;
						break;
					case Awards.Stalemate:
						// 900 seconds, with > 500 casualties, handled in game...
						ret = false;
						break;
					case Awards.Banzai:
						ret = Game.Instance.DataRecorder.Records.mEnemiesKilledInOneMineBlast >= 10;
						break;	
				}
			}
			return ret;
		}

		/// <summary>
		/// Asteroid stats...
		/// </summary>
		/// <param name="playerAsteroid">Player being attacked by anyone is true else non player being attacked</param>
		/// <param name="duration">Duration of attack</param>
		/// <param name="friendlydeaths"></param>
		/// <param name="hostiledeaths"></param>
		public void CheckAsteroidStats(bool playerAsteroid, float duration, int friendlydeaths, int hostiledeaths, int numFlowers, int numMines)
		{
			// Flower and mine counts only count on the player's own asteroid.
			if (playerAsteroid)
			{
				if (numFlowers >= 10)
				{
					this.TryAwardAchievement((int) Achievements.Awards.Gardener);
				}

				if (numMines >= 5)
				{
					this.TryAwardAchievement((int) Achievements.Awards.Minefield);
				}
			}

			if (Game.Instance.Initialised)
			{
				bool bAward;

				for (int i = 0; i < (int) Achievements.Awards.NumAchievements; i++)
				{
					switch ((Awards) i)
					{
						case Awards.Martyrdom:
							// The thresholds are strict: 301 friendly deaths or 201 hostile deaths
							// are needed.
							bAward = friendlydeaths > 300;
							break;
						case Awards.Hero:
							bAward = false;
							break;
						case Awards.Aggressor:
							bAward = hostiledeaths > 200;
							break;
						case Awards.Attrition:
							bAward = !playerAsteroid && duration >= 10*60;
							break;
						case Awards.Besieged:
							bAward = playerAsteroid && duration >= 5*60;
							break;
						case Awards.Stalemate:
							// Either side of the battle counts: 900 or more seconds and more than
							// 500 deaths in total.
							bAward = (duration >= 15*60) && (friendlydeaths + hostiledeaths > 500);
							break;
						default:
							bAward = false;
							break;
					}

					if (bAward)
					{
						this.TryAwardAchievement(i);
					}
				}
			}
		}

		/// <summary>
		/// Check to see if the achievement is ready to be awarded by steam or game or neither
		/// Award based on internal status and then report it to Steam
		/// </summary>
		/// <param name="i"></param>
		void TryAwardAchievement(int i)
		{
			if (!IsAchievementAwarded(i))
			{
				// When Steam is ready, only the Steam bit is set here. The local award follows
				// later, when ProcessSteamAchievements sees Steam report it unlocked. Otherwise
				// the award is granted locally at once.
				if (Game.Instance.SteamMode && Game.Instance.Steam != null && Game.Instance.Steam.IsInitialised() && Game.Instance.Steam.IsReadyToReportAchievements())
				{
					if ((mData.mSteamAchievementMask & (1 << i)) == 0)
					{
						this.AwardSteamAchievement(i);
					}
				}
				else
				{
					this.AwardAchievement(i);
				}
			}
		}

		/// <summary>
		/// Check DMM complete is used to give an achievement if complete
		/// </summary>
		/// <param name="i"></param>
		private bool CheckDMMComplete(int i)
		{
			if (Game.Instance.DataRecorder.Records.mDMMCompleted)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Check game complete is used to give an achievement if complete
		/// </summary>
		/// <param name="i"></param>
		private bool CheckGameComplete(int i)
		{
			if (Game.Instance.DataRecorder.Records.mGameCompleted)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Level cleared...
		/// </summary>
		public void OnLevelComplete(int level, bool DMM)
		{
		}

		/// <summary>
		/// Report the unlocked achievement to Steam
		/// </summary>
		/// <param name="achievement"></param>
		void AwardSteamAchievement(int achievement)
		{
			// The bit is set before the unlock call, so Update does not call UnlockAchievement
			// again for the same award while it is still pending.
			mData.mSteamAchievementMask |= (1 << achievement);
			Game.Instance.Steam.UnlockAchievement(achievement);
		}

		/// <summary>
		/// Check Steam to see if an achievement has been unlocked, this can happend through a reset of the playthrough...
		/// </summary>
		void ProcessSteamAchievements()
		{
			for (int i = 0; i < (int) Achievements.Awards.NumAchievements; ++i)
			{
				// Grants locally only awards that were sent from this save and that Steam confirms
				// as unlocked.
				if ((mData.mSteamAchievementMask & (1 << i)) != 0 && !IsAchievementAwarded(i) && Game.Instance.Steam.IsAchievementUnlocked(i) == true)
				{
					AwardAchievement(i);
				}
			}
		}

		/// <summary>
		/// Report the unlocked achievement internally
		/// </summary>
		/// <param name="achievement"></param>
		void AwardAchievement(int achievement)
		{
			mData.mAchievementMask |= (1 << achievement);

			// Saves before showing the pop-up, so the award is stored even if the window fails.
			Save();

			// The window's starting slot is its position in the list. Update renumbers the slots
			// as windows finish.
			AchievementWindow win = new AchievementWindow(achievement, mVisibleAchievements.Count);
			Game.UI.AddWindow(win);
			mVisibleAchievements.Add(win);
		}

		/// <summary>
		/// Is the current achievement awarded
		/// </summary>
		/// <param name="achievement"></param>
		/// <returns></returns>
		public bool IsAchievementAwarded(int achievement)
		{
			return (mData.mAchievementMask & (1 << achievement)) != 0;
		}

		/// <summary>
		/// Make the achievement secret
		/// </summary>
		/// <param name="achievement"></param>
		void MakeAchievementSecret(int achievement)
		{
			mSecretAchievements.Add(achievement);
		}

		/// <summary>
		/// Is the given achievement secret
		/// </summary>
		/// <param name="achievement"></param>
		/// <returns></returns>
		public bool IsAchievementSecret(int achievement)
		{
			return mSecretAchievements.Contains(achievement);
		}

		/// <summary>
		/// Load the achievement mask
		/// </summary>
		/// <returns></returns>
		public bool Load()
		{
			// If there is no file, Load returns false and leaves the current data untouched, so
			// every award starts unearned.
			if (!System.IO.File.Exists(mFilename))
			{
				return false;
			}

			bool ret = true;
			System.IO.FileStream readFile = new System.IO.FileStream(mFilename, System.IO.FileMode.Open);

			try
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter deserializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				deserializer.Binder = new DataBinder();
				mData = (Data) deserializer.Deserialize(readFile);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
				ret = false;
			}
			finally
			{
				readFile.Close();
			}

			return ret;
		}

		/// <summary>
		/// Save the achievement mask
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			bool ret = true;

			if (System.IO.File.Exists(mFilename))
			{
				// Deletes the old file first. If serializing then fails, the file may be left
				// incomplete or empty.
				System.IO.File.Delete(mFilename);
			}
			System.IO.FileStream writeFile = new System.IO.FileStream(mFilename, System.IO.FileMode.Create);

			try
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				serializer.Serialize(writeFile, mData);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				Console.WriteLine("Failed to serialize. Reason: " + e.Message);
				ret = false;
			}
			finally
			{
				writeFile.Close();
			}
			return ret;
		}
	}
}
