/*
 * Runs a 2D orthographic view that eases toward a requested centre and zoom each frame. Update
 * turns wheel, key and drag input into Target and mTargetZoom, or follows an entity given to
 * SetFocus. UpdateZoomAndPosition then moves Position and mZoom toward those goals with capped
 * acceleration, and UpdateScreenRect rebuilds the projection matrix, frustum and visible world
 * rectangle. LimitTo, when called, keeps the view inside an empire's explored area and caps
 * zoom-out. Target and Position hold the negated world centre, which is why cursor and entity
 * positions are multiplied by -1.
 */
#region USINGZ

using System;
using System.Drawing;
using Jalromex;
using Jalromex.Maths;
using Tao.OpenGl;
using SdlDotNet;

#endregion

namespace Eufloria
{
    class Camera
    {
        public enum CameraZoomMode
        {
            Magnetic,
            HoldPoint,
        };

        public Vector3f Position;
        public Vector3f Target;
        public float Scale { get { return mScale; } }

        private CameraZoomMode mZoomMode = CameraZoomMode.Magnetic;

        public CameraZoomMode ZoomMode
        {
            set 
            { 
                mZoomMode = value;
            }
        }

        public float Zoom
        {
            // Maps the internal inverse zoom to world units per screen pixel on a squared curve,
            // so steps get finer when close in: mZoom 1 gives 0.15, the starting 4 gives 1.65 and
            // the default cap 18 gives 32.45. The setter only sets the goal, which
            // UpdateZoomAndPosition eases toward.
            get { return 0.05f + (float)Math.Pow(mZoom, 2) * Math.Sign(mZoom) / 10f ; }
            set { mTargetZoom = value; }
        }

        public void SetZoomNow(float zoom)
        {
            mZoom = mTargetZoom = zoom;
        }

        private float mAcceleration = 180;
        private float mSpeed = 0;
        private Vector3f mLastTarget = new Vector3f();
        private float mZoom = 4; // inverse zoom
        private float mScale = 1;
        public  bool  InitialPositionGiven = false;
        private float mTargetZoom = 4; // inverse zoom

        private float mHalfMoveDist = 0;
        private float mZoomAcceleration = 0.5f;
        private float mZoomSpeed = 0;

        private RectangleF mScreenRect;
        /// <summary>
        /// Starts inverted, with Left 1e9 and Right -1e9, so the first Min and Max calls in LimitTo
        /// replace every edge with real asteroid bounds.
        /// </summary>
        private RectangleF mTargetLimitRect = new RectangleF(1000000000, 1000000000, -2000000000, -2000000000);
        private RectangleF mLimitRect = new RectangleF(1000000000, 1000000000, -2000000000, -2000000000);
        private bool mFirstLimitAssign = true;

        private Matrix mProjectionMatrix = new Matrix();
        private Frustum mFrustum = new Frustum();


        public ColonyGame mGame;

        private GameEntity FocusEntity { get { return mCurrentFocusEntity; } }
        private GameEntity mCurrentFocusEntity;
        
        private float mMaxZoom = 18;

        private Vector3f mFocusOffset = new Vector3f(0f, 0f, 0f);
        

        public Camera(ColonyGame game)
        {
            mGame = game;
            Position = Target = new Vector3f(0, 0, 0);
        }

        public RectangleF GetScreenRect()
        {
            return mScreenRect;
        }

