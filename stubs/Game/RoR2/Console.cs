// Stand-in for the game's developer console: the command catalog, [ConCommand] registration and command arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace RoR2
{
    [Flags] public enum ConVarFlags { None = 0, ExecuteOnServer = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName;
        public ConVarFlags flags;
        public string helpText = "";
    }

    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public NetworkUser sender;
        public string commandName;
        public int Count => userArgs?.Count ?? 0;
        public string this[int i] => userArgs[i];
        public float GetArgFloat(int index)
        {
            if (index < Count && float.TryParse(userArgs[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) return f;
            throw new ArgumentException($"Argument {index} is not a number.");
        }
    }

    public class Console : MonoBehaviour
    {
        public delegate void ConCommandDelegate(ConCommandArgs args);

        private class ConCommand
        {
            public ConVarFlags flags;
            public ConCommandDelegate action;
            public string helpText;
        }

        public static Console instance { get; private set; }
        private static readonly Dictionary<string, ConCommand> sharedCatalog = new Dictionary<string, ConCommand>();
        private readonly Dictionary<string, ConCommand> concommandCatalog = sharedCatalog;

        private void Awake() => instance = this;
        private void OnDestroy() { if (instance == this) instance = null; }

        public void SubmitCmd(NetworkUser sender, string cmd)
        {
            // Splits on spaces only and runs the command at once whatever its flags; the game also
            // honours quoted arguments and forwards ExecuteOnServer commands from clients to the
            // server.
            var parts = new List<string>(cmd.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (parts.Count == 0) return;
            string name = parts[0].ToLowerInvariant();
            parts.RemoveAt(0);
            if (!concommandCatalog.TryGetValue(name, out var c)) { StandIn.Events.Log("console", "unknown command " + name); return; }
            StandIn.Events.Log("console", cmd);
            c.action?.Invoke(new ConCommandArgs { userArgs = parts, sender = sender, commandName = name });
        }
    }
}
