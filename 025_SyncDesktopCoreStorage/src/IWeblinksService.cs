using System.Collections.Generic;

using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Storage
{
    public interface IWeblinksService
    {
        /// <summary>
        /// Creates the weblink with the maximum expiration date allowed by the policy.
        /// </summary>
        /// <param name="serverPath">The server path for which the explicit permission should be applied.</param>
        /// <param name="level">The weblink level.</param>
        /// <param name="password">The optional password.</param>
        /// <returns>The <see cref="ExplicitPermissionInfo"/>.</returns>
        ExplicitPermissionInfo CreateWeblinkWithMaxExpirationDate(ServerPath serverPath, WeblinkLevel level, string password);

        /// <summary>
        /// Sets the weblink password.
        /// </summary>
        /// <param name="weblinkId">The weblink id.</param>
        /// <param name="serverPath">The server path.</param>
        /// <param name="password">The password.</param>
        /// <returns>The <see cref="ExplicitPermissionInfo"/>.</returns>
        ExplicitPermissionInfo SetWeblinkPassword(string weblinkId, ServerPath serverPath, string password);

        /// <summary>
        /// Creates the weblink without expiration date, subject to the policy.
        /// </summary>
        /// <param name="serverPath">The server path for which the explicit permission should be applied.</param>
        /// <param name="level">The weblink level.</param>
        /// <param name="password">The optional password.</param>
        /// <returns>The <see cref="ExplicitPermissionInfo"/>.</returns>
        ExplicitPermissionInfo CreateWeblinkWithoutExpirationDate(ServerPath serverPath, WeblinkLevel level, string password);

        /// <summary>
        /// Gets the existing weblinks.
        /// </summary>
        /// <param name="serverPath">The server path.</param>
        /// <param name="level">The level.</param>
        /// <returns>The <see cref="List{ExplicitPermissionInfo}"/>.</returns>
        List<ExplicitPermissionInfo> GetExistingWeblinks(ServerPath serverPath, WeblinkLevel level);
    }
}
