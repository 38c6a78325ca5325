/*
 * Holds three string lists for a policy rule (file extensions, path masks and schedule entries),
 * made by the constructor, a single-list factory method or the nested builder. Every route ends in
 * the constructor, which copies each input into an array so that later changes to the source
 * sequences do not reach the rule.
 */
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Contracts;

namespace Sync.Common.Entities.Policies.Rules
{
	public sealed class SchedulePolicyRule : PolicyRule
	{
		public SchedulePolicyRule( IEnumerable< string > extensions, IEnumerable< string > filters, IEnumerable< string > schedule )
		{
			Guard.NotNull( extensions, "extensions" );
			Guard.NotNull( filters, "filters" );
			Guard.NotNull( schedule, "schedule" );

			// ToArray takes a snapshot of each sequence in its original order, with duplicates
			// kept, so a caller's array or a builder's list can change afterwards without altering
			// this rule.
			Filters = filters.ToArray();
			Extensions = extensions.ToArray();
			Schedule = schedule.ToArray();
		}

		public IEnumerable< string > Extensions { get; }
		public IEnumerable< string > Filters { get; }
		public IEnumerable< string > Schedule { get; }

		public static SchedulePolicyRuleBuilder CreateBuilder()
		{
			return new SchedulePolicyRuleBuilder();
		}

		public static SchedulePolicyRule NoFilters()
		{
			// With all three lists empty, ToString gives "Extensions: , Filters: , Schedule: ".
			return new SchedulePolicyRule( Enumerable.Empty< string >(), Enumerable.Empty< string >(), Enumerable.Empty< string >() );
		}

		public static SchedulePolicyRule WithFilterByExtensions( params string[] extensions )
		{
			Guard.NotNull( extensions, "extensions" );
			return new SchedulePolicyRule( extensions, Enumerable.Empty< string >(), Enumerable.Empty< string >() );
		}

		public static SchedulePolicyRule WithFilterByPathMasks( params string[] filters )
		{
			Guard.NotNull( filters, "filters" );

			return new SchedulePolicyRule(
				Enumerable.Empty< string >(),
				filters,
				Enumerable.Empty< string >() );
		}

		public override string ToString()
		{
			return string.Format(
				"Extensions: {0}, Filters: {1}, Schedule: {2}",
				string.Join( ", ", Extensions ),
				string.Join( ", ", Filters ),
				string.Join( ", ", Schedule ) );
		}

		public sealed class SchedulePolicyRuleBuilder
		{
			/// <summary>
			/// These lists grow with each chained call and are never cleared, so values from
			/// repeated calls accumulate.
			/// </summary>
			private readonly List< string > extensions = new List< string >();
			private readonly List< string > filters = new List< string >();
			private readonly List< string > schedules = new List< string >();

			/// <summary>
			/// Because the constructor is internal, code outside the assembly gets a builder only
			/// through CreateBuilder.
			/// </summary>
			internal SchedulePolicyRuleBuilder()
			{
			}

			public SchedulePolicyRuleBuilder WithFiltersByExtensions( params string[] extensions )
			{
				Guard.NotNull( extensions, "extensions" );

				this.extensions.AddRange( extensions );

				return this;
			}

			public SchedulePolicyRuleBuilder WithFiltersByPathMasks( params string[] filters )
			{
				Guard.NotNull( filters, "filters" );

				this.filters.AddRange( filters );

				return this;
			}

			public SchedulePolicyRuleBuilder WithSchedules( params string[] schedules )
			{
				Guard.NotNull( schedules, "schedules" );

				this.schedules.AddRange( schedules );

				return this;
			}

			/// <summary>
			/// Each call returns a new rule holding everything added so far, and later additions to
			/// this builder do not affect rules it has already built.
			/// </summary>
			public SchedulePolicyRule Build()
			{
				return new SchedulePolicyRule(
					extensions,
					filters,
					schedules );
			}
		}
	}
}
