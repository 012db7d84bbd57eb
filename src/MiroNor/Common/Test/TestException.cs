/*
 * Gives tests a recognisable exception, plus generic Throw helpers whose shapes match actions and
 * functions of zero to three arguments, so a method group can stand in for any such delegate and
 * throw when invoked; the arguments are ignored and the result-typed forms never return.
 */
using System;

namespace MiroNor.Common.Test
{
	/// <summary>Special exception type used for throwing.</summary>
	public class TestException : Exception
	{
		public TestException()
			: base("This exception is part of a test.")
		{ }

		public static void Throw()
		{
			throw new TestException();
		}

		public static void Throw<TArg>(TArg ignored)
		{
			throw new TestException();
		}

		public static void Throw<TArg1, TArg2>(TArg1 ignored, TArg2 ignoredToo)
		{
			throw new TestException();
		}

		public static void Throw<TArg1, TArg2, TArg3>(TArg1 ignored, TArg2 ignoredToo, TArg3 alsoIgnored)
		{
			throw new TestException();
		}

		public static TResult Throw<TResult>()
		{
			throw new TestException();
		}

		public static TResult Throw<TArg, TResult>(TArg ignored)
		{
			throw new TestException();
		}

		public static TResult Throw<TArg1, TArg2, TResult>(TArg1 ignored, TArg2 ignoredToo)
		{
			throw new TestException();
		}

		public static TResult Throw<TArg1, TArg2, TArg3, TResult>(TArg1 ignored, TArg2 ignoredToo, TArg3 alsoIgnored)
		{
			throw new TestException();
		}
	}
}
