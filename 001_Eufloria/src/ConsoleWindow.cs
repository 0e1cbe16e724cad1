/*
 * Runs an in-game Lua console: a one-line text entry docked under a scrolling output pane. Each
 * frame, Update pins the window across the top of the screen and keeps keyboard focus on the entry
 * while it is visible. Once the entry reports a finished line, Update records it in a history
 * list, echoes it and runs it through the game's Lua state. If running fails, the line is retried
 * as a Lua global name and its reflected static methods and properties are printed; if no global
 * is found, the error message is shown. HandleInput shares the history list and index with Update
 * and uses them for arrow-key recall.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SdlDotNet.Input;

using Jalromex.UI;
using Jalromex.Core;
using Jalromex.Input;
using LuaInterface;
using System.Reflection;

namespace Eufloria
{
    class ConsoleWindow : Window
    {
        public ConsoleWindow(UI manager)
            : base(manager, null, new Rectangle(0, 0, 300, 300))
        {
            // The entry is 32 pixels high and anchored to the bottom edge, and the output pane is
            // offset from the bottom by that same height, so the two never overlap.
            mTextEntry = new TextEntryWidget(manager, this, new Rectangle(0, 0, 0, 0));
            mTextEntry.AnchorH = AnchorH.Fill;
            mTextEntry.AnchorV = AnchorV.Bottom;
            mTextEntry.Height = 32;
            mTextEntry.TextScale = 1.5f;
            // Keeps the backtick character out of typed commands.
            mTextEntry.DisallowChar('`');
            Pane.AddWidget(mTextEntry);

            mConsole = new TextWidget(manager, this, new Rectangle(0, 0, 0, 0));
            mConsole.AnchorH = AnchorH.Fill;
            mConsole.AnchorV = AnchorV.Fill;
            mConsole.AnchorOffsetBottom = (uint)mTextEntry.Height;
            mConsole.TextColour = new ColorF(1, 1, 1, 1);
            mConsole.TextScale = 1.5f;
            mConsole.BottomUp = true;
            Pane.AddWidget(mConsole);

            HasCloseButton = false;
            
            Title = "Lua console";
        }

        public void Output(string str)
        {
            mConsole.AddString(str);
        }

        private TextEntryWidget mTextEntry;
        private TextWidget mConsole;

        /// <summary>
        /// History of submitted lines, oldest first, and the index of the line currently recalled;
        /// after each submission the index equals Count, one past the newest line.
        /// </summary>
        List<string> mInputs = new List<string>();
        int mQuickInput = 0;

        /// <summary>
        /// While hidden it returns false at once and reports the input unhandled. Up steps back
        /// through history and Down steps forward: with history ["a","b"] and index 2, Up shows
        /// "b", Up again shows "a", and Down shows "b" again. Down stops at the newest line and
        /// never returns to index Count.
        /// </summary>
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            if (Hidden) return false;
            
            if (keys.KeyJustPressed(Key.UpArrow) &&
                mQuickInput > 0)
            {
                mQuickInput--;
                mTextEntry.Text = mInputs[mQuickInput];
            }

            if (keys.KeyJustPressed(Key.DownArrow) &&
                mQuickInput < mInputs.Count - 1)
            {
                mQuickInput++;
                mTextEntry.Text = mInputs[mQuickInput];
            }

            // Page Up and Page Down scroll the output by 100, but only when the pane currently has
            // a vertical scroll bar.
            if (keys.KeyJustPressed(Key.PageUp) &&
                mConsole.ScrollBarY != null)
            {
                mConsole.ScrollBarY.ScrollUp(100);
            }

            if (keys.KeyJustPressed(Key.PageDown) &&
                mConsole.ScrollBarY != null)
            {
                mConsole.ScrollBarY.ScrollDown(100);
            }

            return base.HandleInput(keys, mouse);
        }

        public override void Update()
        {
            // Caps opacity at 0.8; lower values are left alone.
            if (Alpha > 0.8f)
                Alpha = 0.8f;

            // A resize message is sent every frame, and then the window is forced to 500 pixels
            // high and full screen width at the top-left corner, which overrides any move or
            // resize.
            ReceiveMessage(this, new OnResizeEventArgs());
            // While visible, the entry takes focus every frame, so typed keys keep going to it.
            if(!Hidden) Manager.FocusWidget = mTextEntry;
            Height = 500;
            Width = Game.Instance.ScreenWidth;
            X = 0;
            Y = 0;

            // A finished entry whose text is null is ignored. Otherwise the line is stored, the
            // entry is cleared and the line is echoed with a > prefix before it runs.
            if (mTextEntry.Finished)
            {
                string msg = mTextEntry.Text;
                
                if (msg != null)
                {
                    mInputs.Add(msg);
                    // Puts the recall index one past the newest line, so the next Up press recalls
                    // this line.
                    mQuickInput = mInputs.Count;

                    mTextEntry.Reset();
                    
                    mConsole.AddString("{c99AAFF}>" + msg + "{cFFFFFF}");

                    try
                    {
                        try
                        {
                            // Each value in the returned array is printed on its own line; a null
                            // array prints the line followed by OK.
                            object[] returns = Game.Instance.Lua.DoString(msg);
                            if(returns != null)
                            {
                                foreach (object o in returns)
                                {
                                    mConsole.AddString(o.ToString());
                                }
                            }
                            else
                            {
                                mConsole.AddString(msg + " OK");
                            }
                        }
                        catch (Exception e)
                        {
                            // Running failed, so the text is retried as a global lookup; a failing
                            // lookup is swallowed and treated like a missing name.
                            object o = null;
                            try
                            {
                                o = Game.Instance.Lua[msg];
                            }
                            catch { }
                            if (o != null)
                            {
                                // A ProxyType wraps a .NET type exposed to Lua. Its public static
                                // methods are listed, skipping the get_ and set_ accessors because
                                // the properties are listed next by name.
                                if (o is ProxyType)
                                {
                                    mConsole.AddString(msg);

                                    ProxyType p = (ProxyType)o;

                                    MethodInfo[] methods = p.GetMethods(BindingFlags.Public | BindingFlags.Static);
                                    for (int i = 0; i < methods.Length; ++i)
                                    {
                                        if (!methods[i].Name.StartsWith("get_") && !methods[i].Name.StartsWith("set_"))
                                            mConsole.AddString("{cbb99ff}" + methods[i].Name + "{cFFFFFF}");
                                    }

                                    PropertyInfo[] properties = p.GetProperties(BindingFlags.Public | BindingFlags.Static);
                                    for (int i = 0; i < properties.Length; i++)
                                    {
                                        mConsole.AddString("{c99bbff}" + properties[i].Name + "{cFFFFFF}");
                                    }

                                    MemberInfo[] members = p.GetMembers(BindingFlags.Public);
                                    for (int i = 0; i < members.Length; ++i)
                                    {
                                        mConsole.AddString("{c99FF99}" + members[i].Name + "{cFFFFFF}");
                                    }
                                }
                                else
                                {
                                    // Any other value is printed through ToString; if its runtime
                                    // type is a class, that type's static methods and properties
                                    // are listed in the same way.
                                    mConsole.AddString("Found " + msg + " as " + o.ToString());
                                    Type t = o.GetType();
                                    
                                    if (t.IsClass)
                                    { 
                                        MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.Static);
                                        for (int i = 0; i < methods.Length; ++i)
                                        {
                                            if (!methods[i].Name.StartsWith("get_") && !methods[i].Name.StartsWith("set_"))
                                                mConsole.AddString("{cbb99ff}" + methods[i].Name + "{cFFFFFF}");
                                        }

                                        PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Static);
                                        for (int i = 0; i < properties.Length; i++)
                                        {
                                            mConsole.AddString("{c99bbff}" + properties[i].Name + "{cFFFFFF}");
                                        }

                                        MemberInfo[] members = t.GetMembers(BindingFlags.Public);
                                        for (int i = 0; i < members.Length; ++i)
                                        {
                                            mConsole.AddString("{c99FF99}" + members[i].Name + "{cFFFFFF}");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No global of that name exists, so the original exception message
                                // is shown instead.
                                mConsole.AddString(e.Message);
                            }
                        }
                    }
                    finally
                    {
                        // finally clause makes sure this gets done no matter what
                        if (mConsole.ScrollBarY != null)
                        {
                            // Scrolling happens after all output lines for this command have been
                            // added, so the new position takes them into account.
                            mConsole.ScrollBarY.Scroll(1.0f);
                        }
                    }
                }
            }


            // The base window update runs after this frame's forced layout and any command output.
            base.Update();
        }
    }
}
