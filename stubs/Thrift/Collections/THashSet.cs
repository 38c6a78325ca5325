// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
using System;
using System.Collections.Generic;

namespace Thrift.Collections
{
	[Serializable]
	public class THashSet<T> : HashSet<T>
	{
	}
}
