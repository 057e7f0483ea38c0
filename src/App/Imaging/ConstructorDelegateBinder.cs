/*
 * Tries to set each static non-public field of a type to a delegate that runs one constructor,
 * with the type and constructor both resolved by metadata token in the executing assembly's first
 * module. For each field a DynamicMethod is emitted that loads its arguments in order and runs
 * newobj on the constructor, and the result is turned into a delegate of the holder type and
 * stored in the field. Any exception for a field is swallowed, leaving that field as it was and
 * moving on to the next.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace App.Imaging
{
    /// <summary>
    /// Binds the static delegate fields of a type to a constructor resolved from metadata tokens.
    /// </summary>
    internal class ConstructorDelegateBinder
    {
        /// <summary>
        /// Tokens are resolved only against this first module, so callers must pass tokens from it.
        /// </summary>
        private static readonly ModuleHandle module;

        static ConstructorDelegateBinder()
        {
            module = Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
        }

        public static void BindConstructorDelegates(int typeToken, int methodToken, int genericTypeToken)
        {
            Type holderType = Type.GetTypeFromHandle(module.ResolveTypeHandle(typeToken));
            ConstructorInfo constructor;
            // With 16777215 the constructor is resolved without type context; any other value is
            // resolved as a type whose handle supplies the declaring-type context for generic
            // constructors.
            if (genericTypeToken == 16777215)
            {
                constructor = (ConstructorInfo)MethodBase.GetMethodFromHandle(module.ResolveMethodHandle(methodToken));
            }
            else
            {
                constructor = (ConstructorInfo)MethodBase.GetMethodFromHandle(module.ResolveMethodHandle(methodToken), module.ResolveTypeHandle(genericTypeToken));
            }

            foreach (FieldInfo field in holderType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField))
            {
                try
                {
                    ParameterInfo[] parameters = constructor.GetParameters();
                    int argumentCount = parameters.Length;
                    Type[] argumentTypes = new Type[argumentCount];
                    for (int index = 0; index < argumentCount; index++)
                    {
                        argumentTypes[index] = parameters[index].ParameterType;
                    }

                    // The method returns the declaring type, takes the constructor's parameter
                    // types in order, is owned by holderType and skips visibility checks, which
                    // lets it call non-public constructors.
                    DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, constructor.DeclaringType, argumentTypes, holderType, true);
                    ILGenerator il = dynamicMethod.GetILGenerator();
                    // The first four arguments use the short ldarg forms and the rest use ldarg.s
                    // with a byte index; for example a three-parameter constructor emits ldarg.0,
                    // ldarg.1 and ldarg.2, then newobj.
                    if (argumentCount > 0)
                    {
                        il.Emit(OpCodes.Ldarg_0);
                    }
                    if (argumentCount > 1)
                    {
                        il.Emit(OpCodes.Ldarg_1);
                    }
                    if (argumentCount > 2)
                    {
                        il.Emit(OpCodes.Ldarg_2);
                    }
                    if (argumentCount > 3)
                    {
                        il.Emit(OpCodes.Ldarg_3);
                    }
                    for (int index = 4; index < argumentCount; index++)
                    {
                        il.Emit(OpCodes.Ldarg_S, (byte)index);
                    }
                    il.Emit(OpCodes.Newobj, constructor);
                    il.Emit(OpCodes.Ret);
                    // The delegate is created as holderType, not the field's own type, so SetValue
                    // succeeds only where the field's type accepts it; otherwise the catch below
                    // skips that field.
                    Delegate target = dynamicMethod.CreateDelegate(holderType);
                    field.SetValue(null, target);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
