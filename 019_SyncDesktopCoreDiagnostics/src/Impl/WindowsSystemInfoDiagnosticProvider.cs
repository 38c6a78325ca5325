/*
 * Queries a fixed list of WMI classes and writes every property of every returned object into
 * fileName in the report folder. The output is built in memory. Each object starts with its class
 * name, its properties follow one indent deeper, and each class ends with a blank line. A class
 * that fails writes its exception into the report and the next class still runs; only a failure
 * outside that loop, such as writing the file, is logged instead.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	class WindowsSystemInfoDiagnosticProvider : IDiagnosticProvider
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly string fileName;

	    public WindowsSystemInfoDiagnosticProvider(string fileName = "SystemInfo.txt")
		{
			Guard.NotNullOrEmpty(fileName, "fileName");

			this.fileName = fileName;
		}

		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");

			try
			{
				var resultStringBuilder = new StringBuilder();
				using (var textWriter = new IndentedTextWriter(new StringWriter(resultStringBuilder)))
				{
					var classes = new List<string> { "Win32_OperatingSystem", "Win32_Processor", "Win32_LogicalDisk", "Win32_NetworkAdapterConfiguration", "Win32_SystemEnclosure"};

					classes.Add("Win32_Process");
					foreach (string wmiClass in classes)
					{
						try
						{
							using (var searcher = new System.Management.ManagementObjectSearcher("Select * from " + wmiClass))
							using (var results = searcher.Get())
							foreach (System.Management.ManagementBaseObject ob in results)
							{
								textWriter.WriteLine(wmiClass);
								textWriter.Indent++;

								foreach (System.Management.PropertyData data in ob.Properties)
								{
									object value = data.Value;
									string stringRepresentation = "<null>";

									// Strings are enumerable too, so they are excluded here.
									// Arrays are joined with " , " after dropping nulls: {"a",
									// null, "b"} gives a , b. A null value stays <null>.
									if (value is System.Collections.IEnumerable && !(value is string))
									{
										// Is array
										stringRepresentation = String.Join(" , ", ((System.Collections.IEnumerable)value).OfType<object>().Where(v => v != null).Select(v => v.ToString()));
									}
									else if (value != null)
									{
										stringRepresentation = value.ToString();
									}

									textWriter.WriteLine("{0} : {1}", data.Name, stringRepresentation);
								}
								textWriter.Indent--;
							}
						}
						catch (Exception ex)
						{
							textWriter.WriteLine("Failed to get {0}. Exception: {1}", wmiClass, ex);
						}
						textWriter.WriteLine();
					}
				}

				// The StringBuilder keeps its text after the writers are disposed, so it is read
				// here, outside the using.
				File.WriteAllText(Path.Combine(reportFolder, fileName), resultStringBuilder.ToString());
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to collect system info");
			}
		}
	}
}
