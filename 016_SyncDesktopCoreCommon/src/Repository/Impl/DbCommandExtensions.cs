/*
 * Extension methods that add named parameters to any IDbCommand and set their values. Each returns
 * the command, so calls can be chained.
 */
using System;
using System.Data;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public static class DbCommandExtensions
	{
		#region Public methods

		public static IDbCommand AddParameter( this IDbCommand command, string name )
		{
			Guard.NotNull( command, "command" );
			Guard.NotNullOrEmpty( name, "name" );

			var parameter = command.CreateParameter();
			parameter.ParameterName = name;
			command.Parameters.Add( parameter );

			return command;
		}

		public static IDbCommand AddParameter( this IDbCommand command, string name, object value )
		{
			Guard.NotNull( command, "command" );
			Guard.NotNullOrEmpty( name, "name" );

			// The parameter is created first so that SetParameterValue can find it by name, and
			// the value goes through the same DateTime conversion as later updates.
			command.AddParameter( name );
			command.SetParameterValue( name, value );

			return command;
		}

		public static IDbCommand SetParameterValue( this IDbCommand command, string name, object value )
		{
			Guard.NotNull( command, "command" );
			Guard.NotNullOrEmpty( name, "name" );

			// The name must already have been added through AddParameter for this cast to find a
			// parameter.
			var parameter = (IDbDataParameter)command.Parameters[ name ];
			// A DateTime is stored as its Ticks count, a long, so a DateTime read back has to be
			// rebuilt from ticks. Any other value, null included, is passed through unchanged.
			var dateTime = value as DateTime?;
			if ( dateTime != null )
				parameter.Value = dateTime.Value.Ticks;
			else
				parameter.Value = value;

			return command;
		}

		#endregion
	}
}
