/*
 * Reads the lock held on one server path. A GET under the "lock" item type returns JSON, which is
 * deserialized into a lock DTO and rebuilt as a ServerFileLock.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Locks
{
    using System;
    using System.IO;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    public class GetLockInfoRequest : ItemRequest<ServerFileLock>
    {
        public GetLockInfoRequest(Uri baseUri, ServerPath serverPath)
            : base(baseUri, serverPath)
        {
        }

        public ServerFileLock Response { get; private set; }

        protected override string ItemTypeUriPart
        {
            get { return "lock"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override ServerFileLock ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            LockDto lockDto = JsonSerializationHelper.DeserializeFromStream<LockDto>(responseStream);

            // The path comes from the request, not the reply, so the returned lock is tied to the
            // path that was asked about; the locker and date come from the DTO.
            return new ServerFileLock(this.ItemServerPath, lockDto.LockerIdentity, lockDto.LockerDisplayName, lockDto.LockDate);
        }
    }
}
