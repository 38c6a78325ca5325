/*
 * Cross-process flag whose state is the existence of a named kernel event. Set creates the event
 * and keeps the handle open, IsSet checks whether the event can be opened, and Remove closes the
 * handle. The event is never signalled; only its presence matters.
 */
namespace Sync.Desktop.Core.Common.Interprocess
{
    using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;

    using Sync.Common.Contracts;

    public class IpcFlag
    {
        private readonly string name;

        private EventWaitHandle innerEvent;

        public IpcFlag(string name)
        {
            Guard.NotNullOrEmpty(name, "name");

            this.name = name;
        }

        public bool IsSet()
        {
            try
            {
                // Opens with Synchronize rights only. Any failure, whether the event is missing or
                // access is denied, reads as not set.
                using (EventWaitHandle.OpenExisting(this.name, EventWaitHandleRights.Synchronize))
                {
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Set()
        {
            bool createdNew;
            var security = new EventWaitHandleSecurity();

            var currentIdentity = WindowsIdentity.GetCurrent();
            // Only the creating user and the built-in Administrators group get access to the
            // event.
            security.AddAccessRule(new EventWaitHandleAccessRule(currentIdentity.User, EventWaitHandleRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow));

            this.innerEvent = new EventWaitHandle(false, EventResetMode.ManualReset, this.name, out createdNew, security);
            // If the name already exists, the handle just opened is closed and an exception
            // reports the conflict.
            if (!createdNew)
            {
                this.innerEvent.Close();
                throw new InvalidOperationException(string.Format("Event {0} already exists", this.name));
            }
        }

        public void Remove()
        {
            if (this.innerEvent != null)
            {
                this.innerEvent.Close();
            }
        }
    }
}
