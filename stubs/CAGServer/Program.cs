// Plain stand-in for the companion server that RestoreData_WPF starts after a restore.
// It only shows the folder it was started in and stays up until Enter is pressed.
using System;

namespace CAGServer
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine($"CAGServer started in {Environment.CurrentDirectory}");
            Console.ReadLine();
        }
    }
}
