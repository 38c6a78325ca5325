/*
 * Checks that Identity.Create turns text into a GuidIdentity or an EmailIdentity, that blank text
 * is rejected, and that identities work as equal dictionary keys.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.Identities;
using Xunit;

namespace Sync.Tests.Entities
{
    public class IdentityTests
    {
        [Fact]
        public void GuidTextGivesGuidIdentity()
        {
            var guid = Guid.NewGuid();

            // Uppercase GUID text is still recognized, and the result equals a GuidIdentity built
            // from the same Guid.
            var identity = Assert.IsType<GuidIdentity>(Identity.Create(guid.ToString().ToUpperInvariant()));

            Assert.Equal(guid, identity.GuidValue);
            Assert.Equal(new GuidIdentity(guid), identity);
        }

        [Fact]
        public void EmailGivesEmailIdentityEqualIgnoringCase()
        {
            var identity = Assert.IsType<EmailIdentity>(Identity.Create("Ann@Example.com"));

            // Equality ignores case, but ToString keeps the spelling given at creation.
            Assert.True(identity == Identity.Create("ann@example.com"));
            Assert.Equal("Ann@Example.com", identity.ToString());
        }

        [Theory]
        [InlineData("")]
        [InlineData("  ")]
        public void BlankTextIsRejected(string value)
        {
            // ThrowsAny also accepts types derived from ArgumentException, such as
            // ArgumentNullException.
            Assert.ThrowsAny<ArgumentException>(() => Identity.Create(value));
        }

        [Fact]
        public void IdentitiesOfDifferentKindsDifferAndKeyDictionaries()
        {
            var guid = new GuidIdentity(Guid.NewGuid());
            var byIdentity = new Dictionary<Identity, int> { { guid, 1 }, { new EmailIdentity("a@b.c"), 2 } };

            Assert.NotEqual<Identity>(guid, new EmailIdentity("a@b.c"));
            // The GUID's text is parsed back into an equal identity with an equal hash, so the
            // dictionary finds the entry added under the original.
            Assert.Equal(1, byIdentity[Identity.Create(guid.Value)]);
        }
    }
}
