/*
 * Declares the type the C# compiler requires before it accepts init-only setters and records on
 * runtimes that lack it.
 */
namespace System.Runtime.CompilerServices
{
    public class IsExternalInit
    {
    }
}
