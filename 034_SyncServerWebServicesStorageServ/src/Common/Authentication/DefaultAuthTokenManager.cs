/*
 * Holds one current access token, along with the lifetime and renewability to ask for when getting
 * a new one. OnTokenObtained replaces the token. OnTokenRejected clears it only while the rejected
 * value is still current, so a late rejection from an older request cannot clear a newer token.
 * Every read and write of the token goes through one lock.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.Common.Authentication
{
    public class DefaultAuthTokenManager : IAuthTokenManager
    {
        private readonly TimeSpan tokenExpirationPeriod;
        private readonly bool createRenewableTokens;
        /// <summary>
        /// Serializes access to currentToken across threads.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Null before the first token arrives and after the current token is rejected.
        /// </summary>
        private string currentToken;

        public DefaultAuthTokenManager(TimeSpan tokenExpirationPeriod, bool createRenewableTokens = false)
        {
            this.tokenExpirationPeriod = tokenExpirationPeriod;
            this.createRenewableTokens = createRenewableTokens;
        }

        public virtual TimeSpan TokenExpirationPeriod
        {
            get { return tokenExpirationPeriod; }
        }

        public virtual bool CreateRenewableTokens
        {
            get { return createRenewableTokens; }
        }

        public virtual string CurrentToken
        {
            get
            {
                lock (locker)
                {
                    return currentToken;
                }
            }
        }

        public virtual void OnTokenObtained(string token)
        {
            // A null or empty token throws before the lock is taken.
            Guard.NotNullOrEmpty(token, "token");

            lock (locker)
            {
                currentToken = token;
            }
        }

        public virtual void OnTokenRejected(string token)
        {
            Guard.NotNullOrEmpty(token, "token");

            lock (locker)
            {
                // If another thread has already stored a newer token, the comparison fails and
                // that token is kept.
                if (token == currentToken)
                {
                    currentToken = null;
                }
            }
        }
    }
}