        private RectangleF UpdateScreenRect()
        {
            float zoom = Zoom;

            // The screen's width covers ScreenWidth * zoom world units, so 800 pixels at zoom 1.65
            // show 1320 units. The negative h flips Y to grow downward. Position is scaled into
            // clip units for the translation so the world point -Position lands mid-screen.
            float w = 1.0f / ((float)Game.Instance.ScreenWidth * zoom / 2f);
            float h = -1.0f / ((float)Game.Instance.ScreenHeight * zoom / 2f);

            mProjectionMatrix[0] = w;
            mProjectionMatrix[1] = 0.0f;
            mProjectionMatrix[2] = 0.0f;
            mProjectionMatrix[3] = 0.0f;

            mProjectionMatrix[4] = 0.0f;
            mProjectionMatrix[5] = h;
            mProjectionMatrix[6] = 0.0f;
            mProjectionMatrix[7] = 0.0f;

            mProjectionMatrix[8] = 0.0f;
            mProjectionMatrix[9] = 0.0f;
            mProjectionMatrix[10] = 0.01f;
            mProjectionMatrix[11] = 0.0f;

            mProjectionMatrix[12] = 0.0f;

            Vector3f p = Position;
            p.X *= w;
            p.Y *= h;

            mProjectionMatrix.LoadTranslation(p);

            mFrustum.GenerateFrom(mProjectionMatrix);

            RectangleF rect = new RectangleF();
            float minx = 0, maxx = 0, miny = 0, maxy = 0;
            // Bounds are read at z 0 on the row and column given by Position, giving the world
            // rectangle cached for GetScreenRect and LimitTo.
            mFrustum.GetXBounds(Position.Y, 0, ref minx, ref maxx);
            mFrustum.GetYBounds(Position.X, 0, ref miny, ref maxy);
           
            rect.X = minx;
            rect.Width = maxx - minx;
            rect.Y = miny;
            rect.Height = maxy - miny;

            mScreenRect = rect;
            return rect;
        }

        public bool IsOnScreen(Vector3f v)
        {
            return mFrustum.Contains(v);
        }

        public bool IsOnScreen(Vector3f v, float radius)
        {
            // The frustum's x and y limits at v's row and column are widened by radius, so an
            // object whose centre is just off screen but whose body overlaps still counts.
            float minx = 0, maxx = 0, miny = 0, maxy = 0;
            mFrustum.GetXBounds(v.Y, 0, ref minx, ref maxx);
            mFrustum.GetYBounds(v.X, 0, ref miny, ref maxy);

            minx -= radius;
            maxx += radius;
            miny -= radius;
            maxy += radius;

            return v.X > minx && v.X < maxx && v.Y > miny && v.Y < maxy;
        }

        private float mNewFocusTimeoutMin = 10;
        private float mNewFocusTimeoutMax = 60;
        private float mNewFocusTimer = 0;


