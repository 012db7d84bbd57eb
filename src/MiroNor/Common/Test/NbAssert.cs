/*
 * Builds assertion-failure exceptions for a Throws-style check, preferring the test framework's
 * own failure exception type so that failures are reported as ordinary assertion failures.
 */
using System;
using System.Text;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Test
{
	public static class NbAssert
	{
		private static readonly Func<string, Exception> MakeException;
		
		static NbAssert()
		{
			// Two assembly names of that framework are tried in turn by reflection; if neither
			// loads, or reflection throws, the local AssertFailedException is used instead.
			try
			{
				var type = Type.GetType("Microsoft.VisualStudio.TestTools.UnitTesting.AssertFailedException, Microsoft.VisualStudio.TestPlatform.TestFramework");
				if (type == null)
				{
					type = Type.GetType("Microsoft.VisualStudio.TestTools.UnitTesting.AssertFailedException, Microsoft.VisualStudio.QualityTools.UnitTestFramework");
				}

				if (type != null)
				{
					MakeException = msg => (Exception) Activator.CreateInstance(type, msg);
					return;
				}
			}
			catch
			{ }

			// Fallback, really should never be needed!
			MakeException = msg => new AssertFailedException(msg);
		}

		[NotNull]
		private static Exception MakeExceptionWithMessage([NotNull] Type expectedExceptionType, [CanBeNull] string message = null, [CanBeNull] Exception wrongException = null)
		{
			var sb = new StringBuilder();
			sb.Append("NbAssert.Throws failed");
			// A null or empty message ends the header with a period instead of a colon followed by
			// the cause.
			if (string.IsNullOrEmpty(message))
				sb.AppendLine("."); // without cause
			else
				sb.Append(": ").AppendLine(message);
			sb.Append( "Expected ").Append(expectedExceptionType).Append('.');

			if (wrongException != null)
			{
				sb.AppendLine();
				sb.AppendLine("Instead got:");
				sb.Append(wrongException);
			}

			return MakeException(sb.ToString());
		}
	}
}
