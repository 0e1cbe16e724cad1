/*
 * Holds a texture that is drawn over several frames. The constructor creates a fully transparent
 * surface and registers it with the texture loader under the CRC32 of its name. Update runs the
 * current generator in time-limited slices and works through a queue of instruction strings. When
 * the last instruction finishes, BuildSprite creates the sprite and sets filtering and depth state
 * on the batcher's blitters for this texture. After that, Alpha rises from 0 to 1 over three
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SdlDotNet.Graphics;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Filing;
using Drawing = System.Drawing;

namespace Eufloria {
    class TextureResource {
        private static readonly float mFadeInSpeed = 1f / 3f;
        public Surface Surface;
        public TextureHandle Handle;
        public GLSprite Sprite;
        public string Name { get { return Handle.filename; } }
        public long UID { get { return Handle.crc; } }
        public bool Completed { get { return mCompleted; } }
        public float Alpha { get { return mAlpha; } }
        private bool mCompleted;
        private float mAlpha;

        private List<string> mInstructions = new List<string>();
        private int mCurrentInstruction;
        private Generation2.Generator mCurrentGenerator;

        public TextureResource( string name, int width, int height ) {
            Handle = new TextureHandle();
            Handle.filename = name;
            Handle.crc = CRC.GetCrc32( name );
            Surface = new Surface( width, height );

            Surface.Fill( Color.FromArgb( 0, Color.White ) );
            TextureLoader.Instance.Add( Handle, Surface );
        }

        public void Update( float time ) {
            if ( mCompleted ) {
                if ( mAlpha < 1f ) { mAlpha += time * mFadeInSpeed; if ( mAlpha > 1f ) mAlpha = 1f; }
                return;
            }

            if ( mCurrentGenerator != null ) {
                // The budget for generator work equals the frame's own duration, expressed as time
                // * 1000.
                float maxTimePerFrame = time * 1000f;

                PrecisionTimer timer = new PrecisionTimer();
                timer.Start();

                bool keepWorking = true;
                // Iterates until the generator completes, which moves on to the next instruction,
                // or until the timer's reading divided by a million exceeds the budget; the work
                // resumes on the next Update.
                while ( keepWorking ) {
                    mCurrentGenerator.Iterate();
                    if ( mCurrentGenerator.Completed ) { NextInstruction(); return; }

                    timer.Stop();
                    double elapsed = timer.Duration( 1 );
                    double elapsedMS = elapsed / 1000000;

                    if ( elapsedMS > maxTimePerFrame ) { return; }
                }
            } else {
                if ( mInstructions.Count == 0 ) { return; } else { ParseInstruction( mInstructions[ mCurrentInstruction ] ); }
            }
        }

        public void QueueInstruction( string instruction ) { mInstructions.Add( instruction ); }
        private void ParseInstruction( string instruction ) { }
        private void NextInstruction() {
            mCurrentInstruction++;
            // Once past the last instruction, the texture is marked complete and built into a
            // sprite, and later updates only fade it in.
            if ( mCurrentInstruction >= mInstructions.Count ) { mCompleted = true; BuildSprite(); } else { ParseInstruction( mInstructions[ mCurrentInstruction ] ); }
        }

        private void BuildSprite() {
            Sprite = new GLSprite( Surface );
            Sprite.Refresh();

            // Both the opaque and the alpha blitters for this texture's CRC get filtering turned
            // on and depth and alpha tests turned off; only the opaque one also stops depth
            // writes.
            Batcher.Instance.Blitter( Handle.crc ).SetMinFilter( true );
            Batcher.Instance.Blitter( Handle.crc ).SetMagFilter( true );
            Batcher.Instance.Blitter( Handle.crc ).GlDepthTest = false;
            Batcher.Instance.Blitter( Handle.crc ).GlAlphaTest = false;
            Batcher.Instance.Blitter( Handle.crc ).GlWriteToDepthBuffer = false;

            Batcher.Instance.AlphaBlitter( Handle.crc ).SetMinFilter( true );
            Batcher.Instance.AlphaBlitter( Handle.crc ).SetMagFilter( true );
            Batcher.Instance.AlphaBlitter( Handle.crc ).GlDepthTest = false;
            Batcher.Instance.AlphaBlitter( Handle.crc ).GlAlphaTest = false;
        }
    }
}
