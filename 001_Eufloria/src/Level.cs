/*
 * Loads a level description as XML, from bytes or a file, and Create then builds the world from
 * it: asteroids, win and lose conditions with defaults, greeting, win and lose text, empire grace
 * timers, scripted events and the backdrop colour. Update is called each frame; it re-evaluates
 * every condition, decides Win, Lose or NotFinished, and announces a decided result with a sound
 * and a dialog after a three-second countdown. Calls must go LoadLevel, then Create, then Update
 * and RenderScreen; Create and Update do nothing until a document is loaded. Every step appends a
 * line to mLog, which RenderScreen prints at higher debug levels.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using System.Drawing;

namespace Eufloria
{
	// A class for managing the level goals, rules and creation.
	class Level
	{
		/// <summary>
		/// Update recomputes this on every call, so a result can move back to NotFinished if the
		/// board changes before the countdown ends.
		/// </summary>
		public enum EndResult
		{
			NotFinished,
			Win,
			Lose,
		}

		/// <summary>
		/// Null until a load succeeds; Create and Update both return at once while it is null.
		/// </summary>
		XmlDocument mLevelData = null;


		private EndResult mCurrentResult;
		/// <summary>
		/// Seconds left before a decided result is announced; held at 3 while undecided and left
		/// negative after the announcement so it happens once.
		/// </summary>
		private float mCountdownTimer;

		public EndResult Finished
		{
			get { return mCurrentResult; }
		}

		/// <summary>
		/// Collects one line per load, parse step and error; Reset leaves it alone, so lines from
		/// earlier loads are kept and all are printed.
		/// </summary>
		List<String> mLog = new List<String>();
		
		// Info
		List<String> mGreeting = new List<String>();

		// Winning and losing
		List<Condition> mWinConditions = new List<Condition>();
		List<String> mWinMessage = new List<String>();
		List<Condition> mLoseConditions = new List<Condition>();
		List<String> mLoseMessage = new List<String>();

		// Dynamics!
		List<GameEvent> mEvents = new List<GameEvent>();
		
		public Level()
		{
			Reset();
		}

		public void LoadLevel(Byte[] levelxml)
		{
			// Reset runs before parsing so rules from a previous level never mix with the new one;
			// malformed XML makes XmlDocument.Load throw, and nothing here catches it.
			Reset();
			mLog.Add("Loading level...");
			mLevelData = new XmlDocument();
			mLevelData.Load(new MemoryStream( levelxml ));
			mLog.Add("Level loading complete.");
		}

		public void LoadLevel(String filename)
		{
			Reset();
			mLog.Add("Loading level: " + filename + "...");
			// A missing file only adds a log line: the rules are already cleared by Reset, but
			// mLevelData is not replaced.
			if (File.Exists(filename))
			{
				mLevelData = new XmlDocument();
				mLevelData.Load(filename);
				mLog.Add("Level loading complete.");
			}
			else
			{
				mLog.Add("Could not locate file: " + filename);
			}
		}

		// Called on load.
		void Reset()
		{
			// Clears every parsed rule and message and refills the countdown; mLevelData and mLog
			// are kept.
			mCurrentResult = EndResult.NotFinished;
			mGreeting.Clear();
			mWinConditions.Clear();
			mWinMessage.Clear();
			mLoseConditions.Clear();
			mLoseMessage.Clear();
			mEvents.Clear();
			mCountdownTimer = 3.0f;
		}
		
		// Evaluate the win-lose conditions right now.
		public void Update(float time)
		{
			if (mLevelData == null)
				return;	// Nothing was loaded.

			// Check all rules...
            foreach (Condition w in mWinConditions)
            {
                // Each condition re-evaluates against the current board before its Satisfied flag
                // is read further down.
                w.Evaluate();
            }
            foreach (Condition l in mLoseConditions)
            {
                l.Evaluate();
            }

            // Evaluate level board state...
            mCurrentResult = EndResult.NotFinished;
				// Every win condition must hold; an empty win list counts as won, though Create
				// always adds a default rule.
				bool won = true;
				foreach(Condition c in mWinConditions)
				{
					if (!c.Satisfied)
					{
						won = false;
					}
				}
				if (won) mCurrentResult = EndResult.Win;
					
				// Lose is tested only when not won, so a board meeting both sets counts as a win,
				// and an empty lose list can never lose.
				if ( (!won) && (mLoseConditions.Count > 0))
				{
					bool lose = true;
					foreach(Condition c in mLoseConditions)
					{
						if (!c.Satisfied)
						{
							lose = false;
						}
					}

					if (lose)
					{
						mCurrentResult = EndResult.Lose;
					}
				}

				// While the game is undecided, keep the countdown topped up.
				if (mCurrentResult == EndResult.NotFinished)
				{
					// Refilling here means the three seconds start only from the moment a result
					// is first reached.
					mCountdownTimer = 3.0f;
				}
				else if (mCountdownTimer >= 0.0f)
				{
					// We've won or lost...
					mCountdownTimer -= time;
					// With 1-second steps after a win the timer goes 3, 2, 1, 0, -1, so the dialog
					// appears on the fourth decided update; afterwards the timer stays negative
					// and this branch is skipped.
					if (mCountdownTimer < 0.0f)
					{
						// The countdown has just run out.
						ColonyGame g = Game.Instance.ColonyGame;
						// In demo mode the countdown still runs out, but no sound or dialog is
						// produced.
						if ( !g.DemoMode)
						{
							switch (mCurrentResult)
							{
								case EndResult.Win:
									{
										g.PlayWinSound();
										// A single line is passed through Game.GetString and shown
										// as one string; several lines go to the list overload
										// unchanged.
										if (mWinMessage.Count == 1)
                                            g.ShowDialog(Game.GetString(mWinMessage[0]), true, false);
										else
											g.ShowDialog(mWinMessage, true, false);
										break;	
									}
								case EndResult.Lose:
									{
										g.PlayLoseSound();
										if (mLoseMessage.Count == 1)
											g.ShowDialog(Game.GetString(mLoseMessage[0]), true, false);
										else
											g.ShowDialog(mLoseMessage, true, false);
										break;
									}
							}
						}
					}
				}

			// Run events...
			foreach(GameEvent e in mEvents)
			{
				// Events run on every update, even after the level has been won or lost.
				e.Update(time);
			}
		}

		public void RenderScreen()
		{
			// y grows by one line height before each print, so the first line sits at y = lh in a
			// column 200 pixels from the right edge.
			int y = 0;
			int x = Game.Instance.ScreenWidth - 200;
			Color c = Color.Black;
			int lh = Game.Font.LineHeight;
			
			Game.Font.PrintString("WIN RULES:", x, y += lh, c);
			foreach(Condition con in mWinConditions)
			{
				Game.Font.PrintString(con.ToString(), x, y+=lh, c);
			}

			Game.Font.PrintString("LOSE RULES:", x, y += lh, c);
			foreach(Condition con in mLoseConditions)
			{
				Game.Font.PrintString(con.ToString(), x, y+=lh, c);
			}

			// The log is drawn only when DebugInfo exceeds 1, 32 pixels below the rules and 50
			// pixels further left.
			if (Game.Instance.ColonyGame.DebugInfo > 1 )
			{
				y = y + 32;
				x = x - 50;
				for(int i = 0; i < mLog.Count; ++i )
					Game.Font.PrintString(mLog[i], x, y+=lh, c);
			}

		}
		
		/// Creates the level from the xml file,
		/// including physical aspects and implicit game rules.
		public void Create()
		{
			if (mLevelData == null) return;	// No level was loaded!

			mLog.Add("Level creation phase begins.");

			ColonyGame g = Game.Instance.ColonyGame;
			
			// Asteroids are built before the rules and empires are read.
			ParseAsteroids(g);
			ParseConditions("win", mWinConditions);
			// With no usable win element, the default goal is that team 1 owns all asteroids.
			if (mWinConditions.Count == 0)  mWinConditions.Add(new Condition("Team 1 owns all asteroids"));
			ParseConditions("lose", mLoseConditions);
			if (mLoseConditions.Count == 0)
			{
				mLog.Add("Adding default lose conditions.");
				// Both default rules must hold for a loss, because Update needs every lose
				// condition satisfied: team 1 has neither Dyson trees nor seedlings.
				mLoseConditions.Add(new Condition("Team 1 owns 0 dysontrees"));
				mLoseConditions.Add(new Condition("Team 1 owns 0 seedlings"));
			}
			
			ParseMessage("greeting", mGreeting);
			
			ParseMessage("wintext", mWinMessage);
			if (mWinMessage.Count == 0)
			{
				mLog.Add("Adding default win message.");
				// The defaults have three lines with a blank middle one, so Update shows them
				// through the list overload rather than GetString.
				mWinMessage.Add("Congratulations.".ToUpper());
				mWinMessage.Add("");
				mWinMessage.Add("Your kind has prevailed against all others. The belt is secured.".ToUpper());
			}

			ParseMessage("losetext", mLoseMessage);
			if (mLoseMessage.Count == 0)
			{
				mLog.Add("Adding default lose message.");
				mLoseMessage.Add("Your kind has been eradicated.".ToUpper());
				mLoseMessage.Add("");
				mLoseMessage.Add("It will be another that becomes dominant in this belt.".ToUpper());
			}
			
			ParseEmpires(g);
			
			ParseEvents();
			
			ParseColour();

			mLog.Add("Level creation complete.");
			
			// The greeting dialog appears only if the level supplies one and the game is not in
			// demo mode.
			if ((mGreeting.Count > 0) && (!g.DemoMode))
				g.ShowDialog(mGreeting, true, false);
		}
		
		/// Changes the world backdrop colour.
		void ParseColour()
		{
			mLog.Add("Parsing backdrop colour.");
			// Retrieve the colour node...
			XmlNodeList colours = mLevelData.GetElementsByTagName("colour");
			foreach(XmlElement colour in colours)
			{
				// Only the first colour element is used, since the loop returns after it. Channels
				// are 0–255 and are divided by 255 with alpha kept, so r=255, g=128, b=0 gives
				// 1.0, about 0.502, 0. A missing attribute or bad number is not caught and throws
				// out of Create.
				float r = float.Parse(colour.Attributes["r"].Value);
				float gr = float.Parse(colour.Attributes["g"].Value);
				float b = float.Parse(colour.Attributes["b"].Value);

				Game.Instance.TargetBackdropColour = new ColorF(r/255.0f, gr/255.0f, b/255.0f, Game.Instance.TargetBackdropColour.A);
				return;
			}
		}
		
		void ParseMessage(String name, List<String> message)
		{
			// Every element with this tag adds its text attribute in document order; an element
			// without one throws out of Create.
			mLog.Add("Parsing message " + name);
			XmlNodeList lines = mLevelData.GetElementsByTagName(name);
			foreach(XmlElement c in lines)
			{
                message.Add(c.Attributes["text"].Value);
			}
		}
		
		void ParseEmpires(ColonyGame g)
		{
			mLog.Add("Parsing Empires");
			XmlNodeList empires = mLevelData.GetElementsByTagName("empire");
			
			// Each empire element is handled in its own try, so a missing team or grace attribute
			// or a bad number is logged and the remaining empires are still read.
			foreach(XmlElement emp in empires)
			{
				try
				{
					int team = int.Parse(emp.Attributes["team"].Value);
					mLog.Add("Parsing rule for team " + team + "...");
					EnemyAI ai = g.GetAI(team);
					if ( ai != null)
					{
						// Get the grace timer...
						ai.GraceTimer = float.Parse(emp.Attributes["grace"].Value);
					}
					else
					{
						mLog.Add("Team " + team + " not found!");
					}
				}
				catch (Exception ex)
				{
					mLog.Add("Error: " + ex.Message);
				}
			}

			mLog.Add("Parsing Empires complete.");
		}

		void ParseEvents()
		{
			mLog.Add("Parsing events");
			XmlNodeList events = mLevelData.GetElementsByTagName("event");
			mLog.Add("Found " + events.Count + " events.");
			// Each event element needs a script attribute; a missing one or a GameEvent
			// constructor failure is logged and that event skipped.
			foreach (XmlElement node in events)
			{
				try
				{
					GameEvent e = new GameEvent(node.Attributes["script"].Value);
					mEvents.Add(e);
					mLog.Add("Parsed event: " + node.Attributes["script"].Value);
				}
				catch (Exception ex)
				{
					mLog.Add("Error: " + ex.Message);
				}
			}
			
			mLog.Add("Parsing events complete.");
		}
		
		void ParseConditions(String scenario, List<Condition> condList)
		{
			mLog.Add("Parsing " + scenario + " conditions.");
			
			// The tag name is the scenario itself, so rules come from win or lose elements, each
			// carrying its rule text in an if attribute.
			XmlNodeList win = mLevelData.GetElementsByTagName(scenario);

			foreach (XmlElement node in win)
			{
				Condition c = null;
				try
				{
					// A missing if attribute leaves attrib null, and the resulting exception is
					// caught below, logged and the element skipped.
					XmlAttribute attrib = node.Attributes["if"];
					c = new Condition(attrib.Value);
					mLog.Add("Parsed rule \"" + attrib.Value + "\".");
					mLog.Add("Result: \"" + c.ToString() + "\".");
					condList.Add(c); //Adds this condition to the list of conditions.			
				}
				catch (Exception ex)
				{
					mLog.Add("Error in condition. (" + ex.Message + ")");
				}
			}
			mLog.Add("Parsing " + scenario + " conditions complete.");
		}
		
		void ParseAsteroids(ColonyGame g)
		{
			mLog.Add("Parsing asteroids.");
			XmlNodeList asteroids = mLevelData.GetElementsByTagName("asteroid");
			int num = asteroids.Count;
			mLog.Add("Found " + num + " asteroids.");
			int count = 0;
			foreach (XmlElement node in asteroids)
			{
				Asteroid a = null;
				try
				{
					XmlAttribute attrib = node.Attributes["pos"];
					String[] values = attrib.Value.Split(",".ToCharArray());
					// pos holds "x,y"; z is fixed at 0 and any further values are ignored.
					Vector3f pos = new Vector3f(float.Parse(values[0]), float.Parse(values[1]), 0);
					a = g.AddAsteroid(pos.X, pos.Y );
					// When AddAsteroid returns null nothing else is applied, yet count still
					// advances.
					if (a != null)
					{
						a.Position = pos;
						// Asteroids start immovable unless a static attribute says otherwise.
						a.Moveable = false;

						mLog.Add("Created asteroid " + count + " at (" + pos.X + ", " + pos.Y + ").");

						attrib = node.Attributes["attribs"];
						if (attrib != null)
						{
							String[] values1 = attrib.Value.Split(",".ToCharArray());
							Vector3f attribv = new Vector3f(float.Parse(values1[0]), float.Parse(values1[1]), float.Parse(values1[2]));

							a.Activate(new Attributes(attribv.X, attribv.Y, attribv.Z));
							mLog.Add("- with attributes (" + attribv.X + ", " + attribv.Y + ", " + attribv.Z + ")");
						}

						attrib = node.Attributes["radius"];
						if (attrib != null)
						{
							a.SetRadius(float.Parse(attrib.Value));
							mLog.Add("- overrode asteroid radius with the following value: " + attrib.Value.ToString());
						}

						attrib = node.Attributes["static"];
						if (attrib != null)
						{
							// static="false" gives Moveable true, and the log then reads "asteroid
							// is not static".
							a.Moveable = !(bool.Parse(attrib.Value));
							mLog.Add("- asteroid is" + ((a.Moveable)?(" not "):(" ")) + "static.");
						}
						
						attrib = node.Attributes["owner"];
						if (attrib != null)
						{
							int team = int.Parse(attrib.Value);
							a.Owner = team;
							mLog.Add("- owner is player " + team + ".");
							// The owning team sees the asteroid at once; a grace time is read only
							// with an owner and is registered with that team's AI.
							a.Reveal(team);
	
							XmlAttribute graceAttrib = node.Attributes["grace"];
							if (graceAttrib != null)
							{
								float graceTime = float.Parse(graceAttrib.Value);
								mLog.Add("- grace timer on this asteroid for player " + team + " of " + graceTime + "s.");
								EnemyAI ai = Game.Instance.ColonyGame.GetAI(team);
								ai.AddGraceTimer(graceTime, a);
							}
						}

						attrib = node.Attributes["maxtrees"];
						if (attrib != null)
						{
							int maxTrees = int.Parse(attrib.Value);
							a.TreeCap = maxTrees;
							mLog.Add("- set tree cap to " + maxTrees + " trees.");
						}

						attrib = node.Attributes["trees"];
						if (attrib != null)
						{
							// trees is "dysons,guns", so "2,1" adds two Dyson trees and one
							// defense tree; they take a.Owner, which is why owner is parsed first.
							String[] values1 = attrib.Value.Split(",".ToCharArray());
							int numDysons = int.Parse(values1[0]);
							int numGuns = int.Parse(values1[1]);
							
							for (int i = 0; i < numDysons; ++i)
							{
								a.AddStructure(StructureType.Dyson, a.Owner, true);
							}
							for (int i = 0; i < numGuns; ++i)
							{
								a.AddStructure(StructureType.Defense, a.Owner, true);								
							}
							
							mLog.Add("- added " + numDysons + " Dyson trees and " + numGuns + " defense trees.");
						}
						
						attrib = node.Attributes["maxarmy"];
						if (attrib != null)
						{
							int maxArmy = int.Parse(attrib.Value);
							a.SeedlingCap = maxArmy;
							mLog.Add("- set army cap to " + maxArmy + " seedlings.");
						}

						attrib = node.Attributes["spawncap"];
						if (attrib != null)
						{
							int maxSpawns = int.Parse(attrib.Value);
							a.SpawnCap = maxSpawns;
							mLog.Add("- set spawn cap to " + maxSpawns + " seedlings.");
						}

						attrib = node.Attributes["core"];
						if (attrib != null)
						{
							int maxCore = int.Parse(attrib.Value);
							a.MaxCoreHealth = maxCore;
							// Setting both values makes the asteroid start with a full core.
							a.CoreHealth = maxCore;
							mLog.Add("- set core hp to " + maxCore + ".");
						}

						attrib = node.Attributes["seedlings"];
						if (attrib != null)
						{
							int numSlings = int.Parse(attrib.Value);
							a.AddSeedlings(numSlings);
							mLog.Add("- added " + numSlings + " seedlings.");
						}


					
					}
				}
				catch (Exception ex)
				{
					// continue skips count++, so numbering counts only successful asteroids: if
					// the second of three fails it is logged as 1 and the third is also created as
					// 1. Settings applied before the failure remain on the asteroid.
					mLog.Add("Error in asteroid " + count + ": " + ex.Message);
					continue;
				}

				count++;
			}
			mLog.Add("Parsing asteroids complete.");
		}
	} // class Level
} // namespace Eufloria
