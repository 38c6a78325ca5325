namespace Sync.Common.Utils.Config
{
    using System;

    /// <summary>
    ///     Reads values from the application settings of the configuration file.
    /// </summary>
    public interface IConfigReader
    {
        string ReadString(string name, bool isRequired = true);

        Uri ReadUri(string name, bool isRequired = true);

        Guid ReadGuid(string name, bool isRequired = true);

        bool ReadBool(string name, bool isRequired = true);

        int ReadInt(string name, bool isRequired = true);
    }
}
