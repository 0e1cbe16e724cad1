/*
 * Runs the bottom-of-screen asteroid panel and the mouse interaction for picking asteroids and
 * sending seedlings between them. Each frame, Update reads the mouse and finds the highlighted
 * asteroid through the quad tree or a linear scan. It turns clicks, drags and releases into
 * selection, send-mode and send actions, rebuilds the route through the AsteroidNetwork, and sizes
 * and slides the panel. RenderWorld and DrawEmpire then draw world-space guides, and Draw paints
 * the screen overlays, stat text and button icons. The drawing methods show the per-frame fields
 * the last Update left, such as mSelectedAsteroid, mHighlightedAsteroid, mCurrentRoute,
 * mSendNumber and the drag and send-mode flags. Static flags shared by every instance decide which
 * buttons and info lines may appear.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Tao.OpenGl;

namespace Eufloria
{
	/// <summary>
	/// Its panes and buttons are added as child widgets in the constructor; Draw adds WorldPosition
	/// to their local X and Y to place text and icons on screen.
	/// </summary>
	class SelectionWindow : Jalromex.UI.Window
	{
		/// <summary>
		/// Sizes the static mDrawVerts buffer at 96 * 4 = 384 vertices; DrawFilledCircleMask clamps
		/// its section count to at most 32, so it stays well inside that buffer.
		/// </summary>
		private const int mMaxNumSectionsToDraw = 96;
		/// <summary>
		/// Number of highlight slots in the ring searched by RenderWorld, and also the default
		/// minimum number of sections in DrawFilledCircleMask.
		/// </summary>
		private const int mNumHightlights = 24;

		/// <summary>
		/// Moves toward 1 while RenderWorld is in route mode and toward 0 otherwise, by 10% of the
		/// remaining gap per call; starting from 0, three route-mode calls give 0.1, 0.19 and
		/// 0.271.
		/// </summary>
		public float NoFlyAlpha;

		/// <summary>
		/// Shared by every instance; when false, Update sets mDistCheckPassed true after its own
		/// checks, so send range no longer blocks release sends or the count label in Draw.
		/// </summary>
		public static bool EnableDistanceLimit = true;

		/// <summary>
		/// Draw overwrites the backing field from the filter window's Filter on every call, and
		/// Deselect sets it to -1, so a value set here only lasts until the next Draw.
		/// </summary>
		public int FilterMode
		{
			get { return mFilterMode; }
			set { mFilterMode = value; }
		}

		/// <summary>
		/// Path finder used by Update to build mCurrentRoute; Update ticks it once per call before
		/// any route is requested.
		/// </summary>
		AsteroidNetwork mNetwork;
		///<summary> have to be able to set this sometimes for save/load
		/// </summary>
		internal AsteroidNetwork Network
		{
			get { return mNetwork; }
			set { mNetwork = value; }
		}

		/// <summary>
		/// Null when nothing is selected; Deselect clears it, and Update replaces it with the
		/// current asteroid of a selected super seedling.
		/// </summary>
		public Asteroid SelectedAsteroid { get { return mSelectedAsteroid; } }

		/// <summary>
		/// Permission flags shared by every instance: index 0 gates the Dyson tree button, 1 the
		/// defense tree button, 2 the flower seeder button and 3 the flower defense button. A false
		/// flag only stops Update from showing that button; ResetButtons sets all four back to
		/// true.
		/// </summary>
		static private bool[] mAllowButton = new bool[] { true, true, true, true };

		/// <summary>
		/// In the DarkMode level type the flag is forced to true whatever the caller passes; the
		/// other three button setters follow the same rule on their own index.
		/// </summary>
		static public void SetDysonTreeButtonAvailable(bool available)
		{
			// this is a bit hacky
			if (Game.Instance.ColonyGame.LevelType == Game.LevelType.DarkMode)
				available = true;

			mAllowButton[0] = available;
		}

		static public bool GetDysonTreeButtonAvailable()
		{
			return mAllowButton[0];
		}

		static public void SetDefenseTreeButtonAvailable(bool available)
		{
			// this is a bit hacky
			if (Game.Instance.ColonyGame.LevelType == Game.LevelType.DarkMode)
				available = true;

			mAllowButton[1] = available;
		}

		static public bool GetDefenseTreeButtonAvailable()
		{
			return mAllowButton[1];
		}

		static public void SetFlowerSeederButtonAvailable(bool available)
		{
			// this is a bit hacky
			if (Game.Instance.ColonyGame.LevelType == Game.LevelType.DarkMode)
				available = true;

			mAllowButton[2] = available;
		}

		static public bool GetFlowerSeederButtonAvailable()
		{
			return mAllowButton[2];
		}

		static public void SetFlowerDefenseButtonAvailable(bool available)
		{
			// this is a bit hacky
			if (Game.Instance.ColonyGame.LevelType == Game.LevelType.DarkMode)
				available = true;

			mAllowButton[3] = available;
		}

		static public bool GetFlowerDefenseButtonAvailable()
		{
			return mAllowButton[3];
		}

		/// <summary>
		/// Info-line flags shared by every instance and read in Draw: 0 shows the tree count, 1 the
		/// enemy count, 2 core energy and 3 the attribute bars. The name and seedling count are
		/// drawn whatever these hold.
		/// </summary>
		static public bool[] mShowInfo = new bool[] { true, true, true, true };
		/// <summary>
		/// Like the button setters, DarkMode forces the flag true; the three info setters below do
		/// the same for their own index.
		/// </summary>
		static public void SetTreeInfoAvailable(bool available)
		{
			if (Game.Instance.ColonyGame.LevelType == Game.LevelType.DarkMode)
				available = true;
			mShowInfo[0] = available;
		}
		static public void SetEnemyInfoAvailable(bool available)
		{
			if (Game.Instance.ColonyGame.LevelType == Game.LevelType.DarkMode)
				available = true;
			mShowInfo[1] = available;
		}
		static public void SetCoreInfoAvailable(bool available)
		{
			if (Game.Instance.ColonyGame.LevelType == Game.LevelType.DarkMode)
				available = true;
			mShowInfo[2] = available;
		}
		static public void SetAttribsInfoAvailable(bool available)
		{
			if (Game.Instance.ColonyGame.LevelType == Game.LevelType.DarkMode)
				available = true;
			mShowInfo[3] = available;
		}
		/// <summary>
		/// Restores all eight flags in one pass; both arrays have exactly four entries, so one
		/// index covers a button flag and an info flag together.
		/// </summary>
		static public void ResetButtons()
		{
			for(int i = 0;i < 4; i++)
				mAllowButton[i] = mShowInfo[i]=true;
		}

		/// <summary>
		/// Removes the filter window created in the constructor from the UI; this window and its
		/// own child widgets are not removed here.
		/// </summary>
		public void Shutdown()
		{
			Game.UI.RemoveWindow( mFilterWindow );
		}


		Asteroid mSelectedAsteroid;
		/// <summary>
		/// Asteroids on the network path to the current target; the last entry is the route's end
		/// and serves as the sending origin for range checks. Update clears and refills it near its
		/// end, so click handling earlier in Update still sees the previous frame's route.
		/// </summary>
		List<Asteroid> mCurrentRoute = new List<Asteroid>();

		/// <summary>
		/// Asteroid under the mouse this frame, or the target of a selected super seedling; reset
		/// to null before each Update's pick step.
		/// </summary>
		Asteroid mHighlightedAsteroid;
		/// <summary>
		/// Seedlings to send, kept as a float so holding the right button can add fractional
		/// amounts each frame; it is truncated with (int) wherever it is sent or shown and clamped
		/// to mNumAvailableAgents in Update.
		/// </summary>
		float mSendNumber;
		/// <summary>
		/// Growth rate for mSendNumber while the right button is held in send mode: it rises by 0.1
		/// per frame and goes back to 0 as soon as the button is released.
		/// </summary>
		float mSendVel;
		/// <summary>
		/// Counts Draw calls during a flash; the send label shows on 3 of every 5 calls, when
		/// mFlash % 5 is 0, 1 or 2.
		/// </summary>
		int mFlash = 0;
		/// <summary>
		/// Seconds left in the post-send flash; each send sets it to 1 and Update counts it down.
		/// </summary>
		float mFlashTime = 0;
		Jalromex.Maths.Vector3f mFlashPos = new Jalromex.Maths.Vector3f();
		/// <summary>
		/// Number of seedlings the last send actually moved, as returned by the send call, shown at
		/// mFlashPos during the flash.
		/// </summary>
		int mLastSendNumber = 0;
		/// <summary>
		/// Set when a super seedling is sent along a route; Draw then shows that entity's icon
		/// instead of a number, and clears the field once the flash ends.
		/// </summary>
		GameEntity mLastSentEntity = null;

		/// <summary>
		/// True when the selected asteroid has at least one available seedling under the current
		/// filter; recomputed each Update.
		/// </summary>
		bool mAnyAgents = false;
		/// <summary>
		/// Send distance of the route's last asteroid, refreshed by Update whenever an asteroid is
		/// selected.
		/// </summary>
		float mSendDist = 10;

		/// <summary>
		/// A left-button drag out of the selected asteroid is in progress; the send count follows
		/// the drag distance.
		/// </summary>
		bool mDragged = false;
		/// <summary>
		/// A right-button drag from the selected asteroid is in progress; releasing over the same
		/// asteroid enters send mode with a count of 1.
		/// </summary>
		bool mRightDragged = false;
		/// <summary>
		/// Set when the press that started the drag also made the selection; a drag-send on release
		/// then deselects it.
		/// </summary>
		bool mSelectedThisDrag = false;
		/// <summary>
		/// Seedlings available on the selected asteroid, counting only those with the filter
		/// window's attribute when a filter is set.
		/// </summary>
		int mNumAvailableAgents = 0;
		/// <summary>
		/// Waiting for a click on a target after a drag or right-drag; a left press, or a right
		/// press outside send mode, ends it, while right presses inside send mode raise the count.
		/// </summary>
		bool mSendMode = false;
		/// <summary>
		/// Whether the current target is in range; set by Update and read when a release sends
		/// seedlings, in RenderWorld, and when Draw decides to show the count.
		/// </summary>
		bool mDistCheckPassed = false;
		/// <summary>
		/// Starting width; from the first Update on it holds 600 minus two button widths.
		/// </summary>
		float mDefaultWidth = 640;
		bool mShowFlowerButtons = false;
		/// <summary>
		/// Slide state from 0, hidden below the screen, to 1, fully shown; Update moves it at 1.5
		/// per second.
		/// </summary>
		float mSlideTimer = 1;
		/// <summary>
		/// Extra width for visible buttons, eased toward its target each frame in Update.
		/// </summary>
		float mAddedWidth = 0;
		float mActualWidth = 0;

		/// <summary>
		/// Attributes used to draw the button icons; Draw eases them 10% per call toward the
		/// selected asteroid's attributes, so icons shift gradually when the selection changes.
		/// </summary>
		Attributes mSeedlingData = new Attributes( 0.5f, 0.5f, 0.5f );

		/// <summary>
		/// Tooltip panes in constructor order: 0 seedlings, 1 name, 2 core, 3 attributes, 4 trees.
		/// Draw reads them by these indices to place text, so the order of the Add calls must be
		/// kept.
		/// </summary>
		List<Jalromex.UI.Pane> mPanes = new List<Jalromex.UI.Pane>();

		Jalromex.UI.Button mButtonSeeder;
		Jalromex.UI.Button mButtonDefend;
		Jalromex.UI.Button mButtonFlowerSeeder;
		Jalromex.UI.Button mButtonFlowerDefend;

		/// <summary>
		/// Static scratch buffers shared by every instance; their contents only matter within a
		/// single DrawFilledCircleMask call.
		/// </summary>
		static Jalromex.Maths.Vector3f[] mDrawVerts = new Jalromex.Maths.Vector3f[mMaxNumSectionsToDraw*4];
		static Jalromex.Maths.Vector3f[] mDrawVerts2 = new Jalromex.Maths.Vector3f[3];
		static Jalromex.Maths.Vector2f[] mTexVerts = new Jalromex.Maths.Vector2f[3];
		/// <summary>
		/// Scratch ring of 64 points rebuilt by each DrawCircle call; its length sets the number of
		/// sections.
		/// </summary>
		Jalromex.Maths.Vector3f[] mRingVerts = new Jalromex.Maths.Vector3f[64];

		/// <summary>
		/// The send circle radius is the smaller of 100 screen pixels converted to world units and
		/// the world cap, which Update sets to 60% of the minimum send distance.
		/// </summary>
		float mSendCircleRadiusMaxScreen = 100;
		float mSendCircleRadiusMaxWorld = 500;
		float mSendCircleRadius = 100;

		/// <summary>
		/// Highlight slots, each tied to one entity: all are updated every frame, RenderWorld
		/// reuses a slot once its Size drops below 1, and Draw shows those with Size above 1.
		/// </summary>
		Highlight[] mHighlights = new Highlight[mNumHightlights];
		int mCurrentHighlight = 0;

		/// <summary>
		/// Entity highlighted on the previous RenderWorld call; the slot search only runs when this
		/// changes.
		/// </summary>
		GameEntity mPreviousDrawHighlight = null;

		/// <summary>
		/// Counts down in Update; a second click while it is above 0 is treated as a double click,
		/// and each arming lasts mDoubleClickTime of 0.5 seconds.
		/// </summary>
		float mDoubleClickTimer = 0;
		float mDoubleClickTime = 0.5f;

		/// <summary>
		/// -1 means no attribute filter.
		/// </summary>
		int mFilterMode = -1;

		AttributeSelectionWindow mFilterWindow;

		/// <summary>
		/// Builds the 640 by 72 panel centred at the bottom of the screen, its five tooltip panes
		/// hidden until an asteroid is selected, the highlight slots and five right-anchored
		/// buttons. The filter window is created here and hidden.
		/// </summary>
		public SelectionWindow( Jalromex.UI.UI ui, Jalromex.UI.Widget parent, Rectangle rect )
			: base( ui, parent, rect )
		{
			mFilterWindow = new AttributeSelectionWindow( this );
			mFilterWindow.Hide();

			mNetwork = new AsteroidNetwork(Game.Instance.ColonyGame);

			Width = (int)mDefaultWidth;
			Height = 72;

			mLocalRect.Y = Game.Instance.ScreenHeight - Height;
			mLocalRect.X = Game.Instance.ScreenWidth / 2 - Width / 2;

			Moveable = false;
			HasCloseButton = false;
			HasHideButton = false;


			// Right box
			Rectangle r = new Rectangle( 200, 32, 200, 36 );
			// Added first, so it is mPanes[0], where Draw writes the seedling and enemy counts.
			mPanes.Add( AddToolTipPane( Game.GetString( "SeedlingsTooltip" ), r ) );


			// Left box
			r = new Rectangle( 8, 4, 200, 18 );
			// mPanes[1], where Draw writes the asteroid name or the undiscovered text.
			mPanes.Add( AddToolTipPane( Game.GetString( "NameTooltip" ), r ) );


			r = new Rectangle( 200, 4, 200, 18 );
			// mPanes[2], where Draw writes core energy.
			mPanes.Add( AddToolTipPane( Game.GetString( "CoreTooltip" ), r ) );

			r = new Rectangle( 8, 30, 200, 48);
			// mPanes[3], the origin of the three attribute bars.
			mPanes.Add( AddToolTipPane( Game.GetString( "AttribsTooltip" ), r ) );


			// Structs
			r = new Rectangle( 200, 18, 200, 18 );
			// mPanes[4], where Draw writes the tree count.
			mPanes.Add( AddToolTipPane( Game.GetString( "TreesTooltip" ), r ) );



			// Panes stay hidden until a selection is made; Deselect hides them again.
			foreach( Jalromex.UI.Pane p in mPanes )
			{
				p.Hide();
			}


			for( int i = 0; i<mNumHightlights; ++i )
			{
				mHighlights[i] = new Highlight();
			}


//***	ADD buttons
			int bwidth = 70;
			// Indices 0 to 4 set both each button's distance from the right edge and the code its
			// release message carries, so the index decides which StructButtons case in
			// ReceiveMessage the button triggers.
			mButtonFlowerSeeder = AddButton( bwidth, 4, null, Game.GetString( "FlowerButtonTT" ) );
			mButtonFlowerDefend = AddButton( bwidth, 3, null, Game.GetString( "MineButtonTT" ) );

			mButtonSeeder = AddButton( bwidth, 2, null, string.Format( Game.GetString( "DysonButtonTT" ), Globals.Structures.TreeCost ) );
			mButtonDefend = AddButton( bwidth, 1, null, string.Format( Game.GetString( "DefenseButtonTT" ), Globals.Structures.TreeCost ) );

			Jalromex.UI.Button b = AddButton( bwidth, 0, null, Game.GetString( "PauseButtonTT" ) );
			// The menu button's text is set after AddButton, which gave it null text like the
			// others.
			b.Text = Game.GetString( "MENU" );


		}

		Jalromex.UI.Pane AddToolTipPane(string tooltip, Rectangle r)
		{
			Jalromex.UI.Pane pa = new Jalromex.UI.Pane(Manager, this, r);
			pa.Tooltip = tooltip;
			AddWidget(pa);
			return pa;
		}

		/// <summary>
		/// Creates a button 8 pixels shorter than the window, anchored bottom-right, whose release
		/// sends a SelectionWindowArgs carrying i back to this window.
		/// </summary>
		Jalromex.UI.Button AddButton( int width, int i, string text, string tooltip )
		{
			Jalromex.UI.Button b = new Jalromex.UI.Button( Manager, this, new Rectangle( 0, 0, width, Height - 8 ) );
			b.Text = text;
			b.TextSize = 2.0f;
			b.Tooltip = tooltip;

			b.Sticky = false;
			b.OnReleasedMessage = new SelectionWindowArgs( i ).WithDestinationWidget( this );


			// Buttons sit side by side from the right edge, width + 2 apart: with width 70, index
			// 0 is 6 pixels from the right, 1 is 78, 2 is 150, 3 is 222 and 4 is 294.
			uint offset = (uint)( i  * (width + 2) + 6 );

			b.AnchorOffsetRight = offset;
			b.AnchorH = Jalromex.UI.AnchorH.Right;
			b.AnchorOffsetBottom = 4;
			b.AnchorV = Jalromex.UI.AnchorV.Bottom;

			AddWidget( b );
			
			return b;
		}


		/// <summary>
		/// Matches the index carried by a button release against StructButtons; every message,
		/// handled or not, is then passed on to the base window.
		/// </summary>
		public override bool ReceiveMessage( Jalromex.UI.Widget SourceWidget, Jalromex.UI.UiEventArgs message )
		{
			if( message is SelectionWindowArgs )
			{
				int code = (int)( (SelectionWindowArgs)message ).Result;

				switch( code )
				{
				case ( int )StructButtons.Menu:
					Game.Instance.ColonyGame.TryTogglePause();
					break;

				case ( int )StructButtons.SowSeedling:
					// Sowing needs a selection; the request for one Dyson structure goes to the
					// asteroid, which decides whether it can be built.
					if( mSelectedAsteroid != null )
						mSelectedAsteroid.CreateStructureFromSeedlings( 1, StructureType.Dyson );
					break;

				case ( int )StructButtons.SowMissile:
					if( mSelectedAsteroid != null )
						mSelectedAsteroid.CreateStructureFromSeedlings( 1, StructureType.Defense );
					break;

				case ( int )StructButtons.EnhanceDysonTree:
					// Enhancing needs a Dyson tree and at least one human flower on the asteroid;
					// a random flower is planted into the oldest Dyson tree and a sound plays.
					if( mSelectedAsteroid != null && mSelectedAsteroid.GetNumDysonTrees( false ) > 0 )
					{
						List<Flower> list = mSelectedAsteroid.Flowers( Empire.HumanFaction );

						if( list.Count > 0 )
						{
							Flower f = list[ Game.GameRandom.Next( list.Count ) ];

							StructureSeeder t = mSelectedAsteroid.GetOldestDysonTree( false );

							if( t != null )
							{
								f.Plant( t );

								// The sound plays only when effect volume times tree volume
								// truncates to a positive integer, so a product below 1 is silent.
								int v = (int)( Globals.P.SoundEffectVolume * Globals.Structures.SoundVolume );
								if( v > 0 )
									Game.Instance.TreeSounds.PlaySound( "enhdys", v );
							}
						}
					}
					break;

				// Same as the Dyson case, but the flower goes into the oldest defense tree and a
				// different sound plays.
				case ( int )StructButtons.EnhanceMissileTree:
					if( mSelectedAsteroid != null && mSelectedAsteroid.GetNumDefenseTrees( false ) > 0 )
					{

						List<Flower> list = mSelectedAsteroid.Flowers( Empire.HumanFaction );

						if( list.Count > 0 )
						{
							Flower f = list[ Game.GameRandom.Next( list.Count ) ];

							StructureDefense t = mSelectedAsteroid.GetOldestDefenseTree( false );

							if( t != null )
							{
								f.Plant( t );
								int v = (int)( Globals.P.SoundEffectVolume * Globals.Structures.SoundVolume );
				
								if( v > 0 )
									Game.Instance.TreeSounds.PlaySound( "enhdef", v );
							}

						}
					}


					break;


				}
			}

			return base.ReceiveMessage( SourceWidget, message );
		}

		/// <summary>
		/// Adds nothing to the base handling; the mouse work for this window happens in Update.
		/// </summary>
		public override bool HandleInput( Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse )
		{
			return base.HandleInput( keys, mouse );
		}

		/// <summary>
		/// Per-frame driver: ticks timers, the network and highlights, shows or hides buttons,
		/// picks the highlighted asteroid, handles presses, drags and releases, rebuilds the route,
		/// checks send range, then sizes and positions the panel. Selection and send handling read
		/// the route and range state from the previous frame, since both are rebuilt only
		/// afterwards.
		/// </summary>
		public void Update( float time )
		{
			mDoubleClickTimer -= time;
			// Recomputed every frame from the current minimum send distance.
			mSendCircleRadiusMaxWorld = Globals.Asteroids.MinSendDistance * 0.6f;

			mShowFlowerButtons = false;

			mNetwork.Update( time );

			for( int i = 0; i<mNumHightlights; ++i )
			{
				mHighlights[i].Update( time );
			}

			ColonyGame game = Game.Instance.ColonyGame;

			float scale = game.Camera.Scale;
			Jalromex.Maths.Vector3f ms = game.Camera.GetMouseWorldPos();

			Asteroid tempastr = null;

			// A selection whose asteroid has become inactive is dropped before anything else reads
			// it.
			if( mSelectedAsteroid != null )
			{
				// check this
				if( !mSelectedAsteroid.Active )
				{
					Deselect();
				}
			}


			// get currently highlighted asteroid
			if( mSelectedAsteroid != null )
			{
				// cheat
				if (Game.Instance.DebugMenusEnabled && Game.Keys.KeyJustPressed(SdlDotNet.Input.Key.T))
				{
					mSelectedAsteroid.Reveal(Empire.HumanFaction);
				}

				// Flower buttons are allowed only when the human faction has flowers on the
				// selected asteroid; the flag was cleared at the top of this Update.
				if( mSelectedAsteroid.Flowers( Empire.HumanFaction ).Count > 0 )
				{
					mShowFlowerButtons = true;
				}

				// With a selection the panel slides in; from 0 it reaches 1 after about 0.67
				// seconds (1 / 1.5).
				if( mSlideTimer < 1 )
				{
					mSlideTimer += time * 1.5f;
					if( mSlideTimer > 1 )
						mSlideTimer = 1;
				}

				// Tree buttons appear when the human faction owns and sees the asteroid, or when
				// it is barren and visible; a button whose permission flag is false is not shown
				// here.
				bool anyStructs = mSelectedAsteroid.Owner == Empire.HumanFaction && mSelectedAsteroid.IsVisible( Empire.HumanFaction );
				if( mSelectedAsteroid.IsBarren() && mSelectedAsteroid.IsVisible() )
					anyStructs = true;

				if( anyStructs )
				{
					if( mAllowButton[1] )
						mButtonDefend.Show();
					if( mAllowButton[0] )
						mButtonSeeder.Show();
				}
				else
				{
					mButtonDefend.Hide();
					mButtonSeeder.Hide();
				}
			}
			else
			{
				// Without a selection the panel slides out only when the AutoHide preference is
				// non-zero; otherwise it keeps its position.
				if( Globals.P.AutoHide != 0 && mSlideTimer > 0 )
				{
					mSlideTimer -= time * 1.5f;
					if( mSlideTimer < 0 )
						mSlideTimer = 0;
				}

				mButtonDefend.Hide();
				mButtonSeeder.Hide();
			}

			// percent is the share of Height pushed below the screen: mSlideTimer 1 gives 0 (fully
			// shown), 0 gives 1 (fully hidden), and 0.5 gives 1 - sin(pi/4) ≈ 0.29, so about 21 of
			// 72 pixels are hidden.
			float percent = 1 - (float)Math.Sin( mSlideTimer * Math.PI * 0.5 );

			int height = (int)( Height * percent );


			if( mFlashTime > 0 )
			{
				mFlashTime -= time;
			}


			// Per-frame pick results are reset here and rebuilt below.
			mHighlightedAsteroid = null;
			mAnyAgents = false;
			mNumAvailableAgents = 0;

			if( mSelectedAsteroid != null )
			{
				// A filter other than -1 counts only seedlings with that attribute, so drag
				// fractions and the send clamp use the filtered number.
				if( mFilterWindow.Filter != -1 )
					mNumAvailableAgents = mSelectedAsteroid.GetNumSeedlingsWithAttrib( mFilterWindow.Filter, Empire.HumanFaction );
				else
					mNumAvailableAgents = mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction );

				if( mNumAvailableAgents > 0 )
				{
					mAnyAgents = true;
				}
			}


			Rectangle r = WorldRect;

			// Picking only happens when the mouse is outside this panel, so the panel cannot
			// highlight an asteroid behind it.
			if( !r.Contains( Game.Mouse.Position.X, Game.Mouse.Position.Y ) )
			{
				Jalromex.Maths.Vector3f mousepos = game.Camera.GetMouseWorldPos();


				// disable while clicking it calcs as you drag off the asteroid
				if( !mDragged && !mRightDragged )
				{
					// find a structure
					Jalromex.Maths.Vector2f m = new Jalromex.Maths.Vector2f( mousepos.X, mousepos.Y );

					// Without a drag, the quad tree is walked from the leaf at the mouse up
					// through each parent, so entities stored in larger nodes are also considered.
					for( QuadTree node = Game.Instance.ColonyGame.QuadTree.Locate( m ); node != null; node = node.Parent )
					{
						// Distance trackers restart at 10000 for each node, so a hit in a parent
						// node can replace one found lower down.
						float de = 10000;
						float db = de;

						foreach( GameEntity e in node.Entities )
						{
							if( e.Type == GameEntity.EntityType.Asteroid )
							{
								// With no send count, TrySelect decides the hit and writes db; the
								// asteroid also needs the mouse inside its radius and the camera
								// scale strictly between its zoom limits.
								if( mSendNumber == 0 )
								{
									if( e.TrySelect( mousepos, ref db ) )
									{
										if( db < de && scale > e.MinZoomSelect && scale < e.MaxZoomSelect )
										{
											float r2 = e.Radius;
											Jalromex.Maths.Circle c = new Jalromex.Maths.Circle( new Jalromex.Maths.Vector2f( e.Position.X, e.Position.Y ), r2 );

											if( c.Contains( new Jalromex.Maths.Vector2f( mousepos.X, mousepos.Y ) ) )
											{
												mHighlightedAsteroid = (Asteroid)e;
											}
										}
									}

									// de takes db after every TrySelect call, so a later asteroid
									// must beat the last tried distance, not only the last
									// accepted one.
									de = db;
								}
								else
								{
									// While a send count is set, only asteroids the human faction
									// can send to are picked, the nearest centre winning among
									// those containing the mouse.
									Asteroid a = (Asteroid)e;
									if( a.IsSendable( Empire.HumanFaction ) )
									{
										Jalromex.Maths.Vector3f m2 = mousepos - a.Position;
										db = m2.Length;
										if( db < a.Radius && scale > a.MinZoomSelect && scale < a.MaxZoomSelect && db < de )
										{
											mHighlightedAsteroid = a;
											de = db;
										}
									}
								}
							}
							else if( e.Selectable )
							{
								// only calculate when needed
								if( Game.Mouse.LButtonJustPressed )
								{
									// The distance TrySelect writes into db here is not used to
									// highlight these entities.
									e.TrySelect( mousepos, ref db );
								}
							}
						}
					}
				}
				else
				{
					// During a drag the quad tree is skipped; every asteroid is checked, and the
					// nearest sendable one containing the mouse within its zoom range wins.
					int num = game.Asteroids.Count;
					tempastr = null;
					float nearestdist = 1000000000;
					for( int i = 0; i < num; ++i )
					{
						Asteroid a = game.Asteroids[ i ];
						if( a.IsSendable( Empire.HumanFaction ) )
						{
							float temp = 0;

							Jalromex.Maths.Vector3f m = mousepos - a.Position;

							temp = m.Length;
							if( temp < a.Radius && scale > a.MinZoomSelect && scale < a.MaxZoomSelect )
							{
								if( tempastr == null )
								{
									tempastr = a;
									nearestdist = temp;
								}
								else if( temp < nearestdist )
								{
									tempastr = a;
									nearestdist = temp;
								}
							}
						}
					}

					if( tempastr!=null )
					{
						mHighlightedAsteroid = tempastr;
					}
				}
			}


			// Example: with a world cap of 300 and camera scale 2, min(300, 100 / 2) gives a send
			// circle radius of 50 world units.
			float maxDist = Math.Min( mSendCircleRadiusMaxWorld, mSendCircleRadiusMaxScreen / scale );
			mSendCircleRadius = maxDist;

			// A right press enters this branch only outside send mode; inside send mode it raises
			// the count further down instead.
			if( Game.Mouse.LButtonJustPressed || ( Game.Mouse.RButtonJustPressed && !mSendMode ) )
			{
				bool sent = false;
				bool temp = false;
				if( mSelectedAsteroid != null )
				{

//** HANDLE DOUBLE CLICK ON ASTEROID

					if( mDoubleClickTimer > 0 )
					{
						// The first click arms the timer; a second click within it on the same
						// visible selected asteroid opens the filter window and sets sent, which
						// keeps the filter window from being hidden below.
						if( mSelectedAsteroid == mHighlightedAsteroid && mSelectedAsteroid.IsVisible( Empire.HumanFaction ) )
						{
							// this is the open filter window behaviour
							OnDoubleClickSuccess();

							sent = true;
							mDoubleClickTimer = 0;
						}
					}
					else
					{
						mDoubleClickTimer = mDoubleClickTime;
					}



//** HANDLE SENDING
					if( mHighlightedAsteroid != mSelectedAsteroid && mAnyAgents && mSendMode )
					{
						// In send mode with agents and a different target, mSendNumber seedlings
						// are sent if the target passes the route and range checks below.
						if( mHighlightedAsteroid != null )
						{
							bool distok = false;

							// The target is accepted when there is no route, when it is the
							// route's end, or when the route has a single entry; the route's end,
							// or the selection when there is no route, must also be able to send
							// to it.
							if( mCurrentRoute != null && mCurrentRoute.Count > 0 )
							{
								if( mHighlightedAsteroid == mCurrentRoute[ mCurrentRoute.Count - 1 ] || mCurrentRoute.Count==1 )
								{
									distok = true;
								}
							}
							else
							{
								distok = true;
							}

							Asteroid t = mSelectedAsteroid;

							if( mCurrentRoute != null && mCurrentRoute.Count > 0 )
							{
								t = mCurrentRoute[ mCurrentRoute.Count - 1 ];
							}

							if( !t.CanSendTo( mHighlightedAsteroid ) )
							{
								distok = false;
							}

							if( distok )
							{
								int sentseeds = 0;
								// The filtered or unfiltered send returns how many seedlings left,
								// which the flash label shows.
								if( mFilterWindow.Filter != -1 )
									sentseeds = mSelectedAsteroid.SendSeedlingsToTargetWithAttrib( mFilterWindow.Filter, Empire.HumanFaction, (int)mSendNumber, mHighlightedAsteroid );
								else
									sentseeds = mSelectedAsteroid.SendSeedlingsToTarget( Empire.HumanFaction, (int)mSendNumber, mHighlightedAsteroid );
							
								// Channel 0 of the send sounds is cleared before the send sound
								// plays.
								Game.Instance.SendSounds.KillChannel( 0 );
								int v = (int)( Globals.P.SoundEffectVolume * Globals.Asteroids.SendVolume );
								Game.Instance.SendSounds.PlaySound( "send", v );

								// temp blocks the selection change below, so the asteroid just
								// sent to does not become selected.
								temp = true;
								mFlashTime = 1;
								mLastSendNumber = sentseeds;
								mFlashPos = mHighlightedAsteroid.Position;

								mFilterWindow.Hide();
								mFilterWindow.Reset();
							}
						}
					}
					else
					{
						// A press on the selected, visible asteroid with seedlings starts a drag:
						// the right button starts a right-drag with a count of 1, the left a left
						// drag. A press over empty space deselects.
						mSelectedThisDrag = false;
						if( mHighlightedAsteroid == mSelectedAsteroid && mNumAvailableAgents > 0 && mSelectedAsteroid.IsVisible( Empire.HumanFaction ) )
						{
							if( Game.Mouse.RButtonJustPressed )
							{
								mRightDragged = true;
								mSendNumber = 1;
							}
							else
							{
								mDragged = true;
							}
						}

						if( mHighlightedAsteroid == null )
						{
							Deselect();
						}
					}
				}

				// disable selection if have just sent seeds
				if( !temp && mHighlightedAsteroid != null && mHighlightedAsteroid != mSelectedAsteroid )
				{
					if( mSelectedAsteroid != null )
					{
						mFilterWindow.Hide();
						mFilterWindow.Reset();
					}

					// The selection moves to the pressed asteroid unless seedlings were just sent
					// there; the old selection's filter window was closed just above.
					mSelectedAsteroid = mHighlightedAsteroid;

					// Lua hooks run only once the game is initialised and input is not going to
					// the UI; the nil check lets scripts leave the function undefined.
					if( Game.Instance.Initialised && !Game.Instance.UIInput )
						Game.Instance.Lua.DoString("if OnAsteroidSelected ~= nil then OnAsteroidSelected(" + mSelectedAsteroid.ID + ") end");


					// check this, if it duzzn't work when you've not selected anything...
					if( !( mDoubleClickTimer > 0 ) )
					{
						mDoubleClickTimer = mDoubleClickTime;
					}


					foreach( Jalromex.UI.Pane p in mPanes )
					{
						p.Show();
					}

					// Available seedlings are recounted because the selection has just changed.
					if( mFilterWindow.Filter != -1 )
						mNumAvailableAgents = mSelectedAsteroid.GetNumSeedlingsWithAttrib( mFilterWindow.Filter, Empire.HumanFaction );
					else
						mNumAvailableAgents = mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction );

					mSelectedAsteroid.Select();

					// Selecting an asteroid with visible seedlings also starts a drag from the
					// same press, so one press-drag-release can select and send; mSelectedThisDrag
					// lets the release deselect afterwards.
					if( mNumAvailableAgents > 0 && mSelectedAsteroid.IsVisible( Empire.HumanFaction ) )
					{
						mSelectedThisDrag = true;
						if( Game.Mouse.RButtonJustPressed )
						{
							mRightDragged = true;
							mSendNumber = 1;
						}
						else
						{
							mDragged = true;
						}

						mSendNumber = 1;
					}

				}

				// Call lua asteroid clicked
				if (mSelectedAsteroid != null && Game.Instance.Initialised && !Game.Instance.UIInput)
					Game.Instance.Lua.DoString("if OnAsteroidClicked ~= nil then OnAsteroidClicked(" + mSelectedAsteroid.ID + ") end");


				// Click coordinates use the invariant culture so the Lua call always gets a dot as
				// decimal separator; a comma would split each number into two arguments.
				if (Game.Instance.ColonyGame != null && Game.Instance.Initialised && !Game.Instance.UIInput)
				{
					Jalromex.Maths.Vector3f p = Game.Instance.ColonyGame.Camera.GetMouseWorldPos();
					string px = p.X.ToString( System.Globalization.CultureInfo.InvariantCulture );
					string py = p.Y.ToString( System.Globalization.CultureInfo.InvariantCulture );


					if (Game.Mouse.RButtonJustPressed)
						Game.Instance.Lua.DoString("if OnMouseRightClicked ~= nil then OnMouseRightClicked(" + px + "," + py + ") end");
					else
						Game.Instance.Lua.DoString("if OnMouseLeftClicked ~= nil then OnMouseLeftClicked(" + px + "," + py + ") end");

				}

				// deselect ok

				if( !sent )
				{
					// Any press that neither counted as a double click nor started a drag closes
					// and resets the filter window.
					if( !mDragged && !mRightDragged )
					{
						mFilterWindow.Hide();
						mFilterWindow.Reset();
					}
				}

				// Every press handled in this branch leaves send mode.
				mSendMode = false;
			}



			// In send mode each right press adds one seedling, and holding adds an accelerating
			// amount: after 10 held frames at 60 fps the rate is 1 seedling per second and still
			// rising.
			if( Game.Mouse.RButtonJustPressed && mSendMode )
			{
				mSendNumber++;
			}

			if( Game.Mouse.RButtonHeld && mSendMode )
			{
				mSendVel += 0.1f;
				mSendNumber += mSendVel * time;
			}
			else
			{
				mSendVel = 0;
			}

			// The count never exceeds what can be sent; with no selection mNumAvailableAgents is
			// 0, so the count drops to 0.
			if( mSendNumber > mNumAvailableAgents )
			{
				mSendNumber = mNumAvailableAgents;
			}

			// While left-dragging, the count follows the distance from the asteroid's surface as a
			// share of the send circle radius. Example: radius 100, 40 seedlings, mouse 25 units
			// out gives f = 0.25 and 10 seedlings; at 100 or more it is all 40. At least 1 is set,
			// and outside the asteroid's send distance the count keeps its last value.
			if( mDragged )
			{
				Jalromex.Maths.Vector3f d = mSelectedAsteroid.Position - ms;
				float dist = d.Length - mSelectedAsteroid.Radius;

				if( dist > 0 && dist < mSelectedAsteroid.SendDistance )
				{
					float f;

					if( dist < mSendCircleRadius )
					{
						f = ( dist / mSendCircleRadius );
					}
					else
					{
						f = 1;
					}

					mSendNumber = Math.Max( 1, f * mNumAvailableAgents );
				}
			}

			// Both buttons are up, so any drag in progress is finished here.
			if( !Game.Mouse.LButtonHeld && !Game.Mouse.RButtonHeld )
			{
				if( mDragged || mRightDragged )
				{

					if( mHighlightedAsteroid != null )
					{
						if( mHighlightedAsteroid == mSelectedAsteroid )
						{
							if( mSelectedThisDrag || mRightDragged )
							{
								// Releasing a right-drag over the asteroid it started on enters
								// send mode with a count of 1; a left drag released there does
								// nothing.
								if( mRightDragged )
								{
									mSendMode = true;
									mSendNumber = 1;
								}
							}
						}
						else
						{
							// Releasing over another asteroid sends if the range check passed: a
							// left drag sends all available seedlings, a right drag sends one.
							if( mNumAvailableAgents > 0 && mDistCheckPassed )
							{
								// send
								int num = 1;
	
								if( mDragged )
									num = mNumAvailableAgents;

								int sentseeds = 0;
								if( mFilterWindow.Filter != -1 )
									sentseeds = mSelectedAsteroid.SendSeedlingsToTargetWithAttrib( mFilterWindow.Filter, Empire.HumanFaction, num, mHighlightedAsteroid );
								else
									sentseeds = mSelectedAsteroid.SendSeedlingsToTarget(Empire.HumanFaction, num, mHighlightedAsteroid);

								Game.Instance.SendSounds.KillChannel( 0 );
								int v = (int)( Globals.P.SoundEffectVolume * Globals.Asteroids.SendVolume );
								Game.Instance.SendSounds.PlaySound( "send", v );

								mFlashTime = 1;
								mLastSendNumber = sentseeds;
								mFlashPos = mHighlightedAsteroid.Position;

								mFilterWindow.Hide();
								mFilterWindow.Reset();
							}

							// If the press that began this drag also made the selection, the
							// selection is dropped after the release.
							if( mSelectedThisDrag )
							{
								Deselect();
							}
						}
					}
					else
					{
						// check if mouse head is > distance
						Jalromex.Maths.Vector3f d = mSelectedAsteroid.Position - ms;
						// Released over empty space: within the selected asteroid's send distance
						// of its surface the drag becomes send mode, waiting for a target click;
						// farther out, or inside the asteroid, it deselects.
						float dist = d.Length - mSelectedAsteroid.Radius;
						bool bigcircle = true;

						float maxdist = mSelectedAsteroid.SendDistance;

						if(!bigcircle)
							maxdist = mSendCircleRadius;

						if( dist < maxdist && dist > 0 )
						{
							mSendMode = true;
							mDragged = false;
							mRightDragged = false;
							mSelectedThisDrag = false;
						}
						else
						{
							Deselect();
						}
					}

				}
				else if( SuperSeedling.SelectedSeedling != null && SuperSeedling.SelectedTargetAsteroid != null )
				{
					// With no drag but a selected super seedling and target, the release sends
					// that seedling along the current route and records it so the flash shows its
					// icon instead of a count.
					if( mCurrentRoute != null && mCurrentRoute.Count > 0 && mHighlightedAsteroid != null )
					{
						SuperSeedling.SelectedSeedling.Travel( mCurrentRoute );
						mLastSentEntity = SuperSeedling.SelectedSeedling;

						Game.Instance.SendSounds.KillChannel( 0 );
						int v = (int)( Globals.P.SoundEffectVolume * Globals.Asteroids.SendVolume );
						Game.Instance.SendSounds.PlaySound( "send", v );

						mFlashTime = 1f;
						mLastSendNumber = 0;
						mFlashPos = mHighlightedAsteroid.Position;
					}
				}

				// Drag flags are cleared on every release, after the branches above have read
				// them.
				mRightDragged = false;
				mDragged = false;
			}

			// The previous route is discarded; the code below computes this frame's route, and if
			// no path is found it stays empty.
			if( mCurrentRoute != null )
				mCurrentRoute.Clear();



			if( SuperSeedling.SelectedSeedling != null )
			{
				// A selected super seedling overrides the selection: its current asteroid becomes
				// the source and its target the highlight.
				mSelectedAsteroid = SuperSeedling.SelectedSeedling.CurrentAsteroid;
				mHighlightedAsteroid = SuperSeedling.SelectedTargetAsteroid;

				if( mHighlightedAsteroid != null )
				{
					List<Asteroid> p = mNetwork.GetPath(mSelectedAsteroid, mHighlightedAsteroid, true, true, Empire.HumanFaction);

					if( p != null )
					{
						mCurrentRoute = p;
					}
				}
			}
			else
			{
				// Otherwise the route goes to the highlighted asteroid, or to the asteroid nearest
				// the mouse when nothing is highlighted, so the route preview also follows the
				// mouse over empty space.
				tempastr = mHighlightedAsteroid;
				if( tempastr == null )
					tempastr = Game.Instance.ColonyGame.GetNearestAsteroid(ms);

				if( mSelectedAsteroid != null && tempastr != null && mSelectedAsteroid != tempastr )
				{
					List<Asteroid> p = mNetwork.GetPath(mSelectedAsteroid, tempastr, true, true, Empire.HumanFaction);

					if( p != null )
					{
						mCurrentRoute = p;
					}

				}
			}



			if( mSelectedAsteroid != null )
			{
				// Range is checked from the route's end, or from the selected asteroid when there
				// is no route.
				mDistCheckPassed = false;

				Asteroid lastas = mSelectedAsteroid;

				if( mCurrentRoute != null && mCurrentRoute.Count > 0 )
					lastas = mCurrentRoute[ mCurrentRoute.Count - 1 ];


				float maxdist = lastas.GetSendDistance();
				mSendDist = maxdist;

				{
					// With a route and a highlight, the click-send rule applies: end of route or
					// single-entry route, and the end asteroid must be able to send to the target
					// unless it is the target.
					if( mHighlightedAsteroid != null && mCurrentRoute != null && mCurrentRoute.Count > 0 )
					{
						if( mHighlightedAsteroid == mCurrentRoute[ mCurrentRoute.Count - 1 ] || mCurrentRoute.Count==1 )
						{
							mDistCheckPassed = true;
						}

						if( lastas != mHighlightedAsteroid )
						{
							if( !lastas.CanSendTo( mHighlightedAsteroid ) )
							{
								mDistCheckPassed = false;
							}
						}

					}
					else
					{
						// Otherwise the mouse must lie within the end asteroid's send distance of
						// its centre.
						Jalromex.Maths.Vector3f p = game.Camera.GetMouseWorldPos();
						Jalromex.Maths.Vector3f m = p - lastas.Position;
						float dist = m.Length;
						mDistCheckPassed = dist < maxdist;
					}
				}

				if( EnableDistanceLimit == false )
					mDistCheckPassed = true;
			}

			// Base width is recomputed each frame from the button width: with 70-pixel buttons,
			// 600 - 140 = 460.
			Width = 600 - mButtonDefend.Width * 2;
			mDefaultWidth = Width;
			Height = 72;


			float desiredwidth = 0;

			// Visible tree buttons add room for two buttons, and allowed flower buttons add room
			// for two more.
			if( !mButtonDefend.Hidden || !mButtonSeeder.Hidden )
			{
				desiredwidth += mButtonDefend.Width + mButtonSeeder.Width;
			}

			if( mShowFlowerButtons )
			{
				desiredwidth += mButtonDefend.Width * 2;
				// Each flower button also needs its permission flag and at least one tree of the
				// matching kind on the selected asteroid.
				if( mAllowButton[2] )
				{
					bool show = false;
					if( mSelectedAsteroid != null && mSelectedAsteroid.GetNumDysonTrees( false ) > 0 )
					{
						show = true;
					}

					if( show )
					{
						mButtonFlowerSeeder.Show();
					}
					else
					{
						mButtonFlowerSeeder.Hide();
					}
				}

				if( mAllowButton[3] )
				{
					bool show = false;
					if( mSelectedAsteroid != null && mSelectedAsteroid.GetNumDefenseTrees( false ) > 0 )
					{
						show = true;
					}

					if( show )
					{
						mButtonFlowerDefend.Show();
					}
					else
					{
						mButtonFlowerDefend.Hide();
					}
				}
			}
			else
			{
				mButtonFlowerSeeder.Hide();
				mButtonFlowerDefend.Hide();
			}



			// Width eases toward its target at a rate tied to frame time: at 60 fps speed is 1 and
			// a quarter of the gap closes per frame (0 toward 140 goes 35, 61.25, ...). speed is
			// capped at 4, where 0.25 * 4 = 1 and the width jumps straight to the target.
			float speed = time * 60;

			if( speed > 4 )
				speed = 4;

			mAddedWidth += (desiredwidth - mAddedWidth) * 0.25f * speed;

			mActualWidth = mDefaultWidth + mAddedWidth;

			Width = (int)mActualWidth;


			// The panel stays centred horizontally, and height from the slide pushes it down past
			// the bottom edge of the screen.
			mLocalRect.Y = Game.Instance.ScreenHeight - Height + height;
			mLocalRect.X = Game.Instance.ScreenWidth / 2 - Width / 2;


			// finally check for right dragged - so it doesnt get highlighted
			if( !mRightDragged && Game.Mouse.RButtonHeld && mHighlightedAsteroid == null )
			{
				// Holding the right button over empty space without a right-drag pans the camera.
				game.Camera.Pan();
			}

			// With width and position updated, a resize message goes through ReceiveMessage, which
			// passes it to the base window since it is not a SelectionWindowArgs.
			Jalromex.UI.UiEventArgs args = new Jalromex.UI.OnResizeEventArgs();

			ReceiveMessage( this, args );

		}

		/// <summary>
		/// Opens the filter window at the mouse only when the selected asteroid holds human
		/// seedlings, counting all of them whatever the current filter.
		/// </summary>
		void OnDoubleClickSuccess()
		{
			// this is for the other filter thingmy
			if( mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction ) > 0 )
			{
				mFilterWindow.X = Game.Mouse.X;
				mFilterWindow.Y = Game.Mouse.Y;
				mFilterWindow.Reset();
				mFilterWindow.Show();
			}
		}


		/// <summary>
		/// Draws world-space guides: route arrows and a final arrow while sending or dragging,
		/// otherwise a faint send-distance ring around the selection, then drag rings, and picks a
		/// highlight slot for the focused entity. It reads the state Update left and changes only
		/// NoFlyAlpha, the highlight bookkeeping and scratch vertices.
		/// </summary>
		public void RenderWorld( float scale )
		{
			// Line width and arrow sizes are divided by scale so they keep a steady size on screen
			// as the camera zooms.
			float arrowscale = 0.25f / scale;

			Jalromex.Core.ColorF arrowcol = new Jalromex.Core.ColorF( 0.8f, 0.2f, 0.1f, 0.9f );

			bool nofly = false;


			// Route mode is on when dragging or in send mode toward an in-range target, when the
			// mouse is beyond the route end's radius while sending from an owned asteroid or one
			// with human seedlings, or whenever a super seedling is selected.
			if( mHighlightedAsteroid != null )
			{
				if( mDragged || mRightDragged || mSendMode )
				{
					if( mSelectedAsteroid != null && mSelectedAsteroid != mHighlightedAsteroid )
					{
						if( mDistCheckPassed )
						{
							nofly = true;
						}
					}
				}
			}


			Asteroid lastas = mSelectedAsteroid;
			List<Asteroid> route = mCurrentRoute;
			if( route != null && route.Count > 0 )
			{
				lastas = route[ route.Count - 1 ];
			}


			ColonyGame game = Game.Instance.ColonyGame;

			Jalromex.Maths.Vector3f ms = game.Camera.GetMouseWorldPos();

			if( mSendMode || mDragged || mRightDragged )
			{
				if( mSelectedAsteroid != null && lastas != null )
				{
					if( mSelectedAsteroid.Owner == Empire.HumanFaction || mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction ) > 0 )
					{
						Jalromex.Maths.Vector3f m = ms - lastas.Position;

						if( m.Length > lastas.Radius )
						{
							nofly = true;
						}
					}
				}
			}

			if( SuperSeedling.SelectedSeedling != null )
			{
				nofly = true;
			}

			if( nofly)
			{
				NoFlyAlpha += ( 1 - NoFlyAlpha ) * 0.1f;

				if( route != null && lastas != null )
				{
					bool drawfinalarrow = true;

					// The last route segment stops at the target's edge and the final mouse arrow
					// is skipped when the route end is a foreign highlighted target other than the
					// selection, or when the route end can send to the highlight.
					if( ( ( lastas.Owner != Empire.HumanFaction && mSelectedAsteroid != lastas && lastas == mHighlightedAsteroid && mHighlightedAsteroid != null )
						||
						( mHighlightedAsteroid != null && lastas.CanSendTo( mHighlightedAsteroid ) ) ) )
					{
						drawfinalarrow = false;
					}

					// Route arrows start green; with a human-owned selection, a segment between
					// two non-human asteroids the selection cannot reach directly turns them red,
					// and the colour stays red for the rest of the route.
					arrowcol = new Jalromex.Core.ColorF( 0.1f, 0.8f, 0.2f, 0.9f );

					Jalromex.Maths.Vector3f pos = mSelectedAsteroid.Position;
					if( SuperSeedling.SelectedSeedling != null )
					{
						Game.DrawTexturedLine( Game.TextureIndex.Point, SuperSeedling.SelectedSeedling.Position, pos, arrowscale, arrowcol );
					}

					Asteroid last = mSelectedAsteroid;
					Jalromex.Maths.Vector3f dif = pos - ms;
					float flen = 0;
					Jalromex.Maths.Vector3f nom = new Jalromex.Maths.Vector3f( 0, 0, 0 );
					Jalromex.Maths.Vector3f arrowPos = nom;

					int count = route.Count;

					for( int i = 0; i < count; ++i )
					{
						int tnum = i + 1;
						if( tnum < count )
						{
							// no vis
							bool t = !( route[ tnum ].Owner == Empire.HumanFaction );
							bool p = !( route[ i ].Owner == Empire.HumanFaction );
							bool s = mSelectedAsteroid.CanSendTo( route[ tnum ] );
							bool m = ( mSelectedAsteroid.Owner == Empire.HumanFaction );
							if(
								t &&
								p && !s )
							{
								if( m )
									arrowcol = new Jalromex.Core.ColorF( 0.8f, 0.2f, 0.1f, 0.9f );
							}

							last = route[ tnum ];
							pos = route[ tnum ].Position;


							// On the final segment, when no final arrow follows, the end point
							// moves back from the target centre by the target's radius so the line
							// stops at its edge.
							bool end = (tnum == count - 1) && !drawfinalarrow;
							if( end )
							{
								dif = route[ i ].Position - pos;
								if( dif.LengthSquared > 0.001f )
									dif.Normalize();

								dif *= route[ tnum ].Radius;

								pos += dif;
							}

							Game.DrawTexturedLine( Game.TextureIndex.Point, route[ i ].Position, pos, arrowscale, arrowcol );


							// Where the next asteroid cannot send back to the previous one, an
							// extra red line with an arrowhead is drawn beside the segment, offset
							// sideways by 3 / scale, from the next asteroid out to its send
							// distance toward the previous one.
							if( !route[ tnum ].CanSendTo( route[ i ] ) )
							{
								Jalromex.Maths.Vector3f direction = route[ i ].Position - pos;
								direction.Normalize();

								flen = direction.Direction;
								Jalromex.Maths.Vector3f reallast = direction;

								Jalromex.Maths.Vector3f xprod = direction.CrossProduct( new Jalromex.Maths.Vector3f( 0, 0, 1 ) );


								Jalromex.Maths.Vector3f e = pos;
								direction *= route[ tnum ].SendDistance;
								direction += route[ tnum ].Position;

								float offsetscale = 3 / scale;

								direction += xprod * offsetscale;
								e += xprod * offsetscale;


								// The two arrowhead strokes are 30 / scale long, at a fixed angle
								// on either side of the direction stored in flen.
								nom = new Jalromex.Maths.Vector3f( flen + 2.3561945f );
								nom *= 30 / scale;

								arrowPos = direction + reallast * offsetscale / 2;

								Game.DrawTexturedLine( Game.TextureIndex.Point, arrowPos, arrowPos + nom, arrowscale, new Jalromex.Core.ColorF( 0.8f, 0.2f, 0.1f, 0.9f ) );

								nom = new Jalromex.Maths.Vector3f( flen - 2.3561945f );
								nom *= 30 / scale;

								Game.DrawTexturedLine( Game.TextureIndex.Point, arrowPos, arrowPos + nom, arrowscale, new Jalromex.Core.ColorF( 0.8f, 0.2f, 0.1f, 0.9f ) );

								Game.DrawTexturedLine( Game.TextureIndex.Point, e, direction, arrowscale, new Jalromex.Core.ColorF( 0.8f, 0.2f, 0.1f, 0.9f ) );
							}
						}
					}


					// The final arrow runs from the route end to the mouse; it turns red if that
					// end is not visible, or if it is foreign and not the selection while the
					// mouse is outside the selection's send distance.
					if( drawfinalarrow )
					{
						bool noneighbous = false;
						if( ( mSelectedAsteroid.Position - ms ).Length < mSelectedAsteroid.SendDistance )
						{
							noneighbous = true;
						}
						if( !last.IsVisible( Empire.HumanFaction ) || ( !noneighbous && last.Owner != Empire.HumanFaction && last != mSelectedAsteroid ) )
						{
							arrowcol = new Jalromex.Core.ColorF( 0.8f, 0.2f, 0.1f, 0.9f );
						}


						pos = last.Position;

						dif = pos - ms;
						float len = dif.Length;
						// Within the end's send distance, or with the mouse near the selection,
						// one line is drawn; otherwise the line splits at the send distance and
						// the part beyond it is red.
						if( len < last.SendDistance || noneighbous )
						{
							Game.DrawTexturedLine( Game.TextureIndex.Point, pos, ms, arrowscale, arrowcol );
						}
						else
						{
							dif.Normalize();
							Jalromex.Maths.Vector3f pos2 = pos - dif * last.SendDistance;

							Game.DrawTexturedLine( Game.TextureIndex.Point, pos, pos2, arrowscale, arrowcol );
							arrowcol = new Jalromex.Core.ColorF( 0.8f, 0.2f, 0.1f, 0.9f );
							Game.DrawTexturedLine( Game.TextureIndex.Point, pos2, ms, arrowscale, arrowcol );

						}

						pos = ms;
					}


					// The arrowhead points along the last direction held in dif, sits 1.5 / scale
					// back from pos and uses the final colour; a near-zero dif gives direction 0.
					flen = 0;
					if( dif.LengthSquared > 0.001f )
					{
						dif.Normalize();
						flen = dif.Direction;
					}

					nom = new Jalromex.Maths.Vector3f( flen + 2.3561945f );
					nom *= -30 / scale;

					arrowPos = pos - dif * ( 1.5f / scale );

					Game.DrawTexturedLine( Game.TextureIndex.Point, arrowPos, arrowPos + nom, arrowscale, arrowcol );

					nom = new Jalromex.Maths.Vector3f( flen - 2.3561945f );
					nom *= -30 / scale;


					Game.DrawTexturedLine( Game.TextureIndex.Point, arrowPos, arrowPos + nom, arrowscale, arrowcol );

				}
			}
			else
			{
				// Else fade it out
				NoFlyAlpha += ( 0 - NoFlyAlpha ) * 0.1f;

				if( mSelectedAsteroid != null )
				{
					Jalromex.Maths.Vector3f p = mSelectedAsteroid.Position;
					// The ring brightens on dark backdrops: val is 0.2 plus how far average
					// brightness falls below 0.5, so brightness 0.1 gives 0.6, while 0.5 or more
					// keeps 0.2.
					float val = 0.2f;
					float bri = ( Game.Instance.BackdropColour.R + Game.Instance.BackdropColour.G + Game.Instance.BackdropColour.B ) / 3;
					if( bri < 0.5f )
					{
						val += (0.5f - bri);
					}
					arrowcol = new Jalromex.Core.ColorF( val, val, val, 0.15f );

					DrawCircle( arrowscale, ref arrowcol, ref p, mSelectedAsteroid.SendDistance );
				}
			}


			if( mDragged )
			{
				if( mSelectedAsteroid != null )
				{
					if( mNumAvailableAgents > 0 )
					{
						// During a left drag that will send less than everything, three rings show
						// the share: the asteroid's surface, the surface plus the send circle
						// radius where the count reaches all seedlings, and a ring at the mouse
						// distance clamped between them.
						if( mSendNumber < mNumAvailableAgents )
						{
							Jalromex.Maths.Vector3f p = mSelectedAsteroid.Position;

							arrowcol = new Jalromex.Core.ColorF( 0.1f, 0.5f, 0.1f, 0.9f );
							Jalromex.Core.ColorF halpha = arrowcol;
							halpha.A = 0.2f;
							float top = mSendCircleRadius + mSelectedAsteroid.Radius;
							float bot = mSelectedAsteroid.Radius;
							DrawCircle( arrowscale, ref arrowcol, ref p, top );
							DrawCircle( arrowscale, ref arrowcol, ref p, bot );

							Jalromex.Maths.Vector3f d = ms - p;

							float ch = d.Length;

							if( ch > top )
								ch = top;

							if( ch < bot )
								ch = bot;

							DrawCircle( arrowscale, ref arrowcol, ref p, ch );
						}
					}
				}
			}


			// Highlight target priority: the highlighted asteroid, then the selected super
			// seedling, then the highlighted one; seedlings use their normal radius when the
			// camera scale is above the micro-select limit and their macro radius otherwise.
			GameEntity zt = null;
			float msi = 0;
			if(mHighlightedAsteroid!=null)
			{
				zt = mHighlightedAsteroid;
				msi = mHighlightedAsteroid.Radius;
			}
			else if( SuperSeedling.SelectedSeedling != null)
			{
				zt = SuperSeedling.SelectedSeedling;
				if( Game.Instance.ColonyGame.Camera.Scale > SuperSeedling.cMicroSelectMaxZoom )
				{
					msi = SuperSeedling.SelectedSeedling.Radius;
				}
				else
				{
					msi = SuperSeedling.SelectedSeedling.MacroRadius;
				}
			}
			else if( SuperSeedling.HighlightedSeedling != null)
			{
				zt = SuperSeedling.HighlightedSeedling;
				if( Game.Instance.ColonyGame.Camera.Scale > SuperSeedling.cMicroSelectMaxZoom )
				{
					msi = SuperSeedling.HighlightedSeedling.Radius;
				}
				else
				{
					msi = SuperSeedling.HighlightedSeedling.MacroRadius;
				}
			}

			if( zt!=null )
			{
				// The slot search runs only when the focused entity changed since the last call;
				// otherwise the current slot is refreshed.
				if( mPreviousDrawHighlight == null || mPreviousDrawHighlight != zt )
				{
					// search for existing highlight
					bool wentthroughthecycle = false;
					// A slot already tracking this entity is reused, so returning to it continues
					// that slot's effect.
					for( int i = 0; i < mNumHightlights; ++i )
					{
						if( mHighlights[ i ].Entity == zt )
						{
							mCurrentHighlight = i;
							wentthroughthecycle = true;
							break;
						}
					}

					// if we dont find it
					if( !wentthroughthecycle )
					{
						// look for old highlight
						for( int i = 0; i < mNumHightlights; ++i )
						{
							// Otherwise the index steps around the ring starting after the current
							// slot and claims the first slot whose Size is below 1, resetting its
							// Size to 0.
							mCurrentHighlight++;
							if( mCurrentHighlight == mNumHightlights )
								mCurrentHighlight = 0;

							if( mHighlights[ mCurrentHighlight ].Size < 1 )
							{
								// found one we can use
								mHighlights[ mCurrentHighlight ].Size = 0;
								mHighlights[ mCurrentHighlight ].Entity = zt;
								break;
							}
						}
					}
				}

				// SetActive is called on every call that has a focus, with the size chosen above.
				mHighlights[ mCurrentHighlight ].SetActive( msi );
			}

			// Stored even when null, so losing focus and regaining the same entity triggers a new
			// search.
			mPreviousDrawHighlight = zt;
		}

		/// <summary>
		/// Builds a 64-point ring around pos by stepping the angle through 2π / 64 and scaling the
		/// vector built from each angle by rad, then draws it as a polygon with the given colour
		/// and width. The ref parameters are only read.
		/// </summary>
		void DrawCircle( float arrowscale, ref Jalromex.Core.ColorF arrowcol, ref Jalromex.Maths.Vector3f pos, float rad )
		{
			int sections = mRingVerts.Length;
			float step = (float)( 2 * Math.PI / ( sections ) );
			float rot = 0;
			for(int i = 0;i < sections; ++i)
			{
				mRingVerts[ i ] = pos + new Jalromex.Maths.Vector3f( rot ) * rad;
				rot += step;
			}

			Game.DrawPolygon( Game.TextureIndex.Point, mRingVerts, sections, arrowcol, arrowscale );

		}


		/// <summary>
		/// Draws into the mask the send-distance disc of each visible human-owned asteroid that
		/// touches the screen rectangle; outer grows each radius by one screen pixel and false
		/// shrinks it by one, converting the pixel with 1 / scale.
		/// </summary>
		public void DrawEmpire( bool outer )
		{
			float s = Game.Instance.ColonyGame.Camera.Scale;

			Empire e = Game.Instance.ColonyGame.GetEmpire( Empire.HumanFaction );

			float pixel = 1 / s;


			RectangleF see = Game.Instance.ColonyGame.Camera.GetScreenRect();


			foreach( Asteroid a in e.OwnedAsteroids )
			{
				float rad = a.SendDistance;
				if( outer )
				{
					rad += (  pixel );
				}
				else
				{
					rad -= (  pixel );
				}

				Jalromex.Maths.Circle c = new Jalromex.Maths.Circle( a.Position.XY, rad );

				if( c.Intersects( see ) && a.IsVisible(Empire.HumanFaction))
					DrawFilledCircleMask( a.Position, rad, s );
			}
		}

		/// <summary>
		/// Fills a disc into the mask as a triangle fan around pos, choosing the section count from
		/// the disc's size on screen.
		/// </summary>
		private void DrawFilledCircleMask( Jalromex.Maths.Vector3f pos, float radius, float scale )
		{
			int minsections = mNumHightlights;
			float rr = radius * scale;
			if( scale < 0.1f )
			{
				minsections = 10;
			}
			int maxsections = 32;

			// find circumference
			float circumference = 2 * (float)Math.PI * rr;
			// Sections aim for about 20 screen pixels of rim each, clamped between 24 (10 when
			// scale is below 0.1) and 32. Example: radius 100 at scale 0.5 is 50 pixels, a
			// circumference near 314 and 15 sections, raised to 24; at scale 2 it is near 1257 and
			// 62, cut to 32.
			float sectorwidth = 20;

			// find num sections
			float num = (int)( circumference / sectorwidth );

			// clamp
			if( num < minsections )
				num = minsections;
			if( num > maxsections )
				num = maxsections;

			// find angle per section
			float angle = (float)( 2 * Math.PI );

			float step = angle / num;

			float rot = 0;
			float byhowmuch = 0;

			int ql = 0;

			// Each pass adds one rim point; from the second point on, a triangle joins the
			// previous point, this point and the centre. Inside the loop b never equals p2l, so
			// the closing triangle is left to the block after it.
			int p2l = (int)num;
			for( int i = 0; i < p2l; ++i )
			{
				mDrawVerts[ ql ] = pos;

				mDrawVerts[ ql ].X += (float)Math.Cos( rot ) * radius;
				mDrawVerts[ ql ].Y += (float)Math.Sin( rot ) * radius;


				rot += step;
				byhowmuch += step;


				if( ql > 0 )
				{
					if( ql <= p2l )
					{
						int a = ql - 1;
						int b = ql;
						if( b == p2l )
						{
							b = 0;
						}

						mDrawVerts2[ 0 ] = mDrawVerts[ b ];
						mDrawVerts2[ 1 ] = mDrawVerts[ a ];

						mDrawVerts2[ 2 ] = pos;

						Game.MaskBlitter.Draw( mDrawVerts2, null, new Jalromex.Core.ColorF( 1, 1, 1, 1 ) );
					}
				}

				ql++;
			}

			// After the loop ql equals p2l, so b wraps to 0 and this triangle joins the last rim
			// point back to the first, closing the fan with p2l triangles in all.
			if( ql > 0 )
			{
				if( ql <= p2l )
				{
					int a = ql - 1;
					int b = ql;
					if( b == p2l )
					{
						b = 0;
					}

					mDrawVerts2[ 0 ] = mDrawVerts[ b ];
					mDrawVerts2[ 1 ] = mDrawVerts[ a ];

					mDrawVerts2[ 2 ] = pos;

					Game.MaskBlitter.Draw( mDrawVerts2, null, new Jalromex.Core.ColorF( 1, 1, 1, 1 ) );
				}
			}
		}

		/// <summary>
		/// Draws the screen overlays after the base window: the send count or seedling icon near
		/// the cursor, highlight sprites, the filter marker, the post-send flash, the line and info
		/// text for the selection, and the button icons. It returns early when no colony game
		/// exists.
		/// </summary>
		public override void Draw()
		{
			Jalromex.Core.ColorF c = new Jalromex.Core.ColorF( 0.3f, 0.3f, 0.3f, 0.8f );

			ColonyGame g = Game.Instance.ColonyGame;

			if ( g == null )
				return;

			base.Draw();


			bool showAPath = false;
			int numplaceholder = 0;
			Jalromex.Maths.Vector2f placeholder = new Jalromex.Maths.Vector2f();

			// The count label sits above the target in click send mode, and at the mouse when
			// nothing or only the selection is highlighted, or during a drag; later cases
			// overwrite earlier ones.
			if( mHighlightedAsteroid != null )
			{
				Jalromex.Maths.Vector2f mt = g.GetScreenCoords( mHighlightedAsteroid.Position );

				if( mSelectedAsteroid != null )
				{
					if( mSelectedAsteroid.Owner == Empire.HumanFaction || mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction ) > 0 )
					{
						if( mSelectedAsteroid != mHighlightedAsteroid && mAnyAgents && !mDragged && !mRightDragged && mSendMode && mDistCheckPassed )
						{
							showAPath = true;
							numplaceholder = (int)mSendNumber;
							placeholder = new Jalromex.Maths.Vector2f( mt.X - 10, mt.Y - 40 );
						}
					}
				}
			}

			if( mHighlightedAsteroid == null || ( mHighlightedAsteroid == mSelectedAsteroid && mSelectedAsteroid != null && ( mSelectedAsteroid.Owner == Empire.HumanFaction || mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction ) > 0 ) ) )
			{
				if( mSendMode && mDistCheckPassed )
				{
					showAPath = true;
					numplaceholder = (int)mSendNumber;
					placeholder = new Jalromex.Maths.Vector2f( Game.Mouse.X - 10, Game.Mouse.Y - 40 );
				}
			}

			if( mDragged || mRightDragged )
			{
				if( mSelectedAsteroid != mHighlightedAsteroid && mDistCheckPassed )
				{
					if( mSelectedAsteroid.Owner == Empire.HumanFaction || mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction ) > 0 )
					{
						// During drags the label shows the count capped at what is available; a
						// left drag shows the uncapped count.
						numplaceholder = (int)System.Math.Min( mSendNumber, mNumAvailableAgents );
						if( mDragged )
							numplaceholder = (int)mSendNumber;

						showAPath = true;
						placeholder = new Jalromex.Maths.Vector2f( Game.Mouse.X - 10, Game.Mouse.Y - 40 );
					}
				}
			}

			for( int i = 0; i<mNumHightlights; ++i )
			{
				// Only slots with Size above 1 are drawn; sprite size grows with zoom and caps at
				// 150 pixels, and alpha is 0.75 times Size over MaxSize.
				if( mHighlights[ i ].Size > 1 )
				{
					Jalromex.Maths.Vector3f pos = new Jalromex.Maths.Vector3f( g.GetScreenCoords( mHighlights[ i ].Entity.Position ) );

					float size = Game.Instance.ColonyGame.Camera.Scale * mHighlights[ i ].Size * 2;

					float maxsize = 150;
					if( size > maxsize )
						size = maxsize;

					Game.DrawSprite( Game.TextureIndex.Spot, pos, size, 1f, new Jalromex.Core.ColorF( 1, 1, 1, 0.75f * ( mHighlights[ i ].Size / mHighlights[ i ].MaxSize ) ));
				}
			}



			// The filter marker colour matches the attribute bars: 0 yellow like energy, 1 red
			// like strength, 2 blue like speed; any other value stays grey.
			mFilterMode = mFilterWindow.Filter;
			if( mFilterMode != -1 )
			{
				Jalromex.Core.ColorF c2 = new Jalromex.Core.ColorF( 0.5f, 0.5f, 0.5f, 1.0f );

				switch( mFilterMode )
				{
				case 0:
					c2.R = 1;
					c2.G = 1;
					break;

				case 1:
					c2.R = 1;
					break;

				case 2:
					c2.B = 1;
					break;

				}

				Game.DrawSprite( Game.TextureIndex.Spot, new Jalromex.Maths.Vector3f( Game.Mouse.Position.X, Game.Mouse.Position.Y, 0 ), 32f, 1f, c2 );
			}



			bool drawseedling = false;
			Jalromex.Maths.Vector3f drawseedpos = new Jalromex.Maths.Vector3f( Game.Mouse.X - 10, Game.Mouse.Y - 40, 0 );
			GameEntity g2 = SuperSeedling.SelectedSeedling;
			// The count label wins over the seedling icon; the icon shows at the mouse only when a
			// super seedling is selected and no count is shown.
			if( showAPath )
			{
				Game.Font.PrintString( numplaceholder.ToString(), (int)placeholder.X, (int)placeholder.Y, System.Drawing.Color.DarkRed, false, 3, true);
			}
			else if( g2 != null )
			{
				drawseedling = true;
			}

			if( mFlashTime > 0 )
			{
				mFlash++;

				// During the flash the count, or the sent entity's icon, shows on 3 calls out of 5
				// at the target's screen position, offset 10 left and 40 up like the cursor label.
				if( mFlash % 5 < 3 )
				{
					if( mLastSentEntity != null )
					{
						drawseedpos = new Jalromex.Maths.Vector3f( g.GetScreenCoords( mFlashPos ) );
						drawseedpos.X -= 10;
						drawseedpos.Y -= 40;

						drawseedling = true;
						g2 = mLastSentEntity;
					}
					else
					{
						Jalromex.Maths.Vector2f ff = g.GetScreenCoords( mFlashPos );
						Game.Font.BatchString( mLastSendNumber.ToString(), new Jalromex.Maths.Vector3f( ff.X - 10, ff.Y - 40, 10 ), new Jalromex.Core.ColorF( System.Drawing.Color.DarkRed ), false, 3);
					}
				}
			}
			else
			{
				// mLastSentEntity is cleared once the flash ends, so a later plain send flashes a
				// count again.
				mLastSentEntity = null;
			}


			if( drawseedling )
			{
				Jalromex.Core.ColorF edge = ColonyGame.GetFactionColour( Empire.HumanFaction, 0 );
				Jalromex.Core.ColorF body = ColonyGame.GetFactionColour( Empire.HumanFaction, 1 );
				Jalromex.Core.ColorF flower = ColonyGame.GetFactionColour( Empire.HumanFaction, 2 );
				Jalromex.Core.ColorF seed = ColonyGame.GetFactionColour( Empire.HumanFaction, 3 );
				Jalromex.Core.ColorF spot = ColonyGame.GetFactionColour( Empire.HumanFaction, 4 );

				// The icon is a flower when the entity is a Flower and a mine otherwise, in human
				// faction colours.
				if( g2 is Flower )
				{
					Flower.DrawFlower( 1, edge, body, flower, seed, spot, g2.Attribs, (float)( Math.PI / 2 ), drawseedpos );
				}
				else
				{
					Mine.DrawMine( 1, edge, body, flower, seed, spot, g2.Attribs, (float)( Math.PI / 2 ), drawseedpos, Globals.Mines.NumberOfLasers );
				}
			}

			if(mSelectedAsteroid != null)
			{
				float alpha = 0.95f;

				Jalromex.Core.ColorF textcol = new Jalromex.Core.ColorF(1, 1, 1, 0.9f * alpha);

				RectangleF localrect = mLocalRect;

				Jalromex.Core.ColorF withalpha = c;
				withalpha.A = alpha;

				Jalromex.Maths.Vector2f screenpos = g.GetScreenCoords(mSelectedAsteroid.Position);

				Jalromex.Maths.Vector3f screenvec = new Jalromex.Maths.Vector3f(screenpos.X, screenpos.Y, 0);

				Game.DrawSprite( Game.TextureIndex.CircleFill, screenvec, 5, 1, withalpha );

				float x = screenpos.X;
				// The leader line's end x is clamped 8 pixels inside the panel's edges, so it
				// meets the panel top even when the asteroid is off to one side.
				if(x<localrect.Left+8)
					x = localrect.Left+8;
				if(x>localrect.Right-8)
					x = localrect.Right-8;

				Game.DrawLine(screenvec, new Jalromex.Maths.Vector3f(x, localrect.Y + 3, 0), withalpha, 2);
				Jalromex.Drawing.Batcher.Instance.Flush();

				float ZDepth = 10;

				// Text anchors come from pane positions plus the window's world position; name and
				// core text sit 4 pixels higher.
				Jalromex.Maths.Vector3f p2 = new Jalromex.Maths.Vector3f(mPanes[1].X + WorldPosition.X, mPanes[1].Y + WorldPosition.Y - 4, ZDepth);
				Jalromex.Maths.Vector3f p4 = new Jalromex.Maths.Vector3f(mPanes[3].X + WorldPosition.X, mPanes[3].Y + WorldPosition.Y, ZDepth);
				Jalromex.Maths.Vector3f p3 = new Jalromex.Maths.Vector3f(mPanes[2].X + WorldPosition.X, mPanes[2].Y + WorldPosition.Y-4, ZDepth);
				Jalromex.Maths.Vector3f p1 = new Jalromex.Maths.Vector3f(mPanes[0].X + WorldPosition.X, mPanes[0].Y + WorldPosition.Y, ZDepth);
				Jalromex.Maths.Vector3f p5 = new Jalromex.Maths.Vector3f(mPanes[4].X + WorldPosition.X, mPanes[4].Y + WorldPosition.Y, ZDepth);

				// An asteroid not yet visible shows only the undiscovered label; every other info
				// line is skipped.
				if( !mSelectedAsteroid.IsVisible())
				{
					Game.Font.BatchString(Game.GetString("UNDISCOVERED"), p2, textcol, false, 2);
				}
				else
				{
					Game.Font.BatchString(mSelectedAsteroid.Name, p2, textcol, false, 2 );

					// draw stats
					// use rectangles


					float attribsize = 80;

					// Each attribute becomes a bar up to 80 pixels long, starting 88 pixels right
					// of the attribute pane, with rows 14 pixels apart; an energy of 0.5 gives a
					// 40-pixel bar.
					float energy = mSelectedAsteroid.Attribs.Energy * attribsize;
					float strength = mSelectedAsteroid.Attribs.Strength * attribsize;
					float speed = mSelectedAsteroid.Attribs.Speed * attribsize;

					int statsy = (int)p4.Y;

					Jalromex.Core.ColorF statcol = new Jalromex.Core.ColorF( 1, 1, 0.5f, 0.9f * alpha );

					string energytext = Game.GetString("ENERGY") + ": ";
					string strtext = Game.GetString("STRENGTH") + ": ";
					string speedtext = Game.GetString("SPEED") + ": ";

					float energyhm = 2;
					float energyo = statsy - 13;
					float energylx = 88;

					energylx += p4.X;

					if( mShowInfo[3] )
					{
						Game.Font.Draw(energytext , new RectangleF(p4.X, energyo+1, 90, 24), Jalromex.Drawing.BitmapFont.HorizontalJustification.Left, Jalromex.Drawing.BitmapFont.VerticalJustification.Bottom, 0, statcol, energyhm, false);
						Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Jalromex.Maths.Vector3f(energylx, statsy, ZDepth),
											   new Jalromex.Maths.Vector3f((int)(energylx + energy), statsy, ZDepth), 4, statcol );

						statsy += 14;
						energyo += 14;

						statcol = new Jalromex.Core.ColorF(1, 0.5f, 0.5f, 0.9f * alpha);

						Game.Font.Draw(strtext, new RectangleF(p4.X, energyo+1, 90, 24), Jalromex.Drawing.BitmapFont.HorizontalJustification.Left, Jalromex.Drawing.BitmapFont.VerticalJustification.Bottom, 0, statcol, energyhm, false);
						Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Jalromex.Maths.Vector3f(energylx, statsy,ZDepth),
											   new Jalromex.Maths.Vector3f((int)(energylx + strength), statsy,ZDepth), 4, statcol );

						statsy += 14;
						energyo += 14;

						statcol = new Jalromex.Core.ColorF(0.5f, 0.5f, 1, 0.9f * alpha);

						Game.Font.Draw(speedtext, new RectangleF(p4.X, energyo+1, 90, 24), Jalromex.Drawing.BitmapFont.HorizontalJustification.Left, Jalromex.Drawing.BitmapFont.VerticalJustification.Bottom, 0, statcol, energyhm, false);
						Game.DrawTexturedLine( Game.TextureIndex.Pixel, new Jalromex.Maths.Vector3f(energylx, statsy, ZDepth),
											   new Jalromex.Maths.Vector3f((int)(energylx + speed), statsy, ZDepth), 4, statcol );
					}

					if( mShowInfo[2] )
					{
						Game.Font.BatchString(Game.GetString("COREENERGY") + ": " + (int)mSelectedAsteroid.CoreHealth, p3, textcol, false, 2);
					}
					if( mShowInfo[0] )
					{
						Game.Font.BatchString(Game.GetString("TREES") + ": " + mSelectedAsteroid.Structures.Count + " / " + mSelectedAsteroid.TreeCap, p5, textcol, false, 2);
					}
					// The seedling count is always drawn for visible asteroids and counts all
					// human seedlings, ignoring the filter.
					Game.Font.BatchString(Game.GetString("SEEDLINGS") + ": " + mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction ), p1+new Jalromex.Maths.Vector3f(0,0,0), textcol, false, 2);



					// Enemy count sums the seedlings of every faction except the human one.
					int numfactions = ColonyGame.NumFactions;

					int enemycount = 0;

					for( int i = 0; i < numfactions; ++i )
					{
						if (i == Empire.HumanFaction)
							continue;

						enemycount += mSelectedAsteroid.GetNumSeedlings( i );
					}

					if( mShowInfo[1] )
					{
						Game.Font.BatchString(Game.GetString("ENEMIES") + ": " + enemycount, p1 + new Jalromex.Maths.Vector3f(0, 14, 0), textcol, false, 2);
					}
				}

				Jalromex.Drawing.Batcher.Instance.Flush();
			}

			// Icon tint uses the human faction colour only when the asteroid has structure space
			// and enough human seedlings for a tree; otherwise faction 0's colour is used. The
			// defense button repeats this with the defense tree cost.
			int faction = 0;
			if( mSelectedAsteroid != null )
			{
				faction = Empire.HumanFaction;
				if( !mSelectedAsteroid.AvailableStructureSpace() )
					faction = 0;

				if( mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction ) < Globals.Structures.TreeCost )
					faction = 0;
			}

			Jalromex.Core.ColorF struccolour = ColonyGame.GetFactionColour( faction, 0 );
			struccolour.A = 0.2f;

			if( !mButtonSeeder.Hidden )
			{
				if( mSelectedAsteroid != null )
				{
					// Moves the icon attributes 10% of the way toward the selection's attributes
					// per Draw; a value of 0.5 heading for 0.9 becomes 0.54 after one call.
					mSeedlingData.mData += ( mSelectedAsteroid.Attribs.mData - mSeedlingData.mData ) * 0.1f;

					Jalromex.Maths.Vector3f p = new Jalromex.Maths.Vector3f( mButtonSeeder.X + mButtonSeeder.Width / 2, mButtonSeeder.Y + mButtonSeeder.Height / 2, 0 );
					Jalromex.Maths.Vector3f p2 = new Jalromex.Maths.Vector3f( mButtonSeeder.Width / 2, 0, 0 );

					p.X += WorldPosition.X;
					p.Y += WorldPosition.Y;

					p.Y += 3;
					float seedscale = 1.2f;
					Game.DrawSprite( Game.TextureIndex.Spot, p - p2, p + p2, struccolour, struccolour, seedscale, seedscale );
					p.Y += 5;
					Agent.DrawSeedling( mSeedlingData, 1, p, faction, 0, 0, 1, 1.57079f, 1f );
				}
			}

			faction = 0;
			if( mSelectedAsteroid != null )
			{
				faction = Empire.HumanFaction;
				if( !mSelectedAsteroid.AvailableStructureSpace() )
					faction = 0;

				if( mSelectedAsteroid.GetNumSeedlings( Empire.HumanFaction ) < Globals.StructuresDefense.TreeCost )
					faction = 0;
			}

			struccolour = ColonyGame.GetFactionColour( faction, 0 );
			struccolour.A = 0.2f;

			if( !mButtonDefend.Hidden )
			{
				if( mSelectedAsteroid != null )
				{
					Jalromex.Maths.Vector3f p = new Jalromex.Maths.Vector3f( mButtonDefend.X + mButtonDefend.Width / 2, mButtonDefend.Y + mButtonDefend.Height / 2, 0 );
					Jalromex.Maths.Vector3f p2 = new Jalromex.Maths.Vector3f( mButtonDefend.Width / 2, 0, 0 );

					p.X += WorldPosition.X;
					p.Y += WorldPosition.Y;

					float seedscale = 1.2f;
					p.Y += 3;
					Game.DrawSprite( Game.TextureIndex.Spot, p - p2, p + p2, struccolour, struccolour, seedscale, seedscale );
					p.Y += 3;
					Missile.DrawMissile( mSeedlingData, 1, p, faction, 0, 0, 1, 4.71238f, 1f );
				}

			}

			// Flower button icons use human colours when the selection holds human flowers; their
			// background spot keeps the tint computed for the defense button.
			faction = 0;
			if( mSelectedAsteroid != null && mSelectedAsteroid.Flowers( Empire.HumanFaction ).Count > 0 )
			{
				faction = Empire.HumanFaction;
			}

			if( !mButtonFlowerSeeder.Hidden )
			{
				if( mSelectedAsteroid != null )
				{
					Jalromex.Maths.Vector3f p = new Jalromex.Maths.Vector3f( mButtonFlowerSeeder.X + mButtonFlowerSeeder.Width / 2, mButtonFlowerSeeder.Y + mButtonFlowerSeeder.Height / 2, 0 );
					Jalromex.Maths.Vector3f p2 = new Jalromex.Maths.Vector3f( mButtonFlowerSeeder.Width / 2, 0, 0 );

					p.X += WorldPosition.X;
					p.Y += WorldPosition.Y;

					float seedscale = 1.2f;

					p.Y -= 3;


					Game.DrawSprite( Game.TextureIndex.Spot, p - p2, p + p2, struccolour, struccolour, seedscale, seedscale );


					Jalromex.Core.ColorF edge = ColonyGame.GetFactionColour( faction, 0 );
					Jalromex.Core.ColorF body = ColonyGame.GetFactionColour( faction, 1 );
					Jalromex.Core.ColorF flower = ColonyGame.GetFactionColour( faction, 2 );
					Jalromex.Core.ColorF seed = ColonyGame.GetFactionColour( faction, 3 );
					Jalromex.Core.ColorF spot = ColonyGame.GetFactionColour( faction, 4 );


					Jalromex.Maths.Vector3f p3;

					p3 = p;
					p3.X -= mButtonFlowerSeeder.Width * 0.1f;
					p3.Y -= mButtonFlowerSeeder.Height * 0.1f;
					Flower.DrawFlower( 0.8f, edge, body, flower, seed, spot, mSeedlingData, 4.71238f, p3 );

					p3 = p;
					p3.X += mButtonFlowerSeeder.Width * 0.3f;
					p3.Y += mButtonFlowerSeeder.Height * 0.3f;

					Attributes a = new Attributes( 0.5f, 0.5f, 0.5f );
					Agent.DrawSeedling( a, 0.8f, p3, faction, 0, 0, 1, 1.57079f, 1f );
				}
			}

			if( !mButtonFlowerDefend.Hidden )
			{
				if( mSelectedAsteroid != null )
				{
					Jalromex.Maths.Vector3f p = new Jalromex.Maths.Vector3f( mButtonFlowerDefend.X + mButtonFlowerDefend.Width / 2, mButtonFlowerDefend.Y + mButtonFlowerDefend.Height / 2, 0 );
					Jalromex.Maths.Vector3f p2 = new Jalromex.Maths.Vector3f( mButtonFlowerDefend.Width / 2, 0, 0 );

					p.X += WorldPosition.X;
					p.Y += WorldPosition.Y;

					float seedscale = 1.2f;
					p.Y -= 3;
					Game.DrawSprite( Game.TextureIndex.Spot, p - p2, p + p2, struccolour, struccolour, seedscale, seedscale );

					Jalromex.Core.ColorF edge = ColonyGame.GetFactionColour( faction, 0 );
					Jalromex.Core.ColorF body = ColonyGame.GetFactionColour( faction, 1 );
					Jalromex.Core.ColorF flower = ColonyGame.GetFactionColour( faction, 2 );
					Jalromex.Core.ColorF seed = ColonyGame.GetFactionColour( faction, 3 );
					Jalromex.Core.ColorF spot = ColonyGame.GetFactionColour( faction, 4 );

					Jalromex.Maths.Vector3f p3;

					p3 = p;
					p3.X -= mButtonFlowerSeeder.Width * 0.1f;
					p3.Y -= mButtonFlowerSeeder.Height * 0.1f;
					Flower.DrawFlower( 0.8f, edge, body, flower, seed, spot, mSeedlingData, 4.71238f, p3 );

					p3 = p;
					p3.X += mButtonFlowerSeeder.Width * 0.3f;
					p3.Y += mButtonFlowerSeeder.Height * 0.3f;

					Attributes a = new Attributes( 0.5f, 0.5f, 0.5f );
					Missile.DrawMissile( a, 0.8f, p3, faction, 0, 0, 1, 4.71238f, 1f );

				}
			}
			Jalromex.Drawing.Batcher.Instance.Flush();
		}

		/// <summary>
		/// Clears the selection and every drag, send and filter state and hides the filter window
		/// and panes; later Updates then slide the panel out if AutoHide is on.
		/// </summary>
		void Deselect()
		{
			mFilterWindow.Hide();
			mFilterMode = -1;

			mDoubleClickTimer = 0;
			mSelectedAsteroid = null;
			mSendMode = false;
			mDragged = false;
			mRightDragged = false;
			mSelectedThisDrag = false;
			mNumAvailableAgents = 0;

			foreach( Jalromex.UI.Pane p in mPanes )
			{
				p.Hide();
			}
		}
	}
}
