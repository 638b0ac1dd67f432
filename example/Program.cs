// The start: loads "StartGame", then runs one command a line from standard input and prints the
// screen after each. End of input ends it.
using System;

public static class Program
{
    public static void Main()
    {
        Console.WriteLine(Scenes.Start());
        string command;
        while ((command = Console.ReadLine()) != null)
        {
            Console.WriteLine(Scenes.Run(command));
        }
    }
}
