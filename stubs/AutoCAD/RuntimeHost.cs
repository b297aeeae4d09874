// Plain stand-in for AutoCAD's API (AutoCAD is not here): the runtime's host side.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string _GlobalName)
        {
            GlobalName = _GlobalName;
        }

        public string GlobalName { get; private set; }
    }

    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    /// <summary>
    /// ProductLcid starts at 1031 here whatever language is installed, unlike AutoCAD, which
    /// reports its own product's.
    /// </summary>
    public sealed class DynamicLinker
    {
        internal DynamicLinker()
        {
        }

        /// <summary>Sprache des Produkts, 1031: Deutsch</summary>
        public int ProductLcid { get; internal set; } = 1031;
    }
}
