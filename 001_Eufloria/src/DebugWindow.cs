/*
 * Shows a debug panel with toggle buttons and an entity inspector. Button presses come back to the
 * window as two message types: DebugWindowArgs carries a numeric code for the camera and sending
 * limits, and DebugWindowFactionArgs carries a faction index and an on/off flag for masking. Each
 * Update hides the buttons of defeated factions and finds the selectable entity nearest the mouse
 * by searching the quad tree. A middle click makes that entity the spied one, whose stats fill a
 * text widget. While the window is visible, rings mark the spied and hovered entities.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.UI;
using Jalromex.Core;
using System.Drawing;
using Jalromex.Input;

namespace Eufloria
{
    public class DebugWindowArgs : UiEventArgs
    {
        /// <summary>
        /// Action code read by ReceiveMessage: 2 toggles the camera limit and 3 toggles the sending
        /// distance limit.
        /// </summary>
        public int Result;
        public DebugWindowArgs(int result)
        {
            Result = result;
        }
    }

    public class DebugWindowFactionArgs : UiEventArgs
    {
        /// <summary>
        /// Faction index, and whether its sticky button has just been pressed (true) or released
        /// (false).
        /// </summary>
        public int Faction;
        public bool On;
        public DebugWindowFactionArgs(int faction, bool on)
        {
            Faction = faction;
            On = on;
        }
    }

    class DebugWindow : Window
    {
        GameEntity mSpyEntity;
        GameEntity mSpyHighlight;
        TextWidget mSpyText;
        /// <summary>
        /// One button per faction, indexed by faction number, so Update can hide or show each one
        /// by index.
        /// </summary>
        List<Button> mFactionButtons = new List<Button>();

        public DebugWindow(UI manager, Widget parent, Rectangle rect)
            : base(manager, parent, rect)
        {
            for (int i = 0; i < ColonyGame.NumFactions; ++i)
            {
                AddFactionButton(manager, i);
            }

            // Column 1 buttons sit 102 pixels from the left, just past the 100-wide faction
            // buttons. Message IDs 2 and 3 match the codes that ReceiveMessage handles.
            AddButton(1, 2, 0, "limit camera");
            AddButton(1, 3, 1, "limit sending");

            mSpyText = new TextWidget(Manager, Pane, new Rectangle(0, 0, 125, 64));
            mSpyText.TextColour = new ColorF(1, 1, 1, 1);
            mSpyText.AnchorH = AnchorH.Right;
            mSpyText.AnchorV = AnchorV.Top;
            Pane.AddWidget(mSpyText);

            
            Title = "Debug Window - show/hide with F4 - click middle mouse on an entity to spy";
            HasCloseButton = false;
            Resizeable = true;
        }

        /// <summary>
        /// The column sets the left offset to 102 + (column - 1) * 122, so column 2 gives 224; row
        /// y sets the top offset to y * 22.
        /// </summary>
        void AddButton(int column, int messageID, int y, string txt)
        {
            Button button = new Button(Manager, Pane, new Rectangle(0, 0, 120, 20));
            button.Text = txt;
            button.OnReleasedMessage = new DebugWindowArgs(messageID).WithDestinationWidget(this);
            button.AnchorH = AnchorH.Left;
            button.AnchorOffsetLeft = (uint)(102 + (column - 1) * 122);
            button.AnchorV = AnchorV.Top;
            button.AnchorOffsetTop = (uint)(y * 22);
            Pane.AddWidget(button);
        }

        /// <summary>
        /// Faction buttons are sticky and stacked 20 pixels apart. Pressing one sends an unmask
        /// message for its faction and releasing it sends a mask message.
        /// </summary>
        void AddFactionButton(UI manager, int i)
        {
            Button button = new Button(manager, Pane, new Rectangle(0, 0, 100, 20));
            mFactionButtons.Add(button);

            button.Text = "faction " + i.ToString();
            button.Sticky = true;
            button.OnPressedMessage = new DebugWindowFactionArgs(i, true).WithDestinationWidget(this);
            button.OnReleasedMessage = new DebugWindowFactionArgs(i, false).WithDestinationWidget(this);
            button.AnchorOffsetTop = (uint)(i * 20);
            button.AnchorH = AnchorH.Left;
            button.AnchorV = AnchorV.Top;
            Pane.AddWidget(button);

            // Faction 1's button starts out pressed.
            if(i == 1)
            {
                button.Press();
            }
        }

        /// <summary>
        /// Codes 2 and 3 and every faction message are handled here. Any other DebugWindowArgs
        /// code, or any other message, goes to the base window.
        /// </summary>
        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if(message is DebugWindowArgs)
            {
                DebugWindowArgs args = (DebugWindowArgs)message;
                if(args.Result == 2)
                {
                    Game.Instance.ColonyGame.LimitCamera = !Game.Instance.ColonyGame.LimitCamera;
                    return true;
                }

                if (args.Result == 3)
                {
                    SelectionWindow.EnableDistanceLimit = !SelectionWindow.EnableDistanceLimit;
                    return true;
                }
            }
            else if(message is DebugWindowFactionArgs)
            {
                DebugWindowFactionArgs args = (DebugWindowFactionArgs)message;
                if(args.On)
                {
                    ColonyGame.UnmaskFaction(args.Faction);
                }
                else
                {
                    ColonyGame.MaskFaction(args.Faction);
                }
                return true;
            }

            return base.ReceiveMessage(SourceWidget, message);
        }

        public override void Update()
        {
            base.Update();

            ColonyGame game = Game.Instance.ColonyGame;
            // Nothing below runs until a game exists.
            if (game == null) return;

            for (int i = 0; i < ColonyGame.NumFactions; ++i)
            {
                if (game.GetEmpire(i).Defeated)
                {
                    mFactionButtons[i].Hide();
                }
                else
                {
                    mFactionButtons[i].Show();
                }
            }

            Vector3f mouseInWorldSpace = game.Camera.GetMouseWorldPos();
            Vector2f mousev2 = new Vector2f(mouseInWorldSpace.X, mouseInWorldSpace.Y);

            // Checks the quad under the mouse, then each of its parents in turn. The nearest hit in
            // any of them is highlighted.
            mSpyHighlight = null;
            // The cutoff starts at 1000, and each accepted hit lowers it to that hit's time. A
            // later entity therefore replaces the highlight only if its time is strictly lower. It
            // must also be selectable at the current zoom, with the camera scale strictly between
            // the entity's minimum and maximum select zoom.
            float skipTime = 1000;
            for (QuadTree quad = Game.Instance.ColonyGame.QuadTree.Locate(mousev2); quad != null; quad = quad.Parent)
            {
                float scale = game.Camera.Scale;
                float time = skipTime;

                foreach (GameEntity entity in quad.Entities)
                {
                    if (!entity.Selectable)
                    {
                        continue;
                    }

                    if (entity.TrySelect(mouseInWorldSpace, ref time) &&
                        time < skipTime &&
                        scale > entity.MinZoomSelect &&
                        scale < entity.MaxZoomSelect)
                    {
                        mSpyHighlight = entity;
                        skipTime = time;
                    }
                }
            }

            // A middle click locks the hovered entity in as the spied one; a click with nothing
            // hovered keeps the previous choice.
            if (Game.Mouse.MButtonJustPressed && mSpyHighlight != null)
            {
                mSpyEntity = mSpyHighlight;
            }

            mSpyText.Clear();
            // A spied entity that is no longer active is dropped, so the text stays empty from
            // this frame on.
            if (mSpyEntity != null && !mSpyEntity.Active)
            {
                mSpyEntity = null;
            }
            if (mSpyEntity != null)
            {
                mSpyText.AddString("Type: " + mSpyEntity.Type.ToString());
                // The ##.00 format drops a leading zero, so 0.25 shows as .25 and 12.5 shows as
                // 12.50.
                mSpyText.AddString("Energy: " + mSpyEntity.CurrentEnergy.ToString("##.00")+" / "+mSpyEntity.MaxEnergy.ToString("##.00"));
                mSpyText.AddString("Attribs: "
                                    + mSpyEntity.Attribs.Energy.ToString("0.0") + " : "
                                    + mSpyEntity.Attribs.Strength.ToString("0.0") + " : "
                                    + mSpyEntity.Attribs.Speed.ToString("0.0"));
                mSpyText.AddString("Position: (" + mSpyEntity.Position.X.ToString("0") + "," + mSpyEntity.Position.Y.ToString("0") + ")");
            }

            if (!Hidden)
            {
                if (mSpyEntity != null)
                {
                    // The spied entity gets an opaque ring and the hover highlight gets a fainter,
                    // half-alpha ring.
                    Game.DrawSprite(Game.TextureIndex.ThickRing, mSpyEntity.Position, mSpyEntity.Radius, 3, new ColorF(0.4f, 0.5f, 0.4f, 1));
                }

                if (mSpyHighlight != null)
                {
                    Game.DrawSprite(Game.TextureIndex.ThickRing, mSpyHighlight.Position, mSpyHighlight.Radius, 3, new ColorF(0.5f, 0.6f, 0.5f, 0.5f));
                }
            }
        }
    }
}
