/*
 * Returns the help page address as a Uri.
 */
using System;

namespace Sync.Desktop.Core.Application
{
    public interface IHelpUrlManager
    {
        Uri GetHelpUrl();
    }
}
