using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Reflection
{
	/// <summary>
	/// This is to transform any given delegate or method (MethodInfo) to a Closed Generic Func, up to 2 params.
	/// </summary>
	public static class DelegateTransformer
	{
		/// <summary>
		/// The last type is the result. A count from 1 to 17 maps to the Func with that arity; any
		/// other count returns null. Example: (typeof(int), typeof(string)) gives Func&lt;int,
		/// string&gt;.
		/// </summary>
		public static Type MakeFuncType(params Type[] types) =>
			types.Length switch
			{
				1 => typeof(Func<>).MakeGenericType(types),
				2 => typeof(Func<,>).MakeGenericType(types),
				3 => typeof(Func<,,>).MakeGenericType(types),
				4 => typeof(Func<,,,>).MakeGenericType(types),
				5 => typeof(Func<,,,,>).MakeGenericType(types),
				6 => typeof(Func<,,,,,>).MakeGenericType(types),
				7 => typeof(Func<,,,,,,>).MakeGenericType(types),
				8 => typeof(Func<,,,,,,,>).MakeGenericType(types),
				9 => typeof(Func<,,,,,,,,>).MakeGenericType(types),
				10 => typeof(Func<,,,,,,,,,>).MakeGenericType(types),
				11 => typeof(Func<,,,,,,,,,,>).MakeGenericType(types),
				12 => typeof(Func<,,,,,,,,,,,>).MakeGenericType(types),
				13 => typeof(Func<,,,,,,,,,,,,>).MakeGenericType(types),
				14 => typeof(Func<,,,,,,,,,,,,,>).MakeGenericType(types),
				15 => typeof(Func<,,,,,,,,,,,,,,>).MakeGenericType(types),
				16 => typeof(Func<,,,,,,,,,,,,,,,>).MakeGenericType(types),
				17 => typeof(Func<,,,,,,,,,,,,,,,,>).MakeGenericType(types),
				_ => null
			};

		/// <summary>
		/// Transforms a delegate to a lambda taking a list of parameters and returning TResult.
		/// This makes it easy to put multiple delegates in a list and call them within a strict
		/// framework that does not know or care about specific signatures of the functions.
		/// </summary>
		/// <typeparam name="TResult">Wanted return value, the cast happens within the function so it might crash.</typeparam>
		/// <param name="dlg">Delegate to transform, can be an lambda</param>
		/// <returns>A Func taking the arguments of the delegate as an object array.</returns>
		public static Func<object[], TResult> MakeParamsFunc<TResult>(this Delegate dlg)
		{
			// Delegates compiled from expression trees carry a leading Closure parameter. Dropping
			// it makes the count match the lambda's declared parameters.
			var parameters = dlg.Method.GetParameters().WhereNot(p => p.ParameterType.FullName == "System.Runtime.CompilerServices.Closure").ToArray();
			var funcArgs = new Type[parameters.Length + 1];
			// Parameter types fill the slots in order and TResult goes last, matching the type
			// parameters of the CastAndCallN helpers.
			parameters.ForEach((p, i) => funcArgs[i] = p.ParameterType );
			funcArgs[parameters.Length] = typeof(TResult);

			// Only counts 0 to 3 have both a CastAndCallN helper and a case in the switch below.
			var del = typeof(DelegateTransformer).GetMethod("CastAndCall" + parameters.Length, BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(funcArgs);

			switch (parameters.Length)
			{
				case 0:
					Func<TResult> compiled0 = (Func<TResult>)del.Invoke(null, new object[] { dlg });

					return args => compiled0();
				case 1:
					Func<object, TResult> compiled1 = (Func<object, TResult>)del.Invoke(null, new object[] { dlg });

					// Array elements beyond the delegate's parameter count are ignored, and a
					// shorter array throws IndexOutOfRangeException. Each element is cast to its
					// parameter type when the delegate is called.
					return args => compiled1(args[0]);
				case 2:
					Func<object, object, TResult> compiled2 = (Func<object, object, TResult>)del.Invoke(null, new object[] { dlg });

					return args => compiled2(args[0], args[1]);
				case 3:
					Func<object, object, object, TResult> compiled3 = (Func<object, object, object, TResult>)del.Invoke(null, new object[] { dlg });

					return args => compiled3(args[0], args[1], args[2]);

				default:
					throw new InvalidProgramException("Coding error, switch statement should contain all parameter sizes supported!");
			}
		}

		/// <summary>
		/// Basic cast for a Func0 that can then be executed while using C#'s type inference to check the results.
		/// Be careful with the type inference if you take this class to a dynamic compiled language!
		/// Main advantage is that this method can be used when a single typeof(Func<obj>) would not work due to
		/// a subclass being returned.
		/// </summary>
		/// <typeparam name="TResult">Result type that the delegate should return.</typeparam>
		/// <param name="dlg">Delegate to transform.</param>
		/// <returns>Compiled Func<TResult>, where the result of the delegate is cast to TResult.</returns>
		public static Func<TResult> MakeFunc<TResult>(this Delegate dlg) =>
			(Func<TResult>)typeof(DelegateTransformer).GetMethod("CastAndCall0WithTransform", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(dlg.Method.ReturnType, typeof(TResult)).Invoke(null, new object[] { dlg });

		/// <summary>
		/// Converts a static method into a transformed delegate using a Func<> surface to call it.
		/// Special use-case methods, the normal approach calls for delegate based transformations.
		/// </summary>
		public static Func<TResult> MakeFunc<TResult>(this MethodInfo method) =>
			(Func<TResult>)typeof(DelegateTransformer).GetMethod(
					"CastAndCall0WithTransform",
					BindingFlags.Static | BindingFlags.NonPublic)
				.MakeGenericMethod(method.ReturnType, typeof(TResult))
				.Invoke(null, new object[] { Delegate.CreateDelegate(MakeFuncType(method.ReturnType), null, method) });

		/// <summary>
		/// Transforms a delegate with one argument into a Func with the wanted argument and result types.
		/// </summary>
		public static Func<T0, TResult> MakeFunc<T0, TResult>(this Delegate dlg)
		{
			// Same Closure filtering as MakeParamsFunc, so parameters[0] is the first declared
			// argument.
			var parameters = dlg.Method.GetParameters().WhereNot(p => p.ParameterType.FullName == "System.Runtime.CompilerServices.Closure").ToArray();

			// The delegate's own types come from its method, and the wanted ones from T0 and
			// TResult. Every call casts through object, so an int result requested as long throws
			// InvalidCastException, because unboxing needs the exact type.
			return (Func<T0, TResult>)typeof(DelegateTransformer).GetMethod("CastAndCall1WithTransform", BindingFlags.Static | BindingFlags.NonPublic)
				.MakeGenericMethod(parameters[0].ParameterType, dlg.Method.ReturnType, typeof(T0), typeof(TResult))
				.Invoke(null, new object[] { dlg });
		}

		/// <summary>
		/// Converts a static method with one argument into a Func with the wanted argument and result types.
		/// </summary>
		public static Func<T0, TResult> MakeFunc<T0, TResult>(this MethodInfo method)
		{
			// No Closure filtering is needed here, because a MethodInfo lists only its declared
			// parameters.
			var parameters = method.GetParameters().ToArray();

			// The delegate type is built from the method's own types so that CreateDelegate
			// accepts it. Null is passed as the target, so no instance is bound.
			return (Func<T0, TResult>)typeof(DelegateTransformer).GetMethod("CastAndCall1WithTransform", BindingFlags.Static | BindingFlags.NonPublic)
				.MakeGenericMethod(parameters[0].ParameterType, method.ReturnType, typeof(T0), typeof(TResult))
				.Invoke(null, new object[] { Delegate.CreateDelegate(MakeFuncType(parameters[0].ParameterType, method.ReturnType), null, method) });
		}

		/// <summary>
		/// Transforms a delegate with two arguments into a Func with the wanted argument and result types.
		/// </summary>
		public static Func<T0, T1, TResult> MakeFunc<T0, T1, TResult>(this Delegate dlg)
		{
			var parameters = dlg.Method.GetParameters().WhereNot(p => p.ParameterType.FullName == "System.Runtime.CompilerServices.Closure").ToArray();

			// Casting through object allows casts between generic types the compiler cannot
			// relate. Reference arguments are checked at call time, and boxed values must match
			// their type exactly.
			return (Func<T0, T1, TResult>)typeof(DelegateTransformer).GetMethod("CastAndCall2WithTransform", BindingFlags.Static | BindingFlags.NonPublic)
				.MakeGenericMethod(parameters[0].ParameterType, parameters[1].ParameterType, dlg.Method.ReturnType, typeof(T0), typeof(T1), typeof(TResult))
				.Invoke(null, new object[] { dlg });
		}

		/// <summary>
		/// Converts a static method with two arguments into a Func with the wanted argument and result types.
		/// </summary>
		public static Func<T0, T1, TResult> MakeFunc<T0, T1, TResult>(this MethodInfo method)
		{
			var parameters = method.GetParameters().ToArray();

			// As with the one-argument overload, the Func type mirrors the method's signature and
			// no instance is bound.
			return (Func<T0, T1, TResult>)typeof(DelegateTransformer).GetMethod("CastAndCall2WithTransform", BindingFlags.Static | BindingFlags.NonPublic)
				.MakeGenericMethod(parameters[0].ParameterType, parameters[1].ParameterType, method.ReturnType, typeof(T0), typeof(T1), typeof(TResult))
				.Invoke(null, new object[] { Delegate.CreateDelegate(MakeFuncType(parameters[0].ParameterType, parameters[1].ParameterType, method.ReturnType), null, method) });
		}

		/// <summary>
		/// Basic pass-through for a Func0.
		/// </summary>
		/// <typeparam name="TDelResult">Result type of the delegate.</typeparam>
		/// <param name="dlg">Delegate to pass through.</param>
		/// <returns>The same delegate.</returns>
		private static Func<TDelResult> CastAndCall0<TDelResult>(Func<TDelResult> dlg) => dlg;

		/// <summary>
		/// Wraps a Func0 so that its result is cast to TRetResult, might result in an invalid cast exception.
		/// </summary>
		private static Func<TRetResult> CastAndCall0WithTransform<TDelResult, TRetResult>(Func<TDelResult> dlg) => () => (TRetResult)(object)dlg();

		/// <summary>
		/// Basic execution for a Func1, the argument is cast from object.
		/// </summary>
		private static Func<object, TDelResult> CastAndCall1<TDelArg0, TDelResult>(Func<TDelArg0, TDelResult> dlg) => (arg0) => dlg((TDelArg0)arg0);

		/// <summary>
		/// Wraps a Func1 so that its argument and result are cast to the wanted types.
		/// </summary>
		private static Func<TRetArg0, TRetResult> CastAndCall1WithTransform<TDelArg0, TDelResult, TRetArg0, TRetResult>(Func<TDelArg0, TDelResult> dlg) => (arg0) => (TRetResult)(object)dlg((TDelArg0)(object)arg0);

		/// <summary>
		/// Basic execution for a Func2, the arguments are cast from object.
		/// </summary>
		private static Func<object, object, TDelResult> CastAndCall2<TDelArg0, TDelArg1, TDelResult>(Func<TDelArg0, TDelArg1, TDelResult> dlg) => (arg0, arg1) => dlg((TDelArg0)arg0, (TDelArg1)arg1);

		/// <summary>
		/// Wraps a Func2 so that its arguments and result are cast to the wanted types.
		/// </summary>
		private static Func<TRetArg0, TRetArg1, TRetResult> CastAndCall2WithTransform<TDelArg0, TDelArg1, TDelResult, TRetArg0, TRetArg1, TRetResult>(Func<TDelArg0, TDelArg1, TDelResult> dlg) => (arg0, arg1) => (TRetResult)(object)dlg((TDelArg0)(object)arg0, (TDelArg1)(object)arg1);

		/// <summary>
		/// Basic execution for a Func3, the arguments are cast from object.
		/// </summary>
		private static Func<object, object, object, TDelResult> CastAndCall3<TDelArg0, TDelArg1, TDelArg2, TDelResult>(Func<TDelArg0, TDelArg1, TDelArg2, TDelResult> dlg) => (arg0, arg1, arg2) => dlg((TDelArg0)arg0, (TDelArg1)arg1, (TDelArg2)arg2);

		/// <summary>
		/// Wraps a Func3 so that its arguments and result are cast to the wanted types.
		/// </summary>
		private static Func<TRetArg0, TRetArg1, TRetArg2, TRetResult> CastAndCall3WithTransform<TDelArg0, TDelArg1, TDelArg2, TDelResult, TRetArg0, TRetArg1, TRetArg2, TRetResult>(Func<TDelArg0, TDelArg1, TDelArg2, TDelResult> dlg) => (arg0, arg1, arg2) => (TRetResult)(object)dlg((TDelArg0)(object)arg0, (TDelArg1)(object)arg1, (TDelArg2)(object)arg2);
	}
}
