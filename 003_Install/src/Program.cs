/*
 * Provides an empty Main, so running this executable directly does nothing.
 */
using System.Configuration.Install;

namespace Install
{
    class Program
    {
        static void Main()
        {
        }
    }
}
