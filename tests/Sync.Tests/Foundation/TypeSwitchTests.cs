/*
 * Checks Switch<string>.OnType, which runs the first Case whose type matches the value's runtime
 * type, derived types included, and throws ArgumentException with the given message when none
 * does. Also checks IsCausedByCancellation, which holds for a lone or inner cancellation but not
 * when an AggregateException mixes it with another failure.
 */
using System;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Xunit;

namespace Sync.Tests.Foundation
{
	public class TypeSwitchTests
	{
		private static string Describe(object value)
		{
			return Switch<string>.OnType(value)
				.Case<string>(s => "text " + s)
				.Case<Exception>(e => "error " + e.Message)
				.OtherwiseThrow("Invalid type.")
				.Result;
		}

		[Fact]
		public void FirstMatchingCaseOfTheRuntimeTypeRuns()
		{
			Assert.Equal("text a", Describe("a"));
			Assert.Equal("error b", Describe(new InvalidOperationException("b")));
			Assert.Equal("Invalid type.", Assert.Throws<ArgumentException>(() => Describe(1)).Message);
		}

		[Fact]
		public void CancellationIsToldApartFromOtherFailures()
		{
			Assert.True(new AggregateException(new OperationCanceledException()).IsCausedByCancellation());
			Assert.True(new Exception("outer", new OperationCanceledException()).IsCausedByCancellation());
			Assert.False(new AggregateException(new OperationCanceledException(), new TimeoutException()).IsCausedByCancellation());
		}
	}
}
