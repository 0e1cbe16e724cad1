// Replacement for LuaInterface's ProxyType: the CLR type behind a Lua global made by
// luanet.import_type, as the Lua adapter hands it out in place of NLua's own ProxyType.
// It holds only the reflection calls the game makes on it.
using System;
using System.Reflection;

namespace LuaInterface
{
    /// <summary>
    /// Stands for an imported CLR type and answers reflection questions about it.
    /// </summary>
    public class ProxyType
    {
        private Type mProxy;

        public ProxyType(Type proxy)
        {
            mProxy = proxy;
        }

        public MethodInfo[] GetMethods(BindingFlags bindingAttr)
        {
            return mProxy.GetMethods(bindingAttr);
        }

        public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            return mProxy.GetProperties(bindingAttr);
        }

        public MemberInfo[] GetMembers(BindingFlags bindingAttr)
        {
            return mProxy.GetMembers(bindingAttr);
        }
    }
}
