using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

        /// <summary>
        /// Runs the phone program as a new phone (its own isolated storage), with the deals server
        /// as its proxy; it first picks 北京 and answers the location prompt.
        /// </summary>
        internal static string NewPhone(string position, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Phone.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
            };
            start.Environment["XDG_DATA_HOME"] = Directory.CreateTempSubdirectory("lantavik-phone-").FullName;
            start.Environment["http_proxy"] = "http://127.0.0.1:" + Setup.Server.Port;
            start.Environment["LANTAVIK_POSITION"] = position;
            using (Process phone = Process.Start(start))
            {
                var input = new StreamWriter(phone.StandardInput.BaseStream, new System.Text.UTF8Encoding(false));
                input.Write(string.Join("\n", new[] { "tap ItemList 1", position == null ? "cancel" : "ok" }.Concat(lines)) + "\n");
                input.Close();
                var error = phone.StandardError.ReadToEndAsync();
                string output = phone.StandardOutput.ReadToEnd();
                phone.WaitForExit();
                return output + error.Result;
            }
        }

        /// <summary>What the phone printed after this touch, up to the next one.</summary>
        internal static string After(string output, string touch, int nth = 1)
        {
            int at = -1;
            for (int i = 0; i < nth; i++) at = output.IndexOf("> " + touch + "\n", at + 1, StringComparison.Ordinal);
            if (at < 0) throw new InvalidOperationException("no touch " + touch + " in\n" + output);
            int end = output.IndexOf("\n> ", at + 2, StringComparison.Ordinal);
            return end < 0 ? output.Substring(at) : output.Substring(at, end - at);
        }
    }
}
