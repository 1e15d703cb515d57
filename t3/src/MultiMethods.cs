using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace MultiMethods {

  // Marks a virtual method as a multi-method: the type made by Activator.CreateInstance
  // chooses the overload to call by the runtime types of the arguments.
  [AttributeUsage (AttributeTargets.Method)]
  public class MultiMethodAttribute : Attribute {
  }

  public static class Activator {
    const string ModuleName = "MultiMethods.Generated";
    static readonly Dictionary<Type, Type> loaded = new Dictionary<Type, Type> ();

    public static object CreateInstance (Type type) {
      if (!loaded.TryGetValue (type, out Type derived)) {
        var stream = new MemoryStream ();
        Build (new[] { type }).Save (stream);
        derived = Assembly.Load (stream.ToArray ()).GetType (DerivedName (type));
        loaded[type] = derived;
      }
      return System.Activator.CreateInstance (derived);
    }

    // Writes every type generated so far into MultiMethods.Generated.dll in the working directory.
    public static void SaveModule () {
      Build (loaded.Keys).Save (ModuleName + ".dll");
    }

    // Called by the generated overrides: the most specific method named name that accepts args,
    // or null when that is the multi-method itself.
    public static MethodInfo Select (object target, string name, object[] args) {
      MethodInfo best = null;
      for (Type type = target.GetType ().BaseType; type != null; type = type.BaseType)
        foreach (MethodInfo method in type.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if (method.Name == name && Accepts (method.GetParameters (), args) && (best == null || MoreSpecific (method, best)))
            best = method;
      return best == null || best.IsDefined (typeof (MultiMethodAttribute), true) ? null : best;
    }

    static bool Accepts (ParameterInfo[] parameters, object[] args) {
      if (parameters.Length != args.Length)
        return false;
      for (int i = 0; i < args.Length; i++) {
        Type type = parameters[i].ParameterType;
        if (args[i] == null ? type.IsValueType && Nullable.GetUnderlyingType (type) == null : !type.IsInstanceOfType (args[i]))
          return false;
      }
      return true;
    }

    // A method whose parameter types all derive from the other's has, at the leftmost place where
    // they differ, the more derived type; where neither does, that leftmost place decides.
    static bool MoreSpecific (MethodInfo method, MethodInfo other) {
      ParameterInfo[] mine = method.GetParameters (), theirs = other.GetParameters ();
      for (int i = 0; i < mine.Length; i++)
        if (mine[i].ParameterType != theirs[i].ParameterType)
          return theirs[i].ParameterType.IsAssignableFrom (mine[i].ParameterType);
      return false;
    }

    static string DerivedName (Type type) {
      return "MultiMethods.Generated." + type.FullName;
    }

    static PersistedAssemblyBuilder Build (IEnumerable<Type> types) {
      var assembly = new PersistedAssemblyBuilder (new AssemblyName (ModuleName), typeof (object).Assembly);
      ModuleBuilder module = assembly.DefineDynamicModule (ModuleName);
      foreach (Type type in types) {
        TypeBuilder derived = module.DefineType (DerivedName (type), TypeAttributes.Public | TypeAttributes.Class, type);
        derived.DefineDefaultConstructor (MethodAttributes.Public);
        foreach (MethodInfo method in type.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
          if (method.IsVirtual && !method.IsFinal && method.IsDefined (typeof (MultiMethodAttribute), true))
            Override (derived, method);
        derived.CreateType ();
      }
      return assembly;
    }

    // object[] args = { a, b, ... }; MethodInfo chosen = Select (this, name, args);
    // return chosen == null ? base.method (a, b, ...) : (R) chosen.Invoke (this, args);
    static void Override (TypeBuilder derived, MethodInfo method) {
      Type[] parameters = method.GetParameters ().Select (p => p.ParameterType).ToArray ();
      MethodBuilder body = derived.DefineMethod (method.Name, (method.Attributes & MethodAttributes.MemberAccessMask) | MethodAttributes.Virtual | MethodAttributes.HideBySig, method.ReturnType, parameters);
      ILGenerator il = body.GetILGenerator ();
      il.DeclareLocal (typeof (object[]));
      il.DeclareLocal (typeof (MethodInfo));
      Label chosen = il.DefineLabel ();
      il.Emit (OpCodes.Ldc_I4, parameters.Length);
      il.Emit (OpCodes.Newarr, typeof (object));
      il.Emit (OpCodes.Stloc_0);
      for (int i = 0; i < parameters.Length; i++) {
        il.Emit (OpCodes.Ldloc_0);
        il.Emit (OpCodes.Ldc_I4, i);
        il.Emit (OpCodes.Ldarg, i + 1);
        if (parameters[i].IsValueType)
          il.Emit (OpCodes.Box, parameters[i]);
        il.Emit (OpCodes.Stelem_Ref);
      }
      il.Emit (OpCodes.Ldarg_0);
      il.Emit (OpCodes.Ldstr, method.Name);
      il.Emit (OpCodes.Ldloc_0);
      il.Emit (OpCodes.Call, typeof (Activator).GetMethod (nameof (Select)));
      il.Emit (OpCodes.Stloc_1);
      il.Emit (OpCodes.Ldloc_1);
      il.Emit (OpCodes.Brtrue, chosen);
      for (int i = 0; i <= parameters.Length; i++)
        il.Emit (OpCodes.Ldarg, i);
      il.Emit (OpCodes.Call, method);
      il.Emit (OpCodes.Ret);
      il.MarkLabel (chosen);
      il.Emit (OpCodes.Ldloc_1);
      il.Emit (OpCodes.Ldarg_0);
      il.Emit (OpCodes.Ldloc_0);
      il.Emit (OpCodes.Callvirt, typeof (MethodBase).GetMethod (nameof (MethodBase.Invoke), new[] { typeof (object), typeof (object[]) }));
      if (method.ReturnType == typeof (void))
        il.Emit (OpCodes.Pop);
      else
        il.Emit (OpCodes.Unbox_Any, method.ReturnType);
      il.Emit (OpCodes.Ret);
    }
  }
}
