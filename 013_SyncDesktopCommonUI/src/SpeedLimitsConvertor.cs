/*
 * Converts speed limits between bps and kbps by a factor of 1000; toward kbps the result
 * truncates, so 1999 becomes 1.
 */
namespace Sync.Desktop.Common.UI
{
	public static class SpeedLimitsConvertor
	{
		public static int ConvertToKbps(int bps)
		{
			return (int) (bps/1000.0);
		}

		public static int ConvertToBps(int kbps)
		{
			return kbps*1000;
		}
	}
}
