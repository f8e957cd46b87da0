// Replacement for the maker's in-game console library (ZenleVia.Util.UniTerminal): the command attribute, flags and response delegate, written from the callers in src/.
using System;

namespace ZenleVia.Util.UniTerminal
{
    /// <summary>Options of a console command.</summary>
    [Flags]
    public enum CommandFlags
    {
        None = 0,
        /// <summary>Runs on the local instance only.</summary>
        Local = 1
    }

    /// <summary>Reports a command's result: success prints normally, failure as an error.</summary>
    public delegate void CommandResponseDelegate(string message, bool success);

    /// <summary>
    /// Marks a static or instance method (any visibility) as a console command. An optional first parameter of type
    /// <see cref="CommandResponseDelegate"/> receives the responder; the other parameters take the typed arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ConsoleCommandAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }
        /// <summary>Name of a static method <c>IEnumerable&lt;string&gt; F(int argIndex)</c> on the declaring type.</summary>
        public string AutoCompleteProvider { get; set; }
        public CommandFlags Flags { get; set; }

        public ConsoleCommandAttribute(string name, string description = "")
        {
            Name = name;
            Description = description;
        }
    }
}
