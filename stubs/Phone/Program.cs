// Stand-in for the phone: starts the app and reads typed touches from standard input.
namespace Lantavik.Phone
{
    public static class Program
    {
        public static void Main()
        {
            System.Console.OutputEncoding = System.Text.Encoding.UTF8;
            new Device().Run();
        }
    }
}
