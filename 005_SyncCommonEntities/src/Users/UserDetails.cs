/*
 * Nullable per-user markers for whether web app intros were shown and which feature revision was
 * last shown; the full constructor is private, so set values go through the nested Builder.
 */
using Sync.Common.Contracts;

namespace Sync.Common.Entities.Users
{
    public class UserDetails
    {
        /// <summary>
        /// Gives an instance with all three values null; this and Builder.Build are the only ways
        /// to create one.
        /// </summary>
        public UserDetails()
        {
        }

        private UserDetails(bool? webAppTourShown, bool? webAppOfficeOnlineIntroShown, int? webAppHotFeaturesRevisionShown)
        {
            WebAppTourShown = webAppTourShown;
            WebAppOfficeOnlineIntroShown = webAppOfficeOnlineIntroShown;
            WebAppHotFeaturesRevisionShown = webAppHotFeaturesRevisionShown;
        }

        public bool? WebAppTourShown { get; private set; }

        public bool? WebAppOfficeOnlineIntroShown { get; private set; }

        /// <summary>
        /// Unlike the other two properties, this one has a public setter, so it can change after
        /// construction without a Builder.
        /// </summary>
        public int? WebAppHotFeaturesRevisionShown { get; set; }


        public static Builder GetBuilder()
        {
            return new Builder();
        }

        /// <summary>
        /// Copies the current values into a new builder; the original keeps its values unless this
        /// revision property is set directly.
        /// </summary>
        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        #region Builder

        public class Builder
        {
            private bool? webAppTourShown;
            private bool? webAppOfficeOnlineIntroShown;
            private int? webAppHotFeaturesRevisionShown;

            public Builder()
            {
            }

            /// <summary>
            /// Copies every property; the assignment order does not matter because each goes to its
            /// own field.
            /// </summary>
            public Builder(UserDetails userDetails)
            {
                Guard.NotNull(userDetails, "userDetails");
                webAppTourShown = userDetails.WebAppTourShown;
                webAppHotFeaturesRevisionShown = userDetails.WebAppHotFeaturesRevisionShown;
                webAppOfficeOnlineIntroShown = userDetails.WebAppOfficeOnlineIntroShown;
            }

            /// <summary>
            /// Each With method mutates this builder and returns it so calls chain; passing null
            /// clears that value.
            /// </summary>
            public Builder WithWebAppTourShown(bool? webAppTourShown)
            {
                this.webAppTourShown = webAppTourShown;
                return this;
            }   

            public Builder WithWebAppOfficeOnlineIntroShown(bool? webAppOfficeOnlineIntroShown)
            {
                this.webAppOfficeOnlineIntroShown = webAppOfficeOnlineIntroShown;
                return this;
            }

            public Builder WithWebAppHotFeaturesRevisionShown(int? webAppHotFeaturesRevisionShown)
            {
                this.webAppHotFeaturesRevisionShown = webAppHotFeaturesRevisionShown;
                return this;
            }

            /// <summary>
            /// Creates a new instance through the private constructor on every call, leaving the
            /// builder reusable.
            /// </summary>
            public UserDetails Build()
            {
                return new UserDetails(webAppTourShown, webAppOfficeOnlineIntroShown, webAppHotFeaturesRevisionShown);
            }
        }

        #endregion
    }
}
