/*
 * Loads animation XML files and hands out copies of them. GetAnimation normalises the name by
 * adding ".xml" if needed and lowercasing it. On the first request it loads the file into a static
 * cache. It then returns a new Animation copied from the cached one, so callers never get the
 * cached instance itself. A missing file returns null and is not cached, so each later request
 * checks the disk again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalromex.Core;
using Jalromex.Core.Logging;
using Jalromex.Graphics;
using Jalromex.Animationery;

namespace Jalromex.Filing
{
    public class AnimationLoader
    {
        /// <summary>
        /// Will only load one instance of a file into memory at a time
        /// Additional animation requests generate copies of anonymous
        /// animations
        /// </summary>
        private static Dictionary<string, Animation> mRefAnimationDictionary =
            new Dictionary<string, Animation>();

        public static Animation GetAnimation(string filename)
        {
            if (!filename.EndsWith(".xml"))
                filename += ".xml";

            // The lowercased name is both the cache key and the path passed to File.Exists, so
            // lookups ignore the caller's casing.
            filename = filename.ToLower();

 	        if (!mRefAnimationDictionary.ContainsKey(filename))
            {
                if (File.Exists(filename))
                {
                    Animation newRef = new Animation();
                    newRef.Load(filename);

                    mRefAnimationDictionary.Add(filename, newRef);
                }
                else
                {   return null; }
            }

            Animation newAnimation = new Animation();
            newAnimation.CopyFrom(mRefAnimationDictionary[filename]);
            
            return newAnimation;
        }
    }
}
