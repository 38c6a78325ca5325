/*
 * Dumps selected registry branches, recursively, into one UTF-8 text file in the report folder.
 * Each branch string is split into a hive and a subkey path, and GetHive resolves the hive.
 * ExportRecursive then writes every key with its values, depth-first, into an in-memory buffer,
 * which goes to disk only after all branches are done. A bad branch is logged and skipped, so the
 * other branches still appear.
 */
using System;
using System.Text;
using System.IO;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Microsoft.Win32;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	class RegistryInfoDiagnosticProvider : IDiagnosticProvider
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly IEnumerable<string> branchesToExport;
		private readonly string fileName;

		public RegistryInfoDiagnosticProvider(IEnumerable<string> branchesToExport, string fileName = "RegDump.txt")
		{
			Guard.NotNull(branchesToExport, "branchesToExport");
			Guard.NotNullOrEmpty(fileName, "fileName");

			this.fileName = fileName;
			this.branchesToExport = branchesToExport;
		}

		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");

			try
			{
				string path = Path.Combine(reportFolder, fileName);
				var resultStringBuilder = new StringBuilder();

				using (IndentedTextWriter textWriter = new IndentedTextWriter(new StringWriter(resultStringBuilder)))
				{
					foreach (string branch in branchesToExport)
					{
						try
						{
							// Splits at the first backslash only: HKEY_CURRENT_USER\Software\Foo
							// gives the hive HKEY_CURRENT_USER and the path Software\Foo. A branch
							// with no backslash throws on pathParts[1] and is skipped through the
							// catch below.
							string[] pathParts = branch.Split(new[] { '\\' }, 2);
							string hiveName = pathParts[0];
							string branchPartialPath = pathParts[1];

							using (RegistryKey hive = GetHive(hiveName))
							using (RegistryKey registryKey = hive.OpenSubKey(branchPartialPath))
							{
								if (null != registryKey)
									ExportRecursive(registryKey, textWriter);
								else
								{
									// A missing subkey is noted in the dump rather than failing
									// the branch.
									textWriter.WriteLine("! Cannot open '{0}'", branchPartialPath);
								}
							}
						}
						catch (Exception ex)
						{
							Logger.ErrorException(ex, "Failed to collect registry dump for '{0}'.", branch);
						}
					}
					textWriter.Flush();

					File.WriteAllText(path, resultStringBuilder.ToString(), Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to collect registry dump.");
			}
		}

		private static void ExportRecursive(RegistryKey registryKey, IndentedTextWriter textWriter)
		{
			textWriter.WriteLine("[{0}]", registryKey.Name);

			// GetValue(null) reads the key's default value, which is printed as (value)=.... The
			// loop below skips the empty name so that this value is not printed twice.
			if (registryKey.GetValue(null) != null)
			{
				textWriter.WriteLine("(value)={0}", registryKey.GetValue(null));
			}

			foreach (string name in registryKey.GetValueNames())
			{
				if (!string.IsNullOrEmpty(name))
					textWriter.WriteLine("{0}={1}", name, registryKey.GetValue(name));
			}

			foreach (string valueName in registryKey.GetSubKeyNames())
			{
				using (RegistryKey valueSubKey = registryKey.OpenSubKey(valueName))
				{
					if (null != valueSubKey)
						ExportRecursive(valueSubKey, textWriter);
					else
					{
						textWriter.WriteLine("! Cannot open '{0}'", valueName);
					}
				}
			}
		}

		private static RegistryKey GetHive(string hiveName)
		{
			// The match ignores case; any other hive, such as HKEY_USERS, throws, and that branch
			// is skipped.
			switch (hiveName.ToUpper())
			{
				case "HKEY_CURRENT_USER":
					return Registry.CurrentUser;
				case "HKEY_LOCAL_MACHINE":
					return Registry.LocalMachine;
				case "HKEY_CLASSES_ROOT":
					return Registry.ClassesRoot;
			}

			throw new ArgumentException("unknown hive");
		}
	}
}
