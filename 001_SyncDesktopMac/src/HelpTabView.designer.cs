using System.CodeDom.Compiler;

using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Sync.Desktop.Mac
{
    public partial class HelpTabView
    {
       
    }
}
