/*
 * Subscribes a parameterless Action to a reflected event whose delegate type returns void,
 * whatever that type's parameters are. Register emits a dynamic method with the event delegate's
 * signature that calls the action's method and discards the event arguments. It then adds that
 * delegate through the event's add accessor. The returned delegate must be kept and handed to
 * Deregister, since removal works only with that same instance.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace MiroNor.Linq
{
	internal static class EventRegistrationHelper
	{
		internal static Delegate Register(object target, EventInfo eventInfo, Action whenRaised)
		{
			var delegateType = eventInfo.EventHandlerType;
			// The emitted body ends with a bare Ret, so it can stand in only for void delegates.
			if (GetDelegateReturnType(delegateType) != typeof(void))
				throw new ArgumentException("Supplied delegate has a return type", "eventInfo");

			Delegate registeredDelegate;
			// For an instance method the dynamic method takes the target's type as an extra first
			// parameter, and CreateDelegate closes over whenRaised.Target, so the remaining
			// parameters line up with the event's.
			if (whenRaised.Method.CallingConvention.HasFlag(System.Reflection.CallingConventions.HasThis))
			{
				// method on an object, make the first argument the target
				var arguments = GetDelegateParameterTypes(delegateType).ToList();
				arguments.Insert(0, whenRaised.Target.GetType());
				var ilMethod = new DynamicMethod("", null, arguments.ToArray(), true);
				var ilGenerator = ilMethod.GetILGenerator();
				// load target
				ilGenerator.Emit(OpCodes.Ldarg_0);
				ilGenerator.Emit(OpCodes.Call, whenRaised.Method);
				ilGenerator.Emit(OpCodes.Ret);
				registeredDelegate = ilMethod.CreateDelegate(delegateType, whenRaised.Target);
			}
			else
			{
				// static methods
				var ilMethod = new DynamicMethod("", null, GetDelegateParameterTypes(delegateType), true);
				// A static action needs nothing loaded, so the event arguments are accepted and
				// ignored.
				var ilGenerator = ilMethod.GetILGenerator();
				ilGenerator.Emit(OpCodes.Call, whenRaised.Method);
				ilGenerator.Emit(OpCodes.Ret);
				registeredDelegate = ilMethod.CreateDelegate(delegateType);
			}

			// subscribe event
			eventInfo.AddMethod.Invoke(target, new object[] { registeredDelegate });
			return registeredDelegate;
		}

		internal static void Deregister(object target, EventInfo eventInfo, Delegate registeredDelegate)
		{
			eventInfo.RemoveMethod.Invoke(target, new object[] { registeredDelegate });
		}

		private static Type[] GetDelegateParameterTypes(Type d)
		{
			// Only types deriving directly from MulticastDelegate pass; the signature is read from
			// their Invoke method.
			if (d.BaseType != typeof(MulticastDelegate))
				throw new InvalidOperationException("Not a delegate.");

			var invoke = d.GetMethod("Invoke");
			if (invoke == null)
				throw new InvalidOperationException("Not a delegate.");

			var parameters = invoke.GetParameters();
			var parameterTypes = new Type[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				parameterTypes[i] = parameters[i].ParameterType;

			return parameterTypes;
		}

		private static Type GetDelegateReturnType(Type d)
		{
			if (d.BaseType != typeof(MulticastDelegate))
				throw new InvalidOperationException("Not a delegate.");

			var invoke = d.GetMethod("Invoke");
			if (invoke == null)
				throw new InvalidOperationException("Not a delegate.");

			return invoke.ReturnType;
		}
	}
}
