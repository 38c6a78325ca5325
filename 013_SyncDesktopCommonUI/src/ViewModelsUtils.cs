/*
 * Returns the member that a lambda such as x => x.Name reads, unwrapping a Convert node first; any
 * other body shape throws InvalidCastException.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Sync.Desktop.Common.UI
{
	public static class ViewModelsUtils
	{
		public static MemberInfo GetMemberInfo(Expression expression)
		{
			var lambda = (LambdaExpression)expression;
			return lambda.Body is UnaryExpression ? 
				  ((MemberExpression)((UnaryExpression)lambda.Body).Operand).Member 
				: ((MemberExpression)lambda.Body).Member;
		}
	}
}
