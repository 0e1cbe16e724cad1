/*
 * A UI button that keeps pressed and highlighted state as flags, changes them from mouse messages,
 * and draws a frame chosen by that state, with an optional centred image and text. State changes
 * send the configured pressed or released message, plus a sound event, through SendMessage. Sound
 * filenames are static, so all buttons share them. A sticky button toggles on each click. A normal
 * one presses on a left-button press and releases on a left-button release or when the mouse
 * leaves.
 */
using System;
using System.Drawing;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Filing;
using Jalromex.Drawing;
using SdlDotNet.Graphics;
using Jalromex.Input;

namespace Jalromex.UI
{
	/// <summary>
	/// Defines a button on a Game UI
	/// </summary>
	public class Button : Widget
	{
		/// <summary>
		/// Flags, so both bits can be set at once: a highlighted, held button is Pressed |
		/// Highlighted, value 3.
		/// </summary>
		[Flags]
		enum ButtonState
		{
			Nothing = 0,
			Pressed = 1,
			Highlighted = 2
		}

		public bool Pressed { get { return ( mState & ButtonState.Pressed ) != ButtonState.Nothing; } }
		public bool Highlighted { get { return ( mState & ButtonState.Highlighted ) != ButtonState.Nothing; } }
		public bool Sticky { get { return mSticky; } set { mSticky = value; } }
		/// <summary>
		/// Each time the image is set, its texture is loaded and a new sprite is built.
		/// </summary>
		public string Image { get { return mImage; } set { mImage = value;
			TextureHandle th = TextureLoader.Instance.Load( mImage );
			mSurface = TextureLoader.Instance.GetTexture( th );
			mSprite = new GLSprite( mSurface );
		} }
		public string Text { get{ return mText; } set{ mText = value; } }
		public UiEventArgs OnReleasedMessage { get{ return mOnReleasedMessage; } set{ mOnReleasedMessage = value; } }
		public UiEventArgs OnPressedMessage { get{ return mOnPressedMessage; } set{ mOnPressedMessage = value; } }
		public ColorF TextColour { get{ return mTextColour; } set{ mTextColour = value; } }
		public float TextSize { get{ return mTextSize; } set{ mTextSize = value; } }

		public static string OnHighlightedSoundFilename { get{ return mOnHighlightedSoundFilename; } set{ mOnHighlightedSoundFilename = value; } }
		public static string OnDeHighlightedSoundFilename { get{ return mOnDeHighlightedSoundFilename; } set{ mOnDeHighlightedSoundFilename = value; } }
		public static string OnPressedSoundFilename { get{ return mOnPressedSoundFilename; } set{ mOnPressedSoundFilename = value; } }
		public static string OnReleasedSoundFilename { get{ return mOnReleasedSoundFilename; } set{ mOnReleasedSoundFilename = value; } }
		/// <summary>
		/// Static and shared by every button; null means that sound event is not sent.
		/// </summary>
		static string mOnHighlightedSoundFilename = null;
		static string mOnDeHighlightedSoundFilename = null;
		static string mOnPressedSoundFilename = null;
		static string mOnReleasedSoundFilename = null;

		public GLSprite Sprite { get { return mSprite; } }

		ButtonState mState = ButtonState.Nothing;
		bool mSticky = false;
		string mImage = null;
		string mText = null;
		float mTextSize = 1;
		UiEventArgs mOnReleasedMessage = null;
		UiEventArgs mOnPressedMessage = null;
		ColorF mTextColour = new ColorF(0, 0, 0, 1);
		Surface mSurface = null;
		GLSprite mSprite = null;

		public Button( UI manager, Widget parent, System.Drawing.Rectangle rect )
			:base( manager, parent, rect )
		{
			Name = "Button";
		}

		public override bool HandleInput( KeyboardStateRecorder keys, MouseStateRecorder mouse )
		{
			bool handled = base.HandleInput( keys, mouse );
			return handled;
		}

		public override bool ReceiveMessage( Widget SourceWidget, UiEventArgs message )
		{
			// Every mouse message is consumed by returning true, even kinds the button ignores;
			// other messages go to the base widget.
			if ( message is OnMouseEventArgs )
			{
				OnMouseEventArgs mouseMessage = (OnMouseEventArgs)message;

				if ( message is OnMouseClickArgs )
				{
					// A sticky button toggles on each click and ignores release messages.
					if ( mSticky )
					{
						if ( !Pressed )
						{
							Press();
							PlayPressedSound();
						}
						else
						{
							Release();
							PlayReleasedSound();
						}
					}
					else
					{
						if ( mouseMessage.State.LButtonJustPressed )
						{
							if ( !Pressed )
							{
								Press();
								PlayPressedSound();
							}
						}
					}
				}

				if ( message is OnMouseReleaseArgs )
				{
					if ( !mSticky )
					{
						if ( mouseMessage.State.LButtonJustReleased )
						{
							if ( Pressed )
							{
								Release();
								PlayReleasedSound();
							}
						}
					}
				}

				// these are for button state
				if ( message is OnMouseEnterArgs
					|| message is OnMouseMoveArgs )
				{
					// Tested before the flag is set, so the sound plays only on the transition,
					// not on every move.
					if ( !Highlighted )
					{
						PlayHighlightedSound();
					}
					mState |= ButtonState.Highlighted;
				}

				if ( message is OnMouseExitArgs )
				{
					if ( Highlighted )
					{
						PlayDeHighlightedSound();
					}
					mState &= ~ButtonState.Highlighted;

					// Leaving clears the pressed bit directly rather than through Release, so no
					// released message or sound is sent.
					if ( !mSticky )
					{
						mState &= ~ButtonState.Pressed;
					}
				}

				return true;
			}
			else
				return base.ReceiveMessage( SourceWidget, message );
		}

