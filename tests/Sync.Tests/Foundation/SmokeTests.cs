using Xunit;

namespace Sync.Tests.Foundation
{
	public class SmokeTests
	{
		[Fact]
		public void Runs() { Assert.True(true); }
	}
}
