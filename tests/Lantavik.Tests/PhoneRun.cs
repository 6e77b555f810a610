using System;
using System.IO;
using Lantavik.Phone;

namespace Lantavik.Tests
{
    /// <summary>Runs the app on the phone stand-in with typed touches and gives what it printed.</summary>
    internal static class PhoneRun
    {
        internal static string Touches(params string[] lines)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            Console.SetOut(output);
            try
            {
                new Device().Run();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }
    }
}
