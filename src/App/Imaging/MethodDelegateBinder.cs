/*
 * Tries to set each static non-public field of a type to a delegate that calls one method, with
 * both resolved by metadata token in the executing assembly's first module. Static methods are
 * bound directly to the field's delegate type; instance methods get an emitted DynamicMethod that
 * takes the receiver as an extra first argument and forwards everything to the method. Any
 * exception for a field is swallowed, so a field that cannot be bound keeps its previous value.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace App.Imaging
{
    /// <summary>
    /// Binds the static delegate fields of a type to a method resolved from metadata tokens.
    /// </summary>
    internal class MethodDelegateBinder
    {
        private static readonly ModuleHandle module;

        static MethodDelegateBinder()
        {
            module = Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
        }

        public static void BindMethodDelegates(int typeToken, int methodToken, int genericTypeToken)
        {
            Type holderType = Type.GetTypeFromHandle(module.ResolveTypeHandle(typeToken));
            MethodInfo method;
            // With 16777215 the method is resolved without type context; any other value is
            // resolved as a type that supplies the generic declaring-type context.
            if (genericTypeToken == 16777215)
            {
                method = (MethodInfo)MethodBase.GetMethodFromHandle(module.ResolveMethodHandle(methodToken));
            }
            else
            {
                method = (MethodInfo)MethodBase.GetMethodFromHandle(module.ResolveMethodHandle(methodToken), module.ResolveTypeHandle(genericTypeToken));
            }

            foreach (FieldInfo field in holderType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField))
            {
                try
                {
                    Delegate target;
                    // A static method needs no wrapper because its signature can match the field's
                    // delegate type as is.
                    if (method.IsStatic)
                    {
                        target = Delegate.CreateDelegate(field.FieldType, method);
                    }
                    else
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        // The receiver takes slot 0, so an instance method with two parameters
                        // gives argumentCount 3: receiver, first parameter, second parameter.
                        int argumentCount = parameters.Length + 1;
                        Type[] argumentTypes = new Type[argumentCount];
                        // A value-type receiver is passed by reference so the call works on the
                        // caller's instance rather than a copy; a reference-type receiver is typed
                        // as object.
                        if (method.DeclaringType.IsValueType)
                        {
                            argumentTypes[0] = method.DeclaringType.MakeByRefType();
                        }
                        else
                        {
                            argumentTypes[0] = typeof(object);
                        }
                        for (int index = 1; index < argumentCount; index++)
                        {
                            argumentTypes[index] = parameters[index - 1].ParameterType;
                        }

                        DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, method.ReturnType, argumentTypes, holderType, true);
                        ILGenerator il = dynamicMethod.GetILGenerator();
                        // The receiver is always loaded; the remaining arguments follow in order,
                        // using ldarg.s with a byte index from the fifth one on.
                        il.Emit(OpCodes.Ldarg_0);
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
                        // The field's FamORAssem accessibility flag decides between callvirt and
                        // call, so it alone chooses virtual dispatch.
                        il.Emit(field.IsFamilyOrAssembly ? OpCodes.Callvirt : OpCodes.Call, method);
                        il.Emit(OpCodes.Ret);
                        // As with constructors, the delegate type is holderType, and a field whose
                        // type cannot hold it ends up in the catch.
                        target = dynamicMethod.CreateDelegate(holderType);
                    }
                    field.SetValue(null, target);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