		private void PlayDeHighlightedSound()
		{
			if ( OnDeHighlightedSoundFilename != null )
			{
				SendMessage( this, new UiSoundEventArgs().WithFilename( OnDeHighlightedSoundFilename ) );
			}
		}

		private void PlayHighlightedSound()
		{
			if ( OnHighlightedSoundFilename != null )
			{
				SendMessage( this, new UiSoundEventArgs().WithFilename( OnHighlightedSoundFilename ) );
			}
		}

		private void PlayPressedSound()
		{
			if ( OnPressedSoundFilename != null )
			{
				SendMessage( this, new UiSoundEventArgs().WithFilename( OnPressedSoundFilename ) );
			}
		}

		/// <summary>
		/// Press and Release send only the configured UI message; the callers in ReceiveMessage
		/// send the sound separately.
		/// </summary>
		public void Press()
		{
			mState |= ButtonState.Pressed;
			if ( OnPressedMessage != null )
			{
				SendMessage( this, OnPressedMessage );
			}
		}

		public void Release()
		{
			mState &= ~ButtonState.Pressed;
			if ( OnReleasedMessage != null )
			{
				SendMessage( this, OnReleasedMessage );
			}
		}

		private void PlayReleasedSound()
		{
			if ( OnReleasedSoundFilename != null )
			{
				SendMessage( this, new UiSoundEventArgs().WithFilename( OnReleasedSoundFilename ) );
			}
		}

		public override void Draw()
		{
			Vector2i topLeft = WorldPosition;

			// change button state
			Vector2i alteration = new Vector2i( 0, 0 );

			ColorF color = Manager.WindowColour;
			color.A *= DrawAlpha;

			Rectangle rect;

			// draw appropriate button graphic
			if ( ( mState & ButtonState.Pressed ) != ButtonState.Nothing )
			{
				// If the frame image for the current state is missing, the method returns and
				// draws nothing, not even the image or text.
				if ( Manager.BaseButtonPressedImage == null )
					return;
				rect = WorldRect;
				Manager.BaseButtonPressedImage.DrawInside( rect, color );
				// Pressed content is drawn one pixel lower.
				alteration.X = 0;
				alteration.Y = 1;
			}
			else
			{
				if ( ( mState & ButtonState.Highlighted ) == ButtonState.Nothing )
				{
					if ( Manager.BaseButtonImage == null )
						return;
					rect = WorldRect;
					Manager.BaseButtonImage.DrawInside( rect, color );
				}
				else
				{
					if ( Manager.BaseButtonHighlightImage == null )
						return;
					rect = WorldRect;
					Manager.BaseButtonHighlightImage.DrawInside( rect, color );
				}
			}

			// draw text or image or both
			if ( Image != null )
			{
				// Centres the sprite: a 100-wide button with a 32-wide texture draws it at left +
				// 50 - 16, that is left + 34.
				mSprite.Draw( new Vector2i( topLeft.X + alteration.X + ( Width / 2 ) - mSprite.TextureWidth / 2,
					topLeft.Y + alteration.Y + ( Height / 2 ) - mSprite.TextureHeight / 2 ), color.GetColor() );
			}

			if ( Text != null )
			{
				// Text uses its own colour, faded by the same DrawAlpha as the frame.
				color = mTextColour;
				color.A *= DrawAlpha;

				string text = Manager.Font.Deformat( Text );

				int xPos = Width / 2;
				xPos -= Manager.Font.GetStringWidth( text, mTextSize ) / 2;
				int yPos = Height / 2;
				yPos -= (int)Manager.Font.GetLineHeight( mTextSize ) / 2;

				// Centring is done by the font's justification within the button's rectangle at
				// its world position.
				Manager.Font.Draw( Text,
					new RectangleF( topLeft.X, topLeft.Y, mLocalRect.Width, mLocalRect.Height ),
					BitmapFont.HorizontalJustification.Centre,
					BitmapFont.VerticalJustification.Centre,
					0,
					color, mTextSize, true );

				// Flush pushes the batched text out before anything else draws.
				Batcher.Instance.Flush();
			}
		}
	}
}
