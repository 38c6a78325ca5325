/*
 * Holds the outcome of a mapping check: either success with no error, or failure that carries the
 * exception describing the reason.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;

    using Sync.Common.Contracts;

    public class MappingValidationResult
    {
        #region Constructors and Destructors

        /// <summary>
        /// The guard makes sure every failed result carries a non-null error.
        /// </summary>
        public MappingValidationResult(Exception validationError)
        {
            Guard.NotNull(validationError, "validationError");

            this.ValidationError = validationError;
            this.IsSuccessful = false;
        }

        private MappingValidationResult()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each read builds a new instance, so test IsSuccessful rather than comparing results by
        /// reference.
        /// </summary>
        public static MappingValidationResult Successful
        {
            get
            {
                return new MappingValidationResult { IsSuccessful = true };
            }
        }

        public bool IsSuccessful { get; private set; }

        public Exception ValidationError { get; private set; }

        #endregion
    }
}
