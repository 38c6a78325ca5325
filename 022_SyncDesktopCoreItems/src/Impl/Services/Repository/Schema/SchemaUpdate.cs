namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    using System;
    using Sync.Common.Contracts;
    using Sync.Desktop.Core.Common.Repository.Impl;
    using Sync.Desktop.Core.Configuration;

    public abstract class SchemaUpdate
    {
        protected DbContext Context { get; private set; }

        protected IConfigurationManager ConfigurationManager { get; private set; }

        protected string DataFolderPath { get; private set; }

        /// <summary>
        /// Stores all three dependencies together, so a later Execute sees either all of them or,
        /// if Initialize was never called, a null Context.
        /// </summary>
        public void Initialize(DbContext context, IConfigurationManager configurationManager, string dataFolderPath)
        {
            Guard.NotNull(context, "context");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(dataFolderPath, "dataFolderPath");

            this.Context = context;
            this.ConfigurationManager = configurationManager;
            this.DataFolderPath = dataFolderPath;
        }

        public void Execute()
        {
            // Only Context is checked, because Initialize is the one place that sets it, together
            // with the other two properties.
            this.EnsureInitialized();
            this.DoExecute();
        }

        /// <summary>
        /// Has no WHERE clause, so ServerRevision becomes NULL on every row of Items.
        /// </summary>
        protected void ResetServerRevisions()
        {
            using (var command = this.Context.GetCommand())
            {
                command.CommandText = "UPDATE Items SET ServerRevision = NULL";
                command.ExecuteNonQuery();
            }
        }

        protected void SetSchemaNonWritable()
        {
            using (var command = this.Context.GetCommand())
            {
                command.CommandText = "PRAGMA writable_schema=0";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets writable_schema to 1, which lets later statements on this connection edit the
        /// schema table directly until SetSchemaNonWritable runs.
        /// </summary>
        protected void SetSchemaWritable()
        {
            using (var command = this.Context.GetCommand())
            {
                command.CommandText = "PRAGMA writable_schema=1";
                command.ExecuteNonQuery();
            }
        }

        protected abstract void DoExecute();

        private void EnsureInitialized()
        {
            if (this.Context == null)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
