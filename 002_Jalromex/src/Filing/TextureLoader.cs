/*
 * Caches SDL surfaces used as textures in one shared instance that is created on first use. Each
 * surface is keyed by a handle made from a CRC-32 of the lowercased filename plus the filename
 * itself. Load returns a handle and reads the file only when that handle is not yet cached. A
 * caller can then fetch the surface by handle or by CRC. Lookups by CRC scan the keys one by one,
 * while lookups by handle go through the dictionary.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Graphics;
using Jalromex.Core;
using Tao.OpenGl;

namespace Jalromex.Filing
{
    public struct TextureHandle
    {
        public long crc;
        public string filename;

        /// <summary>
        /// These compare only the CRC, so the handles for "Tex.png" and "tex.png" are == because
        /// Load hashes the lowercased name.
        /// </summary>
        public static bool operator ==(TextureHandle a, TextureHandle b) { return (a.crc == b.crc); }
        public static bool operator !=(TextureHandle a, TextureHandle b) { return (a.crc != b.crc); }
        public override int GetHashCode()
        {
            // Casting the 64-bit CRC to int keeps its low bits as the hash for the surface
            // dictionary.
            return (int)crc;
        }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
    }

    public class TextureLoader
    {
        Dictionary<TextureHandle, Surface> mSurfaces = new Dictionary<TextureHandle, Surface>();
        static TextureLoader mInstance = null;
        private TextureLoader()
        {
        }
        public static TextureLoader Instance
        {
            get
            {
                // The instance is created on first access and reused after that.
                if (mInstance == null)
                {
                    mInstance = new TextureLoader();
                }
                return mInstance;
            }
        }

        // CRC:
        public bool GetHandle(long crc, ref TextureHandle H)
        {
            // Returns the first key with this CRC; H is left untouched when nothing matches.
            foreach (TextureHandle t in mSurfaces.Keys)
            {
                if (t.crc == crc)
                {
                    H = t;
                    return true;
                }
            }
            return false;
        }
        public Surface GetTexture(long crc)
        {
            foreach (TextureHandle t in mSurfaces.Keys)
            {
                if (t.crc == crc)
                    return mSurfaces[t];
            }
            return null;
        }

        public Surface GetTexture(TextureHandle handle)
        {
            try
            {
                // A missing handle raises KeyNotFoundException, which is turned into null here.
                return mSurfaces[handle];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        // Path: filing, strings
        public TextureHandle Load(string filename)
        {
            // Lowercasing before hashing makes the CRC ignore case, while the stored filename
            // keeps the caller's spelling for the surface load.
            string lfilename = filename.ToLower();
            TextureHandle H;
            H.crc = CRC.GetCrc32(lfilename);
            H.filename = filename;
            // Only a handle that is not yet cached triggers a file read, so repeated loads of the
            // same name share one surface.
            if (!mSurfaces.ContainsKey(H))
            {
                Surface texture = new Surface(filename); // SDL surfaces are used for textures too!
                mSurfaces.Add(H, texture);
            }
            return H;
        }
        public void Add(TextureHandle handle, Surface surface)
        {
            // A handle that is already present is ignored, and the existing surface stays.
            if (!mSurfaces.ContainsKey(handle))
            {
                mSurfaces.Add(handle, surface);
            }
        }
        public void Unload(TextureHandle handle)
        {
            if (mSurfaces.ContainsKey(handle))
            {
                mSurfaces.Remove(handle);
            }
        }
    }
}
