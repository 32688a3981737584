// Stand-in for SRDebugger (StompyRobot): SRDebug's service with its options registry kept in memory (no
// debug panel is drawn), the [Ignore] attribute that hides a member from the options, and the namespaces
// the files import. Option names and categories come from System.ComponentModel, not from here.
using System;
using System.Collections.Generic;
using SRDebugger.Services;
using UnityEngine;

public static class SRDebug
{
    static IDebugService s_Instance;

    static SRDebug() => EngineLoop.ResetHandlers += () => { s_Instance = null; IsInitialized = false; };

    public static bool IsInitialized { get; private set; }

    // The service is created on first use, as SRDebugger's service manager does.
    public static IDebugService Instance => s_Instance ??= new DebugService();

    public static void Init()
    {
        _ = Instance;
        IsInitialized = true;
    }
}

namespace SRDebugger
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
    public sealed class IgnoreAttribute : Attribute { }
}

namespace SRDebugger.Services
{
    public interface IDebugService
    {
        void AddOptionContainer(object container);
        void RemoveOptionContainer(object container);

        // Stand-in member: the registered containers, for tests.
        IReadOnlyList<object> OptionContainers { get; }
    }

    sealed class DebugService : IDebugService
    {
        readonly List<object> _containers = new List<object>();
        public IReadOnlyList<object> OptionContainers => _containers;

        public void AddOptionContainer(object container)
        {
            if (!_containers.Contains(container)) _containers.Add(container);
        }

        public void RemoveOptionContainer(object container) => _containers.Remove(container);
    }
}

namespace StompyRobot.SRDebugging.Internal { internal static class NamespaceAnchor { } }
namespace SRF.UI.Layout { internal static class NamespaceAnchor { } }
