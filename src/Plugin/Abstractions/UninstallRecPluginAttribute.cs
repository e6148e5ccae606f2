using System;

namespace UninstallRec.Plugin.Abstractions
{
    /// <summary>
    /// Names a plugin class, so that one assembly can hold several plugins chosen by code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class UninstallRecPluginAttribute : Attribute
    {
        public UninstallRecPluginAttribute(string pluginCode)
        {
            PluginCode = pluginCode;
        }

        public string PluginCode { get; }
    }
}
