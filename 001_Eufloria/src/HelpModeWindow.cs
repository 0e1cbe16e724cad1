/*
 * Runs a full-screen interactive help. Tutorial pages are read from an XML file into stages, each
 * holding a camera focus, a zoom and text boxes whose strings go into a shared static list. Every
 * frame, Update advances a fixed-step clock that blends from the current stage to the target
 * stage, eases the camera and zoom toward that blend, moves a demo mouse cursor between two
 * example asteroids, and fades the backdrop in or out. Draw renders the backdrop, then the example
 * scene and every stage with visible alpha in world space under the eased camera, then the buttons
 * and overlays. The NEXT, PREV and DONE buttons post HelpModeWindowArgs back to this window, whose
 * ReceiveMessage moves the target stage or starts closing.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Jalromex.Maths;
using Jalromex.UI;
using Jalromex.Core;
using Jalromex.Drawing;
using System.Xml;
using System.Drawing;
using System.IO;

namespace Eufloria
{
    /// <summary>
    /// Message posted by the three buttons: Result 0 means previous page, 1 means next page and 2
    /// means close.
    /// </summary>
    public class HelpModeWindowArgs : UiEventArgs
    {
        public int Result;

        public HelpModeWindowArgs(int result)
        {
            Result = result;
        }
    }

    /// <summary>
    /// A text panel on a help stage. Box is in world coordinates and is drawn under the window's
    /// camera transform, and TextIndex points into the window's static string list. Alpha
    /// multiplies the stage alpha; DrawMouse fades it for stage 2's cursor captions.
    /// </summary>
    class HelpModeTextBox
    {
        public RectangleF Box;
        private int mTextIndex;
        public float Alpha = 1.0f;

        public HelpModeTextBox(RectangleF box, int text)
        {
            Box = box;
            mTextIndex = text;
        }

        public int TextIndex
        {
            get { return mTextIndex; }
            set { mTextIndex = value; }
        }
    }

    /// <summary>
    /// One help page: where the camera centres, its scale (the reciprocal of the XML zoom) and its
    /// text boxes. Alpha is rewritten every frame by StageUpdate.
    /// </summary>
    class HelpModeStage
    {
        List<HelpModeTextBox> mBoxes = new List<HelpModeTextBox>();
        Vector3f mCameraFocus;
        float mScale;
        public float Alpha;

        public HelpModeStage(Vector3f camTarget, float scale)
        {
            CameraFocus = camTarget;
            Scale = scale;
        }

        internal List<HelpModeTextBox> Boxes
        {
            get { return mBoxes; }
        }

        public Vector3f CameraFocus
        {
            get { return mCameraFocus; }
            set { mCameraFocus = value; }
        }

        public float Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        public void AddBox(HelpModeTextBox box)
        {
            mBoxes.Add(box);
        }
    }

    class HelpModeWindow : Window
    {
        Asteroid mExampleAsteroid, mExampleAsteroid2;
        Structure mExampleDefenseTree, mExampleDysonTree;
        /// <summary>
        /// Read by LoadXML relative to the working directory; if the file is absent, the stage list
        /// keeps whatever it already held.
        /// </summary>
        string filename = "Resources/tutorial.xml";

        List<HelpModeStage> mStages = new List<HelpModeStage>();

        /// <summary>
        /// Mid-range attributes used for the example asteroids and the drawn seedling.
        /// </summary>
        Attributes mAverageAttributes = new Attributes(0.5f, 0.5f, 0.5f);

        ColonyGame mGame;

        Vector3f mCamPos = new Vector3f(0, 0, 0);
        Vector3f mCamTarget = new Vector3f(0, 0, 0);
        Vector3f mAgentPos = new Vector3f(-1100, -650, 0);
        Vector3f mAgentFocus = new Vector3f(-770, -520, 0);
        Vector3f mAsteroidFocus = new Vector3f(-150, -100, 0);
        Vector3f mSendFocus = new Vector3f(1500, -1000, 0);

        /// <summary>
        /// Length of a stage blend in the fixed time units of Update, which adds 1/60 per frame, so
        /// about 60 frames.
        /// </summary>
        float mTransitionDuration = 1.0f;

        Vector3f mMousePos = new Vector3f(0, 0, 0);

        float mBackgroundAlpha = 0.0f;
        /// <summary>
        /// Current world-to-screen zoom, eased toward mTargetScale in Update and used by Draw,
        /// DrawMouse and GetScreenPos.
        /// </summary>
        float mScale = 0.5f;
        float mTargetScale = 0.5f;

        bool mClosing = false;

        /// <summary>
        /// Step 0 to 14 of the demo mouse script on stage 2; mMousePauseTimer holds the wait before
        /// the cursor moves on.
        /// </summary>
        int mMousePhase = 0;
        float mMousePauseTimer = 0;

        /// <summary>
        /// The camera blends from mCurrentStage to mTargetStage; the two are equal when no
        /// transition is running.
        /// </summary>
        int mCurrentStage = 0;
        int mTargetStage = 0;
        float mMoveTimer = 0;

        Button mNextButton, mPrevButton, mDoneButton;

        /// <summary>
        /// Covers the whole screen, starts hidden and stays on top. It builds two example
        /// asteroids, the example trees and the three buttons, then calls Reset, which needs the
        /// buttons to exist already.
        /// </summary>
        public HelpModeWindow()
            : base(Game.UI, null, new Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight))
        {
            Resizeable = false;
            Moveable = false;
            HasCloseButton = false;
            AlwaysOnTop = true;
            Hidden = true;

            mGame = Game.Instance.ColonyGame;

            // add two example asteroids
            mExampleAsteroid = new Asteroid();
            mExampleAsteroid.Position = new Vector3f(0, 0, 0);
            mExampleAsteroid.Activate(mAverageAttributes);
            mExampleAsteroid.Owner = 1;
            // Each asteroid is removed from the spatial partition and has frustum checking
            // switched off, so drawing it does not depend on the game camera's view.
            mExampleAsteroid.RemoveFromSpatialPartition();
            mExampleAsteroid.DoFrustumCheck = false;

            mExampleAsteroid2 = new Asteroid();
            mExampleAsteroid2.Position = new Vector3f(3000, 200, 0);
            mExampleAsteroid2.Activate(mAverageAttributes);
            mExampleAsteroid2.Owner = 1;
            mExampleAsteroid2.RemoveFromSpatialPartition();
            mExampleAsteroid2.DoFrustumCheck = false;

            NewTrees();

            uint o = 16;

            // create the buttons
            Button b;

            // next button
            b = new Button(Manager, this, new System.Drawing.Rectangle(0, 0, 96, 64));
            b.AnchorH = AnchorH.Right;
            b.AnchorV = AnchorV.Bottom;
            b.AnchorOffsetBottom = o;
            // Right offsets of 16, 116 and 216 with 96-wide buttons place NEXT, PREV and DONE from
            // right to left with 4-pixel gaps.
            b.AnchorOffsetRight = o;
            b.Text = "NEXT";
            b.TextSize = 2.0f;
            b.Tooltip = "Show the next help page.";
            // Releasing the button posts Result 1 to this window's ReceiveMessage.
            b.OnReleasedMessage = new HelpModeWindowArgs(1).WithDestinationWidget(this);
            mNextButton = b;
            AddWidget(b);

            // prev button
            b = new Button(Manager, this, new System.Drawing.Rectangle(0, 0, 96, 64));
            b.AnchorH = AnchorH.Right;
            b.AnchorV = AnchorV.Bottom;
            b.AnchorOffsetBottom = o;
            b.AnchorOffsetRight = o + 100;
            b.Text = "PREV";
            b.TextSize = 2.0f;
            b.Tooltip = "Show the previous help page.";
            b.OnReleasedMessage = new HelpModeWindowArgs(0).WithDestinationWidget(this);
            mPrevButton = b;
            AddWidget(b);

            // done button
            b = new Button(Manager, this, new System.Drawing.Rectangle(0, 0, 96, 64));
            b.AnchorH = AnchorH.Right;
            b.AnchorV = AnchorV.Bottom;
            b.AnchorOffsetBottom = o;
            b.AnchorOffsetRight = o + 200;
            b.Text = "DONE";
            b.TextSize = 2.0f;
            b.Tooltip = "Close help and return to the game.";
            b.OnReleasedMessage = new HelpModeWindowArgs(2).WithDestinationWidget(this);
            mDoneButton = b;
            AddWidget(b);

            Reset();
        }

        /// <summary>
        /// Each stage element needs a focus attribute "x,y" and a zoom attribute, and each child
        /// needs rect "x,y,w,h" and text attributes. Every child node must be an element, because
        /// the loop casts each one to XmlElement; a missing attribute or an unparsable number
        /// throws.
        /// </summary>
        private void LoadXML()
        {
            if (File.Exists(filename))
            {
                mStages.Clear();

                XmlDocument doc = new XmlDocument();
                // With no resolver set, external DTDs and entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(filename);
                XmlNodeList list = doc.GetElementsByTagName("stage");

                foreach (XmlElement e in list)
                {
                    char[] c = {','};
                    string[] split = e.Attributes["focus"].Value.Split(c);
                    // Scale is the reciprocal of zoom, so zoom 4 gives 0.25.
                    HelpModeStage stage = new HelpModeStage(new Vector3f(float.Parse(split[0]), float.Parse(split[1]), 0), 1.0f / float.Parse(e.Attributes["zoom"].Value));
                    XmlNodeList nodes = e.ChildNodes;
                    foreach (XmlElement node in nodes)
                    {
                        string[] splitRect = node.Attributes["rect"].Value.Split(c);
                        // Strings are appended to the static list, which this method never clears,
                        // so a reload adds new copies; each box takes the index of the entry just
                        // added.
                        mData.Add(node.Attributes["text"].Value);
                        HelpModeTextBox box = new HelpModeTextBox(new RectangleF(
                            float.Parse(splitRect[0]),
                            float.Parse(splitRect[1]),
                            float.Parse(splitRect[2]),
                            float.Parse(splitRect[3])
                            ),
                            mData.Count - 1
                            );
                        stage.AddBox(box);
                    }
                    mStages.Add(stage);
                }
            }
        }

        private static string GetString(int index)
        {
            return mData[index];
        }

        private static List<string> mData = new List<string>();

        /// <summary>
        /// Reloads the pages and returns to page one, with the camera at the origin, the zoom at
        /// 0.2, PREV hidden and the mouse demo restarted. It also records in the global settings
        /// that help has been seen.
        /// </summary>
        public void Reset()
        {
            LoadXML();

            Globals.P.SeenHelp = 1;

            mMousePos = new Vector3f(0, 0, 0);
            mMousePhase = 0;
            mMousePauseTimer = 0;

            mBackgroundAlpha = 0;
            mCamPos = mCamTarget = new Vector3f(0, 0, 0);
            mTargetScale = mScale = 0.2f;
            mClosing = false;

            mDoneButton.Show();
            mPrevButton.Hide();
            mNextButton.Show();

            mCurrentStage = 0;
            mTargetStage = 0;

            mTransitionDuration = 1.0f;
            mMoveTimer = 0;
        }

        public void Close()
        {
            mClosing = true;
            mPrevButton.Hide();
            mNextButton.Hide();
            mDoneButton.Hide();
        }

        public bool Closing { get { return mClosing; } }

        public bool IsVisible { get { return !this.Hidden && mBackgroundAlpha > 0.01f; } }

        /// <summary>
        /// Runs once per frame with a fixed step of 1/60, whatever the real frame time. The stage
        /// blend sets the camera and zoom targets, the mouse script moves, the tree animations
        /// advance, and then the camera and zoom close 6% of their remaining gap; for example, zoom
        /// 0.2 heading for 1.0 becomes 0.248.
        /// </summary>
        public override void Update()
        {
            Width = Game.Instance.ScreenWidth;
            Height = Game.Instance.ScreenHeight;
            // The window is resized to the screen every frame and told so, which keeps the
            // anchored buttons in the corner after a screen change.
            ReceiveMessage(this, new OnResizeEventArgs());

            float dt = 0.1f / 6.0f;

            // update this stuffs
            StageUpdate(dt);

            HandleMousePhase();

            mExampleDefenseTree.Base.Update(dt, mExampleDefenseTree.Angle, mExampleDefenseTree.Position);
            mExampleDysonTree.Base.Update(dt, mExampleDysonTree.Angle, mExampleDysonTree.Position);

            float blendSpeed = 0.06f;
            mCamPos += (mCamTarget - mCamPos) * blendSpeed;
            mScale += (mTargetScale - mScale) * blendSpeed;

            // While opening, the backdrop closes 20% of its gap to 1 each frame. While closing, it
            // loses 8% per frame until it falls under 0.01, and then the window hides. mClosing
            // clears only once the base window's DrawAlpha is also near zero, so Draw keeps its
            // closing overlay until then.
            if (!mClosing)
            {
                mBackgroundAlpha += (1.0f - mBackgroundAlpha) * 0.2f;
            }
            else
            {
                mBackgroundAlpha *= 0.92f;
                if (mBackgroundAlpha < 0.01f)
                {
                    mBackgroundAlpha = 0;

                    Hide();

                    if (DrawAlpha < 0.01f)
                        mClosing = false;
                }
            }

            base.Update();
        }

        /// <summary>
        /// t runs from 0 to 1 along an ease-in-out curve, t = 0.5 − 0.5·cos(π·u), where u is the
        /// elapsed fraction; u = 0.25 gives about 0.146 and u = 0.5 gives 0.5. Once the timer
        /// passes the duration, the current stage becomes the target and t stays 0.
        /// </summary>
        private void StageUpdate(float time)
        {
            float t = 0; // blend factor

            if (mCurrentStage != mTargetStage)
            {
                mMoveTimer += time;
                if (mMoveTimer > mTransitionDuration)
                {
                    mCurrentStage = mTargetStage;
                }
                else
                {
                    t = (float)Math.Pow(Math.Cos((mMoveTimer / mTransitionDuration) * Math.PI), 1);
                    float angle = 0.5f + t * 0.5f;
                    t = 1.0f - angle;
                }
            }

            // lerp to the target position
            Vector3f sf = mStages[mCurrentStage].CameraFocus;
            Vector3f ef = mStages[mTargetStage].CameraFocus;
            Vector3f focus = sf + (ef - sf) * t;
            mCamTarget = focus;

            // scale
            float ss = mStages[mCurrentStage].Scale;
            float es = mStages[mTargetStage].Scale;
            // Multiplying by the width and by height/width leaves the blended stage scale times
            // the screen height; for example, stage scale 0.5 on a screen 720 pixels high gives
            // 360.
            float wr = (float)Game.Instance.ScreenWidth / (float)Game.Instance.ScreenHeight;
            float counterscale = 1.0f / wr;
            mTargetScale = (ss + (es - ss) * t) * Game.Instance.ScreenWidth * counterscale;

            // The current stage fades out as the target fades in. With no transition, t is 0, so
            // the current stage gets alpha 1 and every other stage gets 0.
            for (int i = 0; i < mStages.Count; i++)
            {
                if (i != mTargetStage && i != mCurrentStage)
                    mStages[i].Alpha = 0;
                else if (i == mCurrentStage)
                    mStages[i].Alpha = 1.0f - t;
                else
                    mStages[i].Alpha = t;
            }
        }

        /// <summary>
        /// DrawStage calls this for stage 2, but it only draws while stage 2 is the current stage,
        /// so the cursor stays hidden while the camera blends toward it. Besides drawing, it moves
        /// boxes 1 to 3 of stage 2 to follow the cursor. The box for the current phase fades in by
        /// 10% per call while the other two fade out, so stage 2 needs at least four boxes.
        /// </summary>
        private void DrawMouse(float alpha)
        {
            if (mCurrentStage != 2)
                return;

            int boxEntry = 0;
            switch (mMousePhase)
            {
                // Phases 1 and 13 show the left button down and phase 3 the right button. In
                // phases 5 to 11 the right button is down on odd phases only, which gives a rapid
                // clicking pattern.
                case   0: DrawMouse(mMousePos, alpha, false, false); break;
                case   1: boxEntry = 1; DrawMouse(mMousePos, alpha, true, false); break;
                case   2: DrawMouse(mMousePos, alpha, false, false); break;
                case   3: boxEntry = 2; DrawMouse(mMousePos, alpha, false, true); break;
                case   4: DrawMouse(mMousePos, alpha, false, false); break;
                case   5: boxEntry = 3; DrawMouse(mMousePos, alpha, false, (mMousePhase % 2) > 0); break;
                case   6: boxEntry = 3; DrawMouse(mMousePos, alpha, false, (mMousePhase % 2) > 0); break;
                case   7: boxEntry = 3; DrawMouse(mMousePos, alpha, false, (mMousePhase % 2) > 0); break;
                case   8: boxEntry = 3; DrawMouse(mMousePos, alpha, false, (mMousePhase % 2) > 0); break;
                case   9: boxEntry = 3; DrawMouse(mMousePos, alpha, false, (mMousePhase % 2) > 0); break;
                case  10: boxEntry = 3; DrawMouse(mMousePos, alpha, false, (mMousePhase % 2) > 0); break;
                case  11: boxEntry = 3; DrawMouse(mMousePos, alpha, false, (mMousePhase % 2) > 0); break;
                case  12: boxEntry = 3; DrawMouse(mMousePos, alpha, false, false); break;
                case  13: boxEntry = 3; DrawMouse(mMousePos, alpha, true, false); break;
                case  14: boxEntry = 3; DrawMouse(mMousePos, alpha, false, false); break;

                default: DrawMouse(mMousePos, alpha, false, false); break;
            }

            // update boxes around mouse
            for (int i = 1; i < 4; i++)
            {
                mStages[2].Boxes[i].Box.X = mMousePos.X;
                // Each caption sits at the cursor's X, with its Y at the cursor's Y minus twice
                // the box height.
                mStages[2].Boxes[i].Box.Y = mMousePos.Y - mStages[2].Boxes[i].Box.Height * 2;
                if (i == boxEntry)
                    mStages[2].Boxes[i].Alpha += (1.0f - mStages[2].Boxes[i].Alpha) * 0.1f;
                else
                    mStages[2].Boxes[i].Alpha += (0.0f - mStages[2].Boxes[i].Alpha) * 0.1f;
            }
        }

        /// <summary>
        /// Sizes are divided by mScale because drawing happens under the world scale, so the cursor
        /// stays 32 by 48 pixels on screen with 10 by 14 buttons. The left button spans lc−1.5w to
        /// lc−0.5w and the right one lc+0.5w to lc+1.5w, leaving one button width between them.
        /// </summary>
        private void DrawMouse(Vector3f pos, float alpha, bool leftPressed, bool rightPressed)
        {
            float width = 32 / mScale;
            float height = 48 / mScale;
            float lc = pos.X + width * 0.5f;
            float buttonWidth = 10 / mScale;
            float buttonHeight = 14 / mScale;     

            ColorF white = new ColorF(1, 1, 1, mBackgroundAlpha * alpha);
            ColorF grey = new ColorF(0.5f, 0.5f, 0.5f, mBackgroundAlpha * alpha);

            Game.DrawBox(Game.TextureIndex.UIWindow, 4.0f / mScale, new RectangleF(pos.X, pos.Y, width, height), white);
            Game.DrawBox((leftPressed ? Game.TextureIndex.UIButtonPressed : Game.TextureIndex.UIButton), 4.0f / mScale, new RectangleF(lc - buttonWidth - buttonWidth * 0.5f, pos.Y + 2 / mScale, buttonWidth, buttonHeight), (leftPressed ? white : grey));
            Game.DrawBox((rightPressed ? Game.TextureIndex.UIButtonPressed : Game.TextureIndex.UIButton), 4.0f / mScale, new RectangleF(lc + buttonWidth - buttonWidth * 0.5f, pos.Y + 2 / mScale, buttonWidth, buttonHeight), (rightPressed ? white : grey));
        }

        /// <summary>
        /// Replaces both example trees with new structures rooted on the first asteroid, each with
        /// growth time 1 and five Expand calls.
        /// </summary>
        private void NewTrees()        
        {
            // make some trees
            float scale = 3.0f;
            mExampleDefenseTree = new StructureDefense(mExampleAsteroid.Position, scale, mExampleAsteroid, 1, null);
            mExampleDefenseTree.Base.SetGrowthTime(1);

            mExampleDefenseTree.Expand(1);
            mExampleDefenseTree.Expand(1);
            mExampleDefenseTree.Expand(1);
            mExampleDefenseTree.Expand(1);
            mExampleDefenseTree.Expand(1);

            scale = 3.8f;
            mExampleDysonTree = new StructureSeeder(mExampleAsteroid.Position, scale, mExampleAsteroid, 1, null);
            mExampleDysonTree.Base.SetGrowthTime(1.0f);
            mExampleDysonTree.Expand(1);
            mExampleDysonTree.Expand(1);
            mExampleDysonTree.Expand(1);
            mExampleDysonTree.Expand(1);
            mExampleDysonTree.Expand(1);
        }

        private void EnterPage(int page)
        {
            if (page == 1)
            {
                NewTrees();
            }
            else if (page == 2)
            {
                mMousePos = new Vector3f(0, 0, 0);
                mMousePhase = 0;
            }
        }

        /// <summary>
        /// Uses the same mapping as Draw's matrix: offset from the camera, times the zoom, plus
        /// half the screen. For example, world X 100 with camera X 0, zoom 0.5 and width 1280 gives
        /// 690.
        /// </summary>
        public Vector3f GetScreenPos(Vector3f pos)
        {
            float scale = mScale;
            float x = (pos.X - mCamPos.X) * scale + Game.Instance.ScreenWidth / 2;
            float y = (pos.Y - mCamPos.Y) * scale + Game.Instance.ScreenHeight / 2;

            return new Vector3f(x, y, 0);
        }

        /// <summary>
        /// While the pause timer is positive the cursor holds still. After that it moves 6% of the
        /// way toward the phase's asteroid on each call, and once it is within 0.1 units it
        /// advances to the next phase (wrapping after 14) and sets the next pause. The timer drops
        /// by 0.016 per call, so a pause of 1.0 lasts about 63 calls.
        /// </summary>
        private void HandleMousePhase()
        {
            mMousePauseTimer -= 0.016f;

            Vector3f target = new Vector3f(0, 0, 0);

            switch (mMousePhase)
            {
                case  0: target = mExampleAsteroid.Position; break;
                case  1: target = mExampleAsteroid2.Position; break;
                case  2: target = mExampleAsteroid.Position; break;
                case  3: target = mExampleAsteroid2.Position; break;
                case  4: target = mExampleAsteroid.Position; break;
                case  5: target = mExampleAsteroid.Position; break;
                case  6: target = mExampleAsteroid.Position; break;
                case  7: target = mExampleAsteroid.Position; break;
                case  8: target = mExampleAsteroid.Position; break;
                case  9: target = mExampleAsteroid.Position; break;
                case 10: target = mExampleAsteroid.Position; break;
                case 11: target = mExampleAsteroid.Position; break;
                case 12: target = mExampleAsteroid2.Position; break;
                case 13: target = mExampleAsteroid2.Position; break;
                case 14: target = mExampleAsteroid2.Position; break;
                default: target = mExampleAsteroid.Position; break;
            }

            if (mMousePauseTimer < 0)
            {
                mMousePos += (target - mMousePos) * 0.06f;

                Vector3f diff = mMousePos - target;
                if (diff.LengthSquared < 0.01f)
                {
                    mMousePauseTimer = 0;
                    mMousePhase++;

                    mMousePhase %= 15;

                    switch (mMousePhase)
                    {
                        case  0: mMousePauseTimer = 1.0f; break;
                        case  1: mMousePauseTimer = 1.0f; break;
                        case  2: mMousePauseTimer = 1.0f; break;
                        case  3: mMousePauseTimer = 1.0f; break;
                        case  4: mMousePauseTimer = 1.0f; break;
                        case  5: /* fall through */
                        case  6: /* fall through */
                        case  7: /* fall through */
                        case  8: /* fall through */
                        case  9: /* fall through */
                        // Phases 5 to 10 keep the same target, so the cursor is already there and
                        // each phase lasts only its pause: 0.1 when odd and 0.2 when even.
                        case 10: mMousePauseTimer = 0.1f; if ((mMousePhase % 2) == 0) mMousePauseTimer = 0.2f; break;
                        case 11: mMousePauseTimer = 1.5f; break;
                        case 12: mMousePauseTimer = 0.5f; break;
                        case 13: mMousePauseTimer = 0.2f; break;
                        case 14: mMousePauseTimer = 1.0f; break;

                        default: mMousePauseTimer = 1.0f; break;
                    }
                }
            }
        }

        /// <summary>
        /// Results 0 and 1 move the target stage within 0 to Count−1 and restart the transition
        /// timer, so a press during a blend starts a new blend from the current stage to the new
        /// target. PREV hides on the first page and NEXT on the last, and Result 2 starts closing.
        /// Handled messages return true; anything else goes to the base window.
        /// </summary>
        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is HelpModeWindowArgs)
            {
                HelpModeWindowArgs args = message as HelpModeWindowArgs;
                switch (args.Result)
                {
                    case 0: // prev button
                    {
                        if (mTargetStage > 0)
                        {
                            mTargetStage--;
                            mMoveTimer = 0;
                        }

                        if (mTargetStage == 0)
                            mPrevButton.Hide();
                        else
                            mPrevButton.Show();

                        mNextButton.Show();
                        return true;
                    }

                    case 1: // next button
                    {
                        if (mTargetStage < mStages.Count - 1)
                        {
                            mTargetStage++;
                            mMoveTimer = 0;
                        }

                        if (mTargetStage == mStages.Count - 1)
                            mNextButton.Hide();
                        else
                            mNextButton.Show();

                        mPrevButton.Show();
                        return true;
                    }

                    case 2: // done button
                    {
                        Close();

                        return true;
                    }
                }
            }

            return base.ReceiveMessage(SourceWidget, message);
        }

        /// <summary>
        /// Layers are drawn in this order: backdrop quad, the world-space scene and stage text
        /// under the camera transform, the button panel and buttons, the closing overlay, and
        /// finally the full-screen background sprite.
        /// </summary>
        public override void Draw()
        {
            // Unbinding the texture lets the backdrop quad draw as flat colour.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            float backgroundAlpha = mBackgroundAlpha;
            // While closing, the backdrop stays fully opaque until alpha falls to 0.5 and then
            // fades twice as fast; for example, 0.3 gives 0.6.
            if (mClosing)
                backgroundAlpha = 2 * Math.Min(0.5f, mBackgroundAlpha);

            ColorF col = Game.Instance.BackdropColour;
            Gl.glColor4f(col.R, col.G, col.B, backgroundAlpha);
            int width = Game.Instance.ScreenWidth;
            int height = Game.Instance.ScreenHeight;
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex2i(0, 0);
            Gl.glVertex2i(width, 0);
            Gl.glVertex2i(width, height);
            Gl.glVertex2i(0, height);
            Gl.glEnd();

            Gl.glPushMatrix();
            // Translates to the screen centre, scales by the zoom, then shifts by the camera,
            // matching GetScreenPos.
            Gl.glTranslatef(width / 2, height / 2, 0);
            Gl.glScalef(mScale, mScale, 0);
            Gl.glTranslatef(-mCamPos.X, -mCamPos.Y, 0);

            // Once closing takes the alpha to 0.5 or below, the scene is no longer drawn; the
            // closing overlay is fully opaque at that point.
            if (!mClosing || mBackgroundAlpha > 0.5f)
            {
                mExampleAsteroid.Render(mScale);
                mExampleAsteroid2.Render(mScale);
                // Flushing between groups submits queued drawing in layer order.
                Batcher.Instance.Flush();

                Game.Instance.DrawAsteroidRock(false, new ColorF(1,1,1,0.25f));

                // draw agent
                Agent.DrawSeedling(mAverageAttributes, mScale * 3, mAgentPos, 1, 0, 0, 1, 3.0f, 1);
                
                mExampleDefenseTree.Render(mScale);
                mExampleDysonTree.Render(mScale);

                Batcher.Instance.Flush();

                for (int i = 0; i < mStages.Count; i++)
                    if (mStages[i].Alpha > 0.01f)
                        DrawStage(i);

                Batcher.Instance.Flush();
            }

            Gl.glPopMatrix();

            // window background
            Manager.BaseWindowImage.DrawInside(new System.Drawing.Rectangle(width - 300 - 15, height - 68 - 15, 302, 70), new ColorF(1, 1, 1, mBackgroundAlpha));

            foreach (Widget w in mWidgets)
            {
                if (!w.Hidden)
                {
                    w.Draw();
                }
            }

            Batcher.Instance.Flush();

            if (mClosing)
            {
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                // The overlay strength sin(π·alpha) is 0 at both ends and 1 at alpha 0.5, the
                // point where the scene stops being drawn.
                float fade = (float)Math.Sin(mBackgroundAlpha * Math.PI);
                Gl.glColor4f(col.R, col.G, col.B, fade);
                width = Game.Instance.ScreenWidth;
                height = Game.Instance.ScreenHeight;
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glVertex2i(0, 0);
                Gl.glVertex2i(width, 0);
                Gl.glVertex2i(width, height);
                Gl.glVertex2i(0, height);
                Gl.glEnd();
            }
            {
                float borderAlpha = mBackgroundAlpha;
                {
                    GLSprite sp = Game.GetSprite(Game.TextureIndex.Background);
                    if (sp != null)
                    {			
			            Gl.glDisable(Gl.GL_ALPHA_TEST);		
			            // The 512 by 512 source is stretched over the whole screen, with alpha
			            // equal to the backdrop alpha times VignetteAlphaAsByte, cast to a byte.
			            sp.Draw(new System.Drawing.Rectangle(0, 0, 512, 512), new System.Drawing.Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight), System.Drawing.Color.FromArgb((int)((byte)(borderAlpha * Game.Instance.VignetteAlphaAsByte)), 255, 255, 255), false, false, 0);
                    }			
                }			
            }
        }

        /// <summary>
        /// Text scale falls as the stage scale grows; stage scale 0.5 gives 3/500 = 0.006. Each
        /// box's frame and text use the stage alpha times the box alpha, and dividing the frame
        /// border by mScale keeps its on-screen thickness constant.
        /// </summary>
        private void DrawStage(int stage)
        {
            float textScale = 3 / (mStages[stage].Scale * 1000);

            foreach (HelpModeTextBox box in mStages[stage].Boxes)
            {
                float alpha = mStages[stage].Alpha * box.Alpha;
                ColorF back = new ColorF(1, 1, 1, alpha);
                Game.DrawBox(Game.TextureIndex.UIWindow, 16.0f / mScale, box.Box, back);
                Batcher.Instance.Flush();
                RectangleF rect = box.Box;
                Game.Font.Draw(mData[box.TextIndex], rect, BitmapFont.HorizontalJustification.Centre, BitmapFont.VerticalJustification.Centre, 0, new ColorF(1, 1, 1, alpha), textScale, true);
                Batcher.Instance.Flush();
            }

            // Stage 1 adds two mock buttons of 70 by 35 screen pixels at the bottom of boxes 1 and
            // 2, both centred using box 1's width. The first holds a seedling and the second a
            // missile, so this stage needs at least three boxes.
            if (stage == 1)
            {
                Vector3f size = new Vector3f(70, 35, 0) / mScale;
                Vector3f buttonSize = new Vector3f(35, 22, 0) / mScale;

                Vector3f pos = new Vector3f(mStages[stage].Boxes[1].Box.X, mStages[stage].Boxes[1].Box.Bottom - size.Y, 0);
                pos.X += (mStages[stage].Boxes[1].Box.Width - size.X) * 0.5f;
                Game.DrawBox(Game.TextureIndex.UIButton, 8.0f / mScale, new RectangleF(pos.X, pos.Y, size.X, size.Y), new ColorF(1, 1, 1, mStages[stage].Alpha));
                Batcher.Instance.Flush();
                Agent.DrawSeedling(mExampleAsteroid.Attribs, mStages[stage].Alpha, pos + buttonSize, 1, 0, 0, 1, 1.5708f, mStages[stage].Alpha);

                buttonSize = new Vector3f(35, 25, 0) / mScale;

                pos = new Vector3f(mStages[stage].Boxes[2].Box.X, mStages[stage].Boxes[2].Box.Bottom - size.Y, 0);
                pos.X += (mStages[stage].Boxes[1].Box.Width - size.X) * 0.5f;
                Game.DrawBox(Game.TextureIndex.UIButton, 8.0f / mScale, new RectangleF(pos.X, pos.Y, size.X, size.Y), new ColorF(1, 1, 1, mStages[stage].Alpha));
                Batcher.Instance.Flush();

            Missile.DrawMissile(mExampleAsteroid.Attribs, mStages[stage].Alpha, pos + buttonSize, 1, 0, 0, 1, 4.7123f, 1.0f);                
            }
            else if (stage == 2)
            {
                // Stage 2 draws the demo cursor and moves its captions.
                DrawMouse(mStages[stage].Alpha);
            }
        }
    }
}
