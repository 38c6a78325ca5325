/*
 * Exposes an ADO.NET transaction through ITransactionAdapter, along with the connection it runs
 * on. DbRepository.GetContext reads that connection to run commands inside the transaction;
 * Commit, Rollback and Dispose pass straight through.
 */
using System;
using System.Data;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public class DbTransactionAdapter : ITransactionAdapter, IDisposable
	{
		#region Fields

		private readonly IDbTransaction transaction;

		#endregion

		#region Constructors

		public DbTransactionAdapter( IDbTransaction transaction )
		{
			Guard.NotNull( transaction, "transaction" );

			this.transaction = transaction;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Read from the transaction on every call instead of being stored.
		/// </summary>
		public IDbConnection Connection
		{
			get { return transaction.Connection; }
		}

		#endregion

		#region ITransactionAdapter

		public void Commit()
		{
			transaction.Commit();
		}

		public void Dispose()
		{
			transaction.Dispose();
		}

		public void Rollback()
		{
			transaction.Rollback();
		}

		#endregion
	}
}
