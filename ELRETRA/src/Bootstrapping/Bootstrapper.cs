/*
 * Provides an internal static Initialize method whose body is empty, so a call to it returns
 * without doing anything.
 */
namespace Bootstrapping
{
    using System.Resources;
    using AssemblyResolving;

    internal class Bootstrapper
    {
        internal static void Initialize() 
        { 
        }
    }
}
