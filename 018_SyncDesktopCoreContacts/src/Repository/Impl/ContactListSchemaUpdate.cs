/*
 * Base class for one schema migration step. Initialize stores the database context. Execute checks
 * that the context was set, throws InvalidOperationException if it was not, and then runs the
 * subclass's DoExecute against Context.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Contacts.Repository.Impl
{
    public abstract class ContactListSchemaUpdate
    {
        protected DbContext Context { get; private set; }

        public void Initialize(DbContext context)
        {
            Guard.NotNull(context, "context");

            Context = context;
        }

        public void Execute()
        {
            EnsureInitialized();

            DoExecute();
        }

        protected abstract void DoExecute();

        private void EnsureInitialized()
        {
            if (Context == null)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
