/*
 * Holds a single global table that maps game commands to keyboard keys. Init must run before
 * GetKey, which throws for any command without a key. Init gives every command in Keys a default,
 * including arrows and WASD for movement. SetKey replaces an existing binding, so remapping a
 * command takes one call.
 */
using System.Collections.Generic;
using System;
using SdlDotNet.Input;

namespace Eufloria
{
    class KeyConfig
    {
        /// <summary>
        /// Each direction, zoom and overlay command has two slots, 1 and 2, so two keys can trigger
        /// it; Pan has one.
        /// </summary>
        public enum Keys
        {
            Left1,
            Left2,
            Right1,
            Right2,
            Up1,
            Up2,
            Down1,
            Down2,
            ZoomIn1,
            ZoomIn2,
            ZoomOut1,
            ZoomOut2,
            Overlay1,
            Overlay2,
            Pan,
        }


        static Dictionary<Keys, Key> mKeyMap = new Dictionary<Keys, Key>();
        public static void SetKey(Keys command, Key key)
        {
             // Removing first stops Add from throwing on a command that is already mapped.
             if (mKeyMap.ContainsKey(command))
             {
                 mKeyMap.Remove(command);
             }
            mKeyMap.Add(command, key);
        }
        public static Key GetKey(Keys command)
        {
            if (mKeyMap.ContainsKey(command))
            {
 
                return mKeyMap[command];
            }
            else
                throw new Exception("Key not mapped");
        }
        public static void Init()
        {
            //defaults
            SetKey(Keys.Left1, Key.LeftArrow);
            SetKey(Keys.Right1, Key.RightArrow);
            SetKey(Keys.Up1, Key.UpArrow);
            SetKey(Keys.Down1, Key.DownArrow);

            SetKey(Keys.Left2, Key.A);
            SetKey(Keys.Right2, Key.D);
            SetKey(Keys.Up2, Key.W);
            SetKey(Keys.Down2, Key.S);

            SetKey(Keys.ZoomIn1, Key.PageUp);
            SetKey(Keys.ZoomIn2, Key.R);

            SetKey(Keys.ZoomOut1, Key.PageDown);
            SetKey(Keys.ZoomOut2, Key.F);

            SetKey(Keys.Overlay1, Key.Tab);
            SetKey(Keys.Overlay2, Key.RightShift);

            SetKey(Keys.Pan, Key.Space);
        }
    }
}
