/*
 * Checks that each Guard method throws its own exception type when its check fails and names the
 * parameter, or, for Guard.Assert, puts the given text in the message.
 */
using System;
using Sync.Common.Contracts;
using Xunit;

namespace Sync.Tests.Foundation
{
	public class GuardTests
	{
		[Fact]
		public void FailedChecksThrowTheirExceptionNamingTheParameter()
		{
			Assert.Equal("value", Assert.Throws<ArgumentNullException>(() => Guard.NotNull((object)null, "value")).ParamName);
			Assert.Equal("value", Assert.Throws<ArgumentNullException>(() => Guard.NotNull((int?)null, "value")).ParamName);
			Assert.Equal("text", Assert.Throws<ArgumentOutOfRangeException>(() => Guard.NotNullOrEmpty("", "text")).ParamName);
			Assert.Equal("items", Assert.Throws<ArgumentOutOfRangeException>(() => Guard.NotNullOrEmpty(new int[0], "items")).ParamName);
			// A string of only spaces and tabs counts as empty and fails the check.
			Assert.Equal("text", Assert.Throws<ArgumentOutOfRangeException>(() => Guard.NotNullOrWhitespace(" \t", "text")).ParamName);
			// Assert.Throws matches the type exactly, so Requires must throw ArgumentException
			// itself, not a derived type.
			Assert.Equal("count", Assert.Throws<ArgumentException>(() => Guard.Requires(false, "count", "count > 0")).ParamName);
			Assert.Contains("state", Assert.Throws<InvalidOperationException>(() => Guard.Assert(false, "state")).Message);
		}
	}
}
