// Replacement for LuaInterface's Lua class: a thin adapter that hands every call on to the NuGet
// package NLua 1.7.9 (Lua 5.4; the native Lua comes from KeraLua, see KeraLua.dll.config).
// It holds only the members the game calls.
using System.Reflection;

namespace LuaInterface
{
    /// <summary>
    /// One Lua state. NLua opens the standard libraries and the CLR bridge
    /// (luanet.load_assembly, luanet.import_type) when it is made.
    /// </summary>
    public class Lua
    {
        private NLua.Lua mLua = new NLua.Lua();

        /// <summary>
        /// Runs a chunk of Lua source and returns what it returns, or null when it returns nothing.
        /// </summary>
        public object[] DoString(string chunk)
        {
            // NLua answers an empty array where LuaInterface answered null.
            object[] returns = mLua.DoString(chunk);
            if (returns.Length == 0)
                return null;
            return returns;
        }

        /// <summary>
        /// Runs a Lua source file and returns what it returns.
        /// </summary>
        public object[] DoFile(string fileName)
        {
            return mLua.DoFile(fileName);
        }

        /// <summary>
        /// Makes a CLR method callable from Lua under the given global path. A static method
        /// ignores the target.
        /// </summary>
        public void RegisterFunction(string path, object target, MethodBase function)
        {
            mLua.RegisterFunction(path, target, function);
        }

        /// <summary>
        /// Reads a global by its path ("a.b.c"). A type imported with luanet.import_type comes
        /// back as a <see cref="ProxyType"/>.
        /// </summary>
        public object this[string fullPath]
        {
            get
            {
                object value = mLua[fullPath];
                NLua.ProxyType proxy = value as NLua.ProxyType;
                if (proxy != null)
                    return new ProxyType(proxy.UnderlyingSystemType);
                return value;
            }
        }
    }
}
