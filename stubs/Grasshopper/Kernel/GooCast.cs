// Stand-in for the host's Grasshopper library (Grasshopper.Kernel), written from Ivy's callers:
// the casts that data goes through on its way into a parameter and out to SolveInstance.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    internal static class GooCast
    {
        /// <summary>
        /// Data into goo type T: the item itself when it is a T; else a new T takes it through
        /// CastFrom; else an item casts itself out to T (CastTo); else a new T takes the item's value.
        /// </summary>
        internal static bool ToGoo<T>(object data, out T goo) where T : IGH_Goo
        {
            if (data is T)
            {
                goo = (T)data;
                return true;
            }
            IGH_Goo source = data as IGH_Goo;
            if (CanCreate(typeof(T)))
            {
                T target = (T)Activator.CreateInstance(typeof(T));
                if (target.CastFrom(data))
                {
                    goo = target;
                    return true;
                }
            }
            if (source != null)
            {
                if (source.CastTo(out goo) && goo != null)
                {
                    return true;
                }
                object value = source.ScriptVariable();
                if (value != null && !(value is IGH_Goo) && CanCreate(typeof(T)))
                {
                    T target = (T)Activator.CreateInstance(typeof(T));
                    if (target.CastFrom(value))
                    {
                        goo = target;
                        return true;
                    }
                }
            }
            goo = default(T);
            return false;
        }

        /// <summary>
        /// A goo item out to T: the item itself when it is a T (T the goo type or a base of it);
        /// else the item's CastTo; else its value when that is a T; else T as another goo type.
        /// </summary>
        internal static bool FromGoo<T>(IGH_Goo goo, out T value)
        {
            if (goo is T)
            {
                value = (T)(object)goo;
                return true;
            }
            if (goo.CastTo(out value))
            {
                return true;
            }
            object raw = goo.ScriptVariable();
            if (raw is T)
            {
                value = (T)raw;
                return true;
            }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && CanCreate(typeof(T)))
            {
                IGH_Goo target = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (target.CastFrom(goo))
                {
                    value = (T)target;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        /// <summary>The type name shown in conversion messages.</summary>
        internal static string TypeName(Type type)
        {
            if (CanCreate(type) && typeof(IGH_Goo).IsAssignableFrom(type))
            {
                try
                {
                    return ((IGH_Goo)Activator.CreateInstance(type)).TypeName;
                }
                catch (Exception)
                {
                }
            }
            return type.Name;
        }

        private static bool CanCreate(Type type)
        {
            return !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null;
        }
    }
}
