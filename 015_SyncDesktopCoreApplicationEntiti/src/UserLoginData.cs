/*
 * Holds a private copy of login URIs and exposes it only as a read-only view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application.Entities
{
    public class UserLoginData
    {
        private readonly List<Uri> uris;

        public UserLoginData(IEnumerable<Uri> uris)
        {
            Guard.NotNull(uris, "uris");

            // Because the list is a copy, later changes to the caller's sequence do not show here.
            this.uris = new List<Uri>(uris);
        }

        public ReadOnlyCollection<Uri> UnifiedLoginUris
        {
            get
            {
                return uris.AsReadOnly();
            }
        }
    }
}
