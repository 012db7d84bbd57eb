/*
 * Maps each Grouping to the C# operator text used when filters are printed, throwing for undefined
 * values.
 */
using System;

namespace MiroNor.Common.Event
{
	internal static class GroupingExtensions
	{
		public static string AsCSharp(this Grouping grouping)
		{
			switch (grouping)
			{
				case Grouping.And: return "&&";
				case Grouping.Or: return "||";
				case Grouping.Xor: return "^";
				default: throw new ArgumentOutOfRangeException("grouping");
			}
		}
	}
}
