// Stand-in for xLua (Tencent's Lua binding for Unity) over NLua 1.7.9 (Lua 5.4, native liblua54
// from KeraLua). Written from this project's calls only; it covers just the members they use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace XLua
{
    [AttributeUsage(AttributeTargets.All)]
    public class CSharpCallLuaAttribute : Attribute { }

    public class LuaEnv : IDisposable
    {
        public delegate byte[] CustomLoader(ref string filepath);

        internal NLua.Lua lua;
        readonly List<CustomLoader> loaders = new List<CustomLoader>();
        // Native callbacks handed to Lua; kept here so the GC does not collect them.
        readonly List<KeraLua.LuaFunction> callbacks = new List<KeraLua.LuaFunction>();
        LuaTable global;

        public LuaEnv()
        {
            lua = new NLua.Lua(true);
            lua.State.Encoding = System.Text.Encoding.UTF8; // KeraLua's default is ASCII
            lua.State.PushGlobalTable();
            global = new LuaTable(this, (NLua.LuaTable)lua.Pop());
            // As in xLua, print goes to the engine's log.
            lua.LoadString("local log = ...\n" +
                "print = function(...) local t = table.pack(...) for i = 1, t.n do t[i] = tostring(t[i]) end log(table.concat(t, '\\t')) end", "print")
                .Call(Native(L => { UnityEngine.Debug.Log("LUA: " + KeraLua.Lua.FromIntPtr(L).ToString(1, false)); return 0; }));
            // As in xLua, CS.Namespace.Type reaches C# types (through NLua's luanet).
            lua.LoadCLRPackage();
            lua.LoadString("local find = ...\n" +
                "local function space(prefix) return setmetatable({}, { __index = function(t, k)\n" +
                "  local name = prefix and prefix .. '.' .. k or k\n" +
                "  local asm, v = find(name)\n" +
                "  if asm then luanet.load_assembly(asm) v = luanet.import_type(name) else v = space(name) end\n" +
                "  rawset(t, k, v) return v end }) end\n" +
                "CS = space(nil)", "CS").Call(Native(FindAssembly));
            // As in xLua, a Lua table handed to a C# method or constructor arrives as an XLua.LuaTable:
            // NLua's calls (the __call of its method and type userdata) get the tables wrapped first.
            KeraLua.Lua state = lua.State;
            foreach (string name in new[] { "luaNet_function", "luaNet_class" })
            {
                state.GetMetaTable(name);
                state.GetField(-1, "__call");
                KeraLua.LuaFunction call = state.ToCFunction(-1), wrapped = L => call(WrapTables(L));
                callbacks.Add(wrapped);
                state.Pop(1);
                state.PushCFunction(wrapped);
                state.SetField(-2, "__call");
                state.Pop(1);
            }
        }

        // Replaces each table among a call's arguments (in any thread) with an XLua.LuaTable object. NLua
        // pushes an XLua.LuaTable as its table, so the object goes through the translator's PushObject,
        // which NLua keeps internal.
        static readonly PropertyInfo translator = typeof(NLua.Lua).GetProperty("Translator", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly MethodInfo pushObject = translator.PropertyType.GetMethod("PushObject", BindingFlags.Instance | BindingFlags.NonPublic);

        IntPtr WrapTables(IntPtr L)
        {
            KeraLua.Lua s = KeraLua.Lua.FromIntPtr(L);
            for (int i = 1; i <= s.GetTop(); i++)
                if (s.Type(i) == KeraLua.LuaType.Table)
                {
                    s.PushCopy(i);
                    var table = new LuaTable(this, new NLua.LuaTable(s.Ref(KeraLua.LuaRegistry.Index), lua));
                    pushObject.Invoke(translator.GetValue(lua), new object[] { s, table, "luaNet_metatable" });
                    s.Replace(i);
                }
            return L;
        }

        // Called from Lua with a type's full name; returns the name of the assembly that holds it, or nothing.
        static int FindAssembly(IntPtr L)
        {
            KeraLua.Lua s = KeraLua.Lua.FromIntPtr(L);
            string name = s.ToString(1, false);
            Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetType(name) != null);
            if (asm == null)
                return 0;
            s.PushString(asm.GetName().Name);
            return 1;
        }

        public LuaTable Global { get { return global; } }

        public LuaTable NewTable()
        {
            lua.State.NewTable();
            return new LuaTable(this, (NLua.LuaTable)lua.Pop());
        }

        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            NLua.LuaFunction f = lua.LoadString(chunk, chunkName);
            if (env != null)
            {
                // A main chunk's first upvalue is its _ENV.
                KeraLua.Lua s = lua.State;
                int top = s.GetTop();
                lua.Push(f);
                lua.Push(env.table);
                s.SetUpValue(-2, 1);
                s.SetTop(top);
            }
            object[] results = f.Call() ?? new object[0];
            return results.Select(r => LuaTable.FromLua(this, r, typeof(object))).ToArray();
        }

        public void AddLoader(CustomLoader loader)
        {
            loaders.Add(loader);
            if (loaders.Count > 1)
                return;
            // One searcher, placed right after package.preload's, asks the loaders in order.
            NLua.LuaFunction install = lua.LoadString(
                "local find = ...\n" +
                "table.insert(package.searchers, 2, function(name)\n" +
                "  local src, path = find(name)\n" +
                "  if src == nil then\n" +
                "    if path ~= nil then error(path, 0) end\n" +
                "    return \"\\n\\tno file for '\" .. name .. \"' from custom loaders\"\n" +
                "  end\n" +
                "  local f, err = load(src, '@' .. path)\n" +
                "  if f == nil then error(err, 0) end\n" +
                "  return f, path\n" +
                "end)", "AddLoader");
            install.Call(Native(FindModule));
        }

        // Called from Lua with a module name; returns (source bytes, path), nothing, or (nil, error).
        int FindModule(IntPtr L)
        {
            KeraLua.Lua s = KeraLua.Lua.FromIntPtr(L);
            string name = s.ToString(1, false);
            try
            {
                foreach (CustomLoader loader in loaders)
                {
                    string path = name;
                    byte[] bytes = loader(ref path);
                    if (bytes != null)
                    {
                        s.PushBuffer(bytes);
                        s.PushString(path);
                        return 2;
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                s.PushNil();
                s.PushString(e.Message);
                return 2;
            }
        }

        public void AddBuildin(string name, XLua.LuaDLL.lua_CSFunction initer)
        {
            NLua.LuaTable preload = (NLua.LuaTable)lua.DoString("return package.preload")[0];
            preload[(object)name] = Native(L => initer(L));
        }

        NLua.LuaFunction Native(KeraLua.LuaFunction f)
        {
            // Pushed as a plain C function (NLua would wrap a delegate as callable userdata, which
            // package.preload does not accept).
            callbacks.Add(f);
            lua.State.PushCFunction(f);
            return (NLua.LuaFunction)lua.Pop();
        }

        public void Dispose()
        {
            if (lua == null)
                return;
            lua.Dispose();
            lua = null;
        }
    }

    // NLua hands a LuaTable back to Lua as its table, as xLua does (ILuaGeneratedType).
    public class LuaTable : IDisposable, NLua.ILuaGeneratedType
    {
        readonly LuaEnv env;
        internal NLua.LuaTable table;

        internal LuaTable(LuaEnv env, NLua.LuaTable table)
        {
            this.env = env;
            this.table = table;
        }

        public T Get<T>(string key)
        {
            return (T)FromLua(env, table[(object)key], typeof(T));
        }

        public void Get<TKey, TValue>(TKey key, out TValue value)
        {
            value = (TValue)FromLua(env, table[(object)key], typeof(TValue));
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            table[(object)key] = value;
        }

        public void SetMetaTable(LuaTable metaTable)
        {
            NLua.Lua lua = env.lua;
            int top = lua.State.GetTop();
            lua.Push(table);
            lua.Push(metaTable.table);
            lua.State.SetMetaTable(-2);
            lua.State.SetTop(top);
        }

        public void Dispose()
        {
            table.Dispose();
        }

        NLua.LuaTable NLua.ILuaGeneratedType.LuaInterfaceGetLuaTable()
        {
            return table;
        }

        // Converts a value NLua read from Lua to the type the caller asked for.
        internal static object FromLua(LuaEnv env, object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (value is NLua.LuaTable && (type == typeof(LuaTable) || type == typeof(object)))
                return new LuaTable(env, (NLua.LuaTable)value);
            if (value is NLua.LuaFunction && typeof(Delegate).IsAssignableFrom(type))
                return MakeDelegate(env, (NLua.LuaFunction)value, type);
            if (type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt64(value));
            return Convert.ChangeType(value, target);
        }

        // Builds a delegate of exactly delegateType whose body calls the Lua function.
        static Delegate MakeDelegate(LuaEnv env, NLua.LuaFunction function, Type delegateType)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = Expression.Call(
                Expression.Constant(new LuaCall(env, function, invoke.ReturnType)),
                typeof(LuaCall).GetMethod("Invoke"),
                Expression.NewArrayInit(typeof(object),
                    parameters.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
            if (invoke.ReturnType != typeof(void))
                call = Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda(delegateType, call, parameters).Compile();
        }

        class LuaCall
        {
            readonly LuaEnv env;
            readonly NLua.LuaFunction function;
            readonly Type returnType;

            public LuaCall(LuaEnv env, NLua.LuaFunction function, Type returnType)
            {
                this.env = env;
                this.function = function;
                this.returnType = returnType;
            }

            public object Invoke(object[] args)
            {
                object[] results = function.Call(args);
                if (returnType == typeof(void))
                    return null;
                object first = results != null && results.Length > 0 ? results[0] : null;
                return FromLua(env, first, returnType);
            }
        }
    }
}

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    // The native rapidjson, lpeg and protobuf libraries are not here: each loader gives an empty
    // table.
    public static class Lua
    {
        public static int LoadRapidJson(IntPtr L) { return PushEmptyTable(L); }

        public static int LoadLpeg(IntPtr L) { return PushEmptyTable(L); }

        public static int LoadLuaProfobuf(IntPtr L) { return PushEmptyTable(L); }

        static int PushEmptyTable(IntPtr L)
        {
            KeraLua.Lua.FromIntPtr(L).NewTable();
            return 1;
        }
    }
}