        public void Update(float time)
        {
            if (mNewFocusTimer > 0)
                mNewFocusTimer -= time;

            // Converts elapsed time into a count of 60 Hz frames, so 1/60 s gives friction 0.1.
            // Friction is capped at 1 so a long frame cannot overshoot the goal.
            float offset = (time * 60f);           // Global offset for movements, keeps timing consistent.

            float globalFriction = 0.1f * offset;      // Default friction
            if (globalFriction > 1)
                globalFriction = 1;

            Vector3f d = (Target - Position);
            float dist = d.Length;

            float zoomstrength = 0.5f;

            float maxzoom = mMaxZoom;

            bool newFocus = false;
            if (Game.Mouse.WheelDown == true)
            {
                newFocus = true;

                // Wheel zoom first moves Target relative to the cursor according to ZoomMode, then
                // steps the goal by 0.5. Keys change it by 5 per second with no target shift.
                // Inverse zoom stays between 1 and the current maximum.
                GetTarget(false);

                if (mTargetZoom < maxzoom)
                {
                    mTargetZoom += zoomstrength;
                    if (mTargetZoom > maxzoom)
                        mTargetZoom = maxzoom;
                }
            }

            if ((Game.Instance.TestKeyHeld(KeyConfig.Keys.ZoomOut1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.ZoomOut2)))
            {
                newFocus = true;

                if (mTargetZoom < maxzoom)
                {
                    mTargetZoom += 5 * time;
                    if (mTargetZoom > maxzoom)
                        mTargetZoom = maxzoom;
                }
            }

            if ((Game.Instance.TestKeyHeld(KeyConfig.Keys.ZoomIn1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.ZoomIn2)))
            {
                newFocus = true;

                if (mTargetZoom > 1)
                {
                    mTargetZoom -= 5 * time;
                    if (mTargetZoom < 1)
                        mTargetZoom = 1;
                }
            }

            if (Game.Mouse.WheelUp == true)
            {
                newFocus = true;

                GetTarget(true);

                if (mTargetZoom > 1)
                {
                    mTargetZoom -= zoomstrength;
                    if (mTargetZoom < 1)
                        mTargetZoom = 1;
                }
            }

            float RealZoom = Zoom;
            mScale = 1.0f / RealZoom;

            //do panning
            if (Game.Mouse.MButtonHeld || Game.Instance.TestKeyHeld(KeyConfig.Keys.Pan))
            {
                newFocus = true;

                Pan();
            }

            //do key panning
            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.Right1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.Right2))
            {
                newFocus = true;

                // Because Target is a negated centre, subtracting moves the view right. The step
                // scales with zoom, so keys pan 15 pixels of screen per Update call at any zoom.
                Target.X -= RealZoom * mPanSpeed;
            }
            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.Left1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.Left2))
            {
                newFocus = true;

                Target.X += RealZoom * mPanSpeed;
            }
            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.Down1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.Down2))
            {
                newFocus = true;

                Target.Y -= RealZoom * mPanSpeed;
            }
            if (Game.Instance.TestKeyHeld(KeyConfig.Keys.Up1) || Game.Instance.TestKeyHeld(KeyConfig.Keys.Up2))
            {
                newFocus = true;

                Target.Y += RealZoom * mPanSpeed;
            }

            if (mCurrentFocusEntity != null && !mCurrentFocusEntity.Active)
                mCurrentFocusEntity = null;

            // Any input this frame drops the focus and restarts the random cooldown, so SetFocus
            // has no effect for 10 to 60 time units after the player last moved the camera.
            if (newFocus)
            {
                mCurrentFocusEntity = null;

                mNewFocusTimer = mNewFocusTimeoutMin + (float)(Game.GameRandom.NextDouble() * (mNewFocusTimeoutMax - mNewFocusTimeoutMin));
            }

            if (!newFocus && mCurrentFocusEntity != null)
            {
                Target = mCurrentFocusEntity.Position + mFocusOffset;
                Target *= -1;

                globalFriction = 0.01f * offset; // friction when automatically tracking focus points
                                                 // so we don't bounce all over the place
                if (globalFriction > 1)
                    globalFriction = 1;
            }

            UpdateZoomAndPosition(globalFriction, time);

            UpdateScreenRect();
        }

        public void Pan()
        {
            float zoom = Zoom;
            Target.X += Game.Mouse.Movement.X * zoom;
            Target.Y += Game.Mouse.Movement.Y * zoom;
        }

        public void UpdateZoomAndPosition(float fric, float time)
        {
            // The zoom step is the eased share of the gap, capped at last call's step plus 0.5 *
            // fric, so zooming speeds up gradually. A step under 1E-05 is applied uncapped and
            // resets the speed.
            float diff = (mTargetZoom-mZoom) * fric;
            float sgn = Math.Sign(diff);
            diff = Math.Abs(diff);
            if (diff < 1E-05f)
            {
                mZoom += (mTargetZoom - mZoom) * fric;
                mZoomSpeed = 0;
            }
            else
            {
                if (diff > mZoomSpeed + mZoomAcceleration * fric)
                    diff = mZoomSpeed + mZoomAcceleration * fric;
                mZoom += diff * sgn;
                mZoomSpeed = diff;
            }


            // Calculate camera position
            float d = Math.Max(Scale,1);
            // The position step works the same way, but the gap is first divided by d, which is at
            // least 1, and d is multiplied back before moving. Example: gap (100,0), Scale 1, fric
            // 0.1 and mSpeed 0 give len 10, under the cap of 18, so Position moves 10 and mSpeed
            // becomes 10.
            Vector3f dist = (Target - Position);
            dist /= d;
            dist *= fric;
            float len = dist.Length;

            if (len < 1E-05f)
            {
                Position += (Target - Position) * fric;
                mSpeed = 0;
            }
            else
            {
                if (len > mSpeed + mAcceleration * fric)
                    len = mSpeed + mAcceleration * fric;

                len *= d;

                dist.Normalize();
                Position += dist * len;
                mSpeed = len / d;
            }
        }

        private void GetTarget(bool zoomIn)
        {
            switch (mZoomMode)
            {
                case CameraZoomMode.HoldPoint:
                    GetTargetReverseMode(zoomIn);
                    break;

                case CameraZoomMode.Magnetic:
                    GetTargetMagnetMode(zoomIn);
                    break;
            }
        }

        private void GetTargetMagnetMode(bool zoomIn)
        {
            // Example: a last Target of 0 and a cursor target of 100 give dist 80, leaving Target
            // at 20. It moves a fifth of the way toward the cursor for either wheel direction, and
            // mHalfMoveDist keeps 40.
            mLastTarget = Target;
            Target = GetMouseWorldPos();
            Target *= -1;

            Vector3f dist = (Target - mLastTarget);
            dist *= 0.8f;
            Target -= dist;
            mHalfMoveDist = dist.Length / 2f;
        }

        private void GetTargetReverseMode(bool zoomIn)
        {
            mLastTarget = Target;
            Target = GetMouseWorldPos();
            Target *= -1;

            // The sign of the factor sets the direction: zooming in moves Target a fifth of the
            // way toward the cursor, and zooming out moves it the same share away.
            if (zoomIn)
            {
                Target = Vector3f.Lerp(mLastTarget, Target, 0.2f);
            }
            else
            {
                Target = Vector3f.Lerp(mLastTarget, Target, -0.2f);
            }
        }

        public void SetView()
        {
            Gl.glLoadMatrixf(mProjectionMatrix.Data);
        }

        public Vector3f GetMouseWorldPos()
        {
            float w = Game.Instance.ScreenWidth;
            float h = Game.Instance.ScreenHeight;

            float cx = w / 2f;
            float cy = h / 2f;

            // The cursor's offset from the screen centre in pixels is divided by Scale into world
            // units and combined with the negated centre. Example: on an 800x600 screen, mouse at
            // (500,300), Scale 0.5 and Position.X -1000 give mx -100, then -200, so X is 1200, 200
            // units right of the centre at 1000.
            float mx = cx - Game.Mouse.X;
            float my = cy - Game.Mouse.Y;

            float s = Scale;

            mx /= s;
            my /= s;

            return new Vector3f(-(Position.X + mx), -(Position.Y + my), 0);
        }

        private float mPanSpeed = 15f;

        public void Delimit()
        {
            mMaxZoom = 18;
        }

        public void LimitTo(Empire e, float time)
        {
            if (e.OwnedAsteroids.Count == 0)
                return;

            // Starting from the previous target rectangle, Min and Max can only widen it, so the
            // allowed area keeps every region seen so far. Each visible asteroid adds its send
            // distance, the view supplement and the largest asteroid radius on all sides.
            float minx = mTargetLimitRect.Left;
            float miny = mTargetLimitRect.Top;
            float maxx = mTargetLimitRect.Right;
            float maxy = mTargetLimitRect.Bottom;
            int c = 0;
            foreach (Asteroid a in e.OwnedAsteroids)
            {
                if (a.IsVisible(e.Owner))
                {
                    c++;
                    float send = a.GetSendDistance() + Globals.Camera.ViewSupplement + Globals.Asteroids.MaxRadius;
                    float buildm = send;
                    minx = System.Math.Min(minx, a.Position.X - send);
                    miny = System.Math.Min(miny, a.Position.Y - buildm);

                    maxx = System.Math.Max(maxx, a.Position.X + send);
                    maxy = System.Math.Max(maxy, a.Position.Y + buildm);
                }
            }

            if (c == 0)
            {
                return;
            }

            mTargetLimitRect = new RectangleF(minx, miny, maxx - minx, maxy - miny);

            // First time, go right to the measurements because we probably don't have a limit rect.
            if (mFirstLimitAssign)
            {
                mFirstLimitAssign = false;
                mLimitRect = mTargetLimitRect;
            }

            float diffleft = mTargetLimitRect.Left - mLimitRect.Left;
            float diffright = mTargetLimitRect.Right - mLimitRect.Right;
            float difftop = mTargetLimitRect.Top - mLimitRect.Top;
            float diffbottom = mTargetLimitRect.Bottom - mLimitRect.Bottom;

            // The shown rectangle eases toward the target by ten times the elapsed time per call,
            // capped at 1, so growth appears smoothly.
            float fric = time * 10;
            if (fric > 1)
                fric = 1;

            minx = mLimitRect.Left + diffleft * fric;
            miny = mLimitRect.Top + difftop * fric;
            maxx = mLimitRect.Right + diffright * fric;
            maxy = mLimitRect.Bottom + diffbottom * fric;

            mLimitRect = new RectangleF(minx, miny, maxx - minx, maxy - miny);

            ////if far above target zoom, out we go to try and target fit the limit rect

            diffleft = mLimitRect.Left - mScreenRect.Left;
            diffright = mLimitRect.Right - mScreenRect.Right;
            difftop = mLimitRect.Top - mScreenRect.Top;
            diffbottom = mLimitRect.Bottom - mScreenRect.Bottom;

            // Gives the world units per pixel needed to fit the rectangle, turned into inverse
            // zoom by undoing the Zoom curve. For 4000 units over 800 pixels this is 5, and
            // sqrt(10 * 4.95) is about 7.04. The smaller axis wins, so zooming out never shows
            // past the rectangle on either axis.
            float zoomx = mLimitRect.Width / Game.Instance.ScreenWidth;
            float zoomy = mLimitRect.Height / Game.Instance.ScreenHeight;

            mMaxZoom = (float)System.Math.Min(System.Math.Sqrt(10 * (zoomx - 0.05f)), System.Math.Sqrt(10 * (zoomy - 0.05f)));

            mTargetZoom = System.Math.Min(mTargetZoom, mMaxZoom);
            if (mZoom > mMaxZoom)
            {
                mZoom += (mMaxZoom - mZoom) * 0.4f;
            }

            ////if the camera is not in the target rect
            ////shift the window

            float speedf = 1.0f;

            // Both Target and Position move by the overhang, so the view is pushed back inside at
            // once with no easing. The screen rectangle is then rebuilt for the next check.
            if (diffleft > 0)
            {
                Target.X -= diffleft * speedf;
                Position.X -= diffleft * speedf;
            }
            if (diffright < 0)
            {
                Target.X -= diffright * speedf;
                Position.X -= diffright * speedf;
            }
            if (difftop > 0)
            {
                Target.Y -= difftop * speedf;
                Position.Y -= difftop * speedf;
            }
            if (diffbottom < 0)
            {
                Target.Y -= diffbottom * speedf;
                Position.Y -= diffbottom * speedf;
            }

            UpdateScreenRect();
        }

        public void SetFocus(GameEntity entity, Vector3f offset, float targetZoom)
        {
            // Requests are dropped during the cooldown, and an accepted one restarts it, so focus
            // changes at most once per 10 to 60 time units.
            if (mNewFocusTimer > 0)
                return;

            mNewFocusTimer = mNewFocusTimeoutMin + (float)(Game.GameRandom.NextDouble() * (mNewFocusTimeoutMax - mNewFocusTimeoutMin));

            mCurrentFocusEntity = entity;
            mFocusOffset = offset;
            mTargetZoom = targetZoom;
        }
    }
}
