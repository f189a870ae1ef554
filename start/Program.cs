using System;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "tat") { TatExample.Run(Console.WriteLine); return 0; }
        Console.WriteLine("usage: start tat   (the game's own start comes once the game compiles)");
        return 1;
    }
}
