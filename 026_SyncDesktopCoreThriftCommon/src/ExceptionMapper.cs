/*
 * Translates exceptions between the Thrift-generated types in Gen and the application entity types
 * in both directions, so each side of the interprocess boundary sees its own exception family.
 * Reasons carried by authentication and create-mapping failures are converted through AutoMapper's
 * static Mapper, so those maps must be registered before either method runs.
 */
using AutoMapper;
using NotFoundException = Sync.Desktop.Core.Application.Entities.NotFoundException;
using CouldNotCreateMappingException = Sync.Desktop.Core.Application.Entities.CouldNotCreateMappingException;
using CouldNotRemoveMappingException = Sync.Desktop.Core.Application.Entities.CouldNotRemoveMappingException;
using CurrentUserInfoNotLoadedException = Sync.Desktop.Core.Application.Entities.CurrentUserInfoNotLoadedException;
using AuthenticationException = Sync.Desktop.Core.Application.Entities.AuthenticationException;
using OperationFailedException = Sync.Desktop.Core.Application.Entities.OperationFailedException;

namespace Sync.Desktop.Core.Thrift.Common {
    public static class ExceptionMapper {
        /// <summary>
        /// Returns normally when ex matches none of the Gen types, so the caller must rethrow the
        /// original itself. On a match the new exception replaces the original, which is not
        /// attached as an inner exception.
        /// </summary>
        public static void TryRethrowAsApplicationException(System.Exception ex) {
            if (ex is Gen.NotFoundException) throw new NotFoundException();
            if (ex is Gen.OperationFailedException) throw new OperationFailedException();
            if (ex is Gen.AuthenticationException) throw new AuthenticationException(Mapper.Map<Gen.LoginError, Sync.Desktop.Core.Application.Entities.LoginError>((ex as Gen.AuthenticationException).Reason));
            if (ex is Gen.CouldNotCreateMappingException) {
                var mappingException = ex as Gen.CouldNotCreateMappingException;
                throw new CouldNotCreateMappingException(Mapper.Map<Gen.CouldNotCreateMappingReason, Sync.Desktop.Core.Application.Entities.CouldNotCreateMappingReason>(mappingException.Reason), mappingException.LocalPath, mappingException.ServerPath);
            }
            // This Reason is passed as it is, with no AutoMapper conversion, unlike the other
            // reasons.
            if (ex is Gen.CouldNotRemoveMappingException) throw new CouldNotRemoveMappingException((ex as Gen.CouldNotRemoveMappingException).Reason);
            if (ex is Gen.CurrentUserInfoNotLoadedException) throw new CurrentUserInfoNotLoadedException();
        }

        /// <summary>
        /// Always throws. Each known application type becomes its Gen counterpart, and anything
        /// else, including unrelated runtime errors, ends up as a bare Gen.OperationFailedException
        /// with no message or details.
        /// </summary>
        public static void RethrowAsThriftException(System.Exception ex) {
            if (ex is Sync.Desktop.Core.Application.Entities.NotFoundException) throw new Gen.NotFoundException();
            if (ex is Sync.Desktop.Core.Application.Entities.AuthenticationException) throw new Gen.AuthenticationException{ Reason = Mapper.Map<Sync.Desktop.Core.Application.Entities.LoginError, Gen.LoginError>((ex as Sync.Desktop.Core.Application.Entities.AuthenticationException).Reason) };
            if (ex is Sync.Desktop.Core.Application.Entities.CouldNotRemoveMappingException) throw new Gen.CouldNotRemoveMappingException{ Reason = (ex as Sync.Desktop.Core.Application.Entities.CouldNotRemoveMappingException).Reason };
            if (ex is Sync.Desktop.Core.Application.Entities.CouldNotCreateMappingException) {
                var mappingException = (ex as Sync.Desktop.Core.Application.Entities.CouldNotCreateMappingException);
                throw new Gen.CouldNotCreateMappingException{ Reason = Mapper.Map<Sync.Desktop.Core.Application.Entities.CouldNotCreateMappingReason, Gen.CouldNotCreateMappingReason>(mappingException.Reason), LocalPath = mappingException.LocalPath, ServerPath = mappingException.ServerPath };
            }
            if (ex is Sync.Desktop.Core.Application.Entities.CurrentUserInfoNotLoadedException) throw new Gen.CurrentUserInfoNotLoadedException();
            
            // An application OperationFailedException has no case of its own and also arrives
            // here.
            throw new Gen.OperationFailedException();
        }
    }
}
