/*
 * Holds the settings for one animation: a texture name, a frame size, a start position, a frame
 * count, a looping flag and a handle position. All four constructors pass their values to Init.
 * They differ only in whether the size is given as a square side and whether the handle defaults
 * to BottomCentre. WithTextureSuffix returns a copy that differs only in its texture name.
 */
using System.Drawing;

namespace Jalromex.Animationery
{
    public class AnimInitData
    {
        // the bbelow it 'InitData', so we can straight away pass a structure of
        // this type to the Animation constructor!

        public string mTextureName;

        /// <summary>
        /// The square-size constructors build this as squareSize by squareSize, so 32 gives 32×32.
        /// </summary>
        public Size mSize;

        public int mStartX;
        public int mStartY;
        public int mNumFrames;

        // the pivot that all images will use
        public enum HandlePos
        {
            TopCentre,
            Centre,

            BottomCentre,
            LowerCentre,
        };
        /// <summary>
        /// Stays BottomCentre unless a constructor that takes handlePos is used.
        /// </summary>
        public HandlePos mHandlePos;

        //Whether or not the AnimInitData will loop!
        public bool mLooping;

        public AnimInitData(string textureName, int squareSize, int startX, int startY, int numFrames, bool looping) {
            Init(textureName, new Size(squareSize, squareSize), startX, startY, numFrames, looping, HandlePos.BottomCentre);
        }
        public AnimInitData(string textureName, Size size, int startX, int startY, int numFrames, bool looping) {
            Init(textureName, size, startX, startY, numFrames, looping, HandlePos.BottomCentre);
        }
        public AnimInitData(string textureName, Size size, int startX, int startY, int numFrames, bool looping, HandlePos handlePos) {
            Init(textureName, size, startX, startY, numFrames, looping, handlePos);
        }
        public AnimInitData(string textureName, int squareSize, int startX, int startY, int numFrames, bool looping, HandlePos handlePos) {
            Init(textureName, new Size(squareSize, squareSize), startX, startY, numFrames, looping, handlePos);
        }

        void Init(string textureName, Size size, int startX, int startY, int numFrames, bool looping, HandlePos handlePos)
        {
            mTextureName = textureName;
            mSize = size;
            mStartX = startX;
            mStartY = startY;
            mNumFrames = numFrames;
            mHandlePos = handlePos;
            mLooping = looping;
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, and strings are immutable, so the += rebinds only
        /// the copy's name and the original keeps its texture; "walk" with suffix "_b" gives a copy
        /// named "walk_b".
        /// </summary>
        public AnimInitData WithTextureSuffix(string suffix) { AnimInitData a = (AnimInitData)MemberwiseClone(); a.mTextureName += suffix; return a; }
    }
}
