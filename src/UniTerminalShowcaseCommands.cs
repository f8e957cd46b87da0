/*
 * Two demonstration terminal commands: one reports an error message through the response callback,
 * and the other throws an exception.
 */
using ZenleVia.Util.UniTerminal;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class UniTerminalShowcaseCommands : MonoBehaviour
    {
        [ConsoleCommand("error", "Prints an error")]
        private static void ErrorCommand(CommandResponseDelegate response)
        {
            response("This is an command error.", false);
        }


        [ConsoleCommand("exception", "Throws an exception")]
        private static void ExceptionCommand()
        {
            throw new System.InvalidOperationException("THIS COMMAND IS INVALID");
        }
    }
}
