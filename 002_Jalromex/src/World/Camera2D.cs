using System;
using Tao.OpenGl;
using Jalromex.Maths;
using Jalromex.Entities;
using Jalromex.Input;
using Jalromex.Core;
using System.Drawing;

namespace Jalromex.World
{
	/// <summary>
	/// Provides a camera extension for 2D graphical worlds {centre for X/Y, 1.0 per pixel}
	/// </summary>
	public class Camera2D
	{
        #region Data members
        private Vector2f mPosition = new Vector2f(0, 0);
		/// <summary>
		/// Vector to target
		/// </summary>
		public Vector2f Target = new Vector2f(0,0);
        /// <summary>
        /// Maintain a strong relationship with this entity
        /// NB which overrides any Target value from above
        /// </summary>
        private Entity mTargetEntity = null;
		private float mZoom = 1.0f;
        #endregion Data members
        #region Construction & Destruction
        public Camera2D()
		{
		}

        #endregion Construction & Destruction    
        #region Properties
        public Vector2f Position
		{
			set
			{
				mPosition = value;
			}
			get
			{
				return mPosition;
			}
		}
        public Entity TargetEntity
        {
            set
            {
                mTargetEntity = value;
            }
            get
            {
                return mTargetEntity;
            }
        }

        public float Zoom
		{
			set
			{
                // Zero or negative zoom is ignored, which keeps the divisions by Zoom below from
                // dividing by zero.
                if (value > 0.0f)
                {
                    mZoom = value;
                }
			}
			get
			{
				return mZoom;
			}
		}
        #endregion Properties
        #region Public methods
        /// <summary>
        /// Zoom in and out increments, NB should remain powers of 2!
        /// </summary>
        public void ZoomIn()
        {
            // Below 1 zoom doubles, from 1 up it steps by whole units: 0.25 -> 0.5 -> 1 -> 2 -> 3.
            if (Zoom <= 1.0f)
                Zoom *= 2.0f;
            else
                Zoom += 1.0f;
            if (Zoom >= 1.0f)
                Zoom = (int)Zoom;
        }

        public void ZoomOut()
        {
            // Above 2 zoom steps down by one and truncates; at 2 or below it halves: 3 -> 2 -> 1
            // -> 0.5.
            if (Zoom - 1.0f > 1.0f)
            {
                Zoom -= 1.0f;
                Zoom = (int)Zoom;
            }
            else
                Zoom /= 2.0f;
        }
        /// <summary>
        /// Move a certain distance towards the target, wait no longer than
        /// 'Time' but don't overshoot the target at any time!
        /// </summary>
        public void Update(float TimeInterval)
        {
            if (TargetEntity != null)
                Target = mTargetEntity.Position;
            Vector2f mVecTo = Target - mPosition;

            // Scale the step by the number of 60fps frames this interval represents
            float desiredFramesPerSecond = 60.0f;
            float timeMultiplier = desiredFramesPerSecond * TimeInterval;
            // Leaves 0.2 of the gap, which moves the camera to within 20% of the target per 1/60 s
            // frame. At 30 fps the multiplier is 2, so 0.2^2 = 0.04 is left. A zero interval leaves
            // the whole gap, so the camera does not move.
            mVecTo *= 1.0f - (float)Math.Pow(0.2f, timeMultiplier);
            
            // perform move 
            mPosition = mPosition + mVecTo;
        }
        /// <summary>
        /// Returns the position which would be 0,0 on screen in world coordinates
        /// thereafter moving camera is just zoom + translate
        /// </summary>
        /// <returns></returns>
        public Vector2f GetScreenTopLeft(Size size)
        {
            // Visible world size: an 800 px wide screen at zoom 2 covers 400 world units, whose
            // half, 200, is subtracted from the position.
            int mScreenCx = (int)((float)size.Width / Zoom);
            int mScreenCy = (int)((float)size.Height / Zoom);

            // Depending on the zoom factor, figure out what this means
            // First find out at a constant zoom where the middle is
            int xmiddle = mScreenCx / 2;
            int ymiddle = mScreenCy / 2;
            Vector2f topleft = new Vector2f(mPosition.X, mPosition.Y);
            topleft.X -= xmiddle;
            topleft.Y -= ymiddle;
            return topleft;
        }
        /// <summary>
        /// Returns the velue you need to add to world coords to get scr coords 
        /// works with standard translate/zoom
        /// </summary>
        /// <returns></returns>
        public Vector2i GetWorldOrigin(Size screenSize)
        {
            Vector2f topLeft = GetScreenTopLeft(screenSize);
            // Integer truncation here and in GetScreenTopLeft can leave world-to-screen off by up
            // to a pixel.
            Vector2i scrCoord = new Vector2i(-(int)(topLeft.X*Zoom), -(int)(topLeft.Y*Zoom));
            return scrCoord;
        }
        public Rectangle GetScreenWindowInWorldCoords(Size size)
        {
            int mScreenCx = (int)((float)size.Width / Zoom);
            int mScreenCy = (int)((float)size.Height / Zoom);

            // Depending on the zoom factor, figure out what this means
            // First find out at a constant zoom where the middle is
            int xmiddle = mScreenCx / 2;
            int ymiddle = mScreenCy / 2;
            Rectangle screenrect = new Rectangle((int)(mPosition.X - xmiddle), (int)(mPosition.Y - ymiddle), 
                mScreenCx, mScreenCy);
            return screenrect;
        }

        public Vector2i WorldToScreen(Vector2i WorldPosition, Size screenSize)
        {
            // start off the same for every zoom factor...
            Vector2i origin = GetWorldOrigin(screenSize);
            return new Vector2i((int)(origin.X + WorldPosition.X * Zoom),
                (int)(origin.Y + WorldPosition.Y * Zoom));

        }

        public Vector2i ScreenToWorld(Vector2i ScreenPosition, Size screenSize)
        {
            Vector2f topleft = GetScreenTopLeft(screenSize);
            // Inverse of WorldToScreen up to rounding, using the same top-left.
            Vector2i WorldPosition = new Vector2i((int)(topleft.X + ScreenPosition.X / Zoom),
                (int)(topleft.Y + ScreenPosition.Y / Zoom));

            return WorldPosition;
        }
        #endregion Public methods
    }
}
