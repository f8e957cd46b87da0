// Replacement for the maker's in-game console library (ZenleVia.Util.UniTerminal): the console itself, written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace ZenleVia.Util.UniTerminal
{
    /// <summary>
    /// The in-game console. Commands are the [ConsoleCommand] methods of every loaded assembly that references this
    /// library; instance commands run on every live object of the declaring type. Output goes through Debug.Log
    /// (success) and Debug.LogError (failure).
    /// </summary>
    public static class UniTerminal
    {
        private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        private static List<(ConsoleCommandAttribute Attribute, MethodInfo Method)> commands;

        /// <summary>Raised with true when the console opens and false when it closes.</summary>
        public static event Action<bool> OnConsoleToggled;

        public static bool IsOpen { get; private set; }

        public static void Open() => Toggle(true);

        public static void Close() => Toggle(false);

        /// <summary>
        /// Runs one line: a command name and its arguments (double quotes group words). A line ending in a tab
        /// instead prints the completions of what is being typed, on one line.
        /// </summary>
        public static void Execute(string line)
        {
            try
            {
                if (line.EndsWith('\t'))
                {
                    Debug.Log(string.Join(" ", Complete(line.TrimEnd('\t'))));
                    return;
                }
                List<string> tokens = Tokenize(line);
                if (tokens.Count == 0) return;
                var command = Find(tokens[0]);
                if (command.Method == null)
                {
                    Debug.LogError($"Unknown command: {tokens[0]}");
                    return;
                }
                object[] args = BuildArguments(command.Method, tokens);
                if (args == null) return;
                foreach (object target in Targets(command.Method))
                {
                    Invoke(command.Method, target, args);
                }
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        /// <summary>
        /// Completions for a partly typed line: command names while the name is typed, then the values that the
        /// command's AutoCompleteProvider gives for the argument being typed, filtered by its prefix.
        /// </summary>
        public static IEnumerable<string> Complete(string line)
        {
            List<string> tokens = Tokenize(line);
            bool newToken = line.Length == 0 || char.IsWhiteSpace(line[^1]);
            if (tokens.Count == 0 || (tokens.Count == 1 && !newToken))
            {
                string prefix = tokens.Count == 0 ? "" : tokens[0];
                return Commands.Select(c => c.Attribute.Name).Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).OrderBy(n => n).ToList();
            }
            var command = Find(tokens[0]);
            string provider = command.Attribute?.AutoCompleteProvider;
            if (string.IsNullOrEmpty(provider)) return Array.Empty<string>();
            int argIndex = newToken ? tokens.Count - 1 : tokens.Count - 2;
            string argPrefix = newToken ? "" : tokens[^1];
            MethodInfo method = command.Method.DeclaringType.GetMethod(provider, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            var values = (IEnumerable<string>)method.Invoke(null, new object[] { argIndex });
            return values.Where(v => v != null && v.StartsWith(argPrefix, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static void Toggle(bool open)
        {
            if (IsOpen == open) return;
            IsOpen = open;
            OnConsoleToggled?.Invoke(open);
        }

        private static List<(ConsoleCommandAttribute Attribute, MethodInfo Method)> Commands => commands ??= Discover();

        private static List<(ConsoleCommandAttribute, MethodInfo)> Discover()
        {
            Assembly self = typeof(UniTerminal).Assembly;
            string selfName = self.GetName().Name;
            var found = new List<(ConsoleCommandAttribute, MethodInfo)>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != self && !assembly.GetReferencedAssemblies().Any(a => a.Name == selfName)) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(AnyMember))
                    {
                        var attribute = method.GetCustomAttribute<ConsoleCommandAttribute>();
                        if (attribute != null) found.Add((attribute, method));
                    }
                }
            }
            return found;
        }

        private static (ConsoleCommandAttribute Attribute, MethodInfo Method) Find(string name) =>
            Commands.FirstOrDefault(c => string.Equals(c.Attribute.Name, name, StringComparison.OrdinalIgnoreCase));

        private static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) tokens.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(c);
                    any = true;
                }
            }
            if (any) tokens.Add(current.ToString());
            return tokens;
        }

        /// <summary>The invocation arguments, or null (after printing why) when an argument is missing.</summary>
        private static object[] BuildArguments(MethodInfo method, List<string> tokens)
        {
            ParameterInfo[] parameters = method.GetParameters();
            var args = new object[parameters.Length];
            int next = 1;
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (type == typeof(CommandResponseDelegate))
                {
                    args[i] = new CommandResponseDelegate(Respond);
                }
                else if (next < tokens.Count)
                {
                    string token = tokens[next++];
                    args[i] = type.IsEnum ? Enum.Parse(type, token, true) : Convert.ChangeType(token, type, CultureInfo.InvariantCulture);
                }
                else if (parameters[i].HasDefaultValue)
                {
                    args[i] = parameters[i].DefaultValue;
                }
                else
                {
                    string usage = string.Join(" ", parameters.Where(p => p.ParameterType != typeof(CommandResponseDelegate)).Select(p => $"<{p.Name}>"));
                    Debug.LogError($"Missing argument '{parameters[i].Name}'. Usage: {tokens[0]} {usage}");
                    return null;
                }
            }
            return args;
        }

        /// <summary>null for a static command, else every live object of the declaring type.</summary>
        private static IEnumerable<object> Targets(MethodInfo method)
        {
            if (method.IsStatic) return new object[] { null };
            MethodInfo find = typeof(UnityEngine.Object).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.Name == nameof(UnityEngine.Object.FindObjectsByType) && m.IsGenericMethodDefinition && m.GetParameters().Length == 1)
                .MakeGenericMethod(method.DeclaringType);
            var objects = ((Array)find.Invoke(null, new object[] { FindObjectsSortMode.None })).Cast<object>().ToList();
            if (objects.Count == 0) Debug.LogError($"No active {method.DeclaringType.Name} to run the command on.");
            return objects;
        }

        private static void Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        private static void Report(Exception e)
        {
            if (e is TargetInvocationException { InnerException: not null } t) e = t.InnerException;
            Debug.LogError($"{e.GetType().Name}: {e.Message}");
        }

        private static void Respond(string message, bool success)
        {
            if (success) Debug.Log(message);
            else Debug.LogError(message);
        }
    }
}
