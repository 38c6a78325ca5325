/*
 * Login outcome built through the Success and Fail factories; Error is set only by Fail and left
 * unset on success.
 */
using Sync.Desktop.Core.Application.Entities;
namespace Sync.Desktop.Core.Application
{
	public sealed class ApplicationLoginResult
	{
		public bool IsSuccess { get; private set; }
		public LoginError Error { get; private set; }

		public static ApplicationLoginResult Success()
		{
			return new ApplicationLoginResult
			{
				IsSuccess = true
			};
		}

		public static ApplicationLoginResult Fail(LoginError loginError)
		{
			return new ApplicationLoginResult
			{
				IsSuccess = false,
				Error = loginError
			};
		}
	}
}
