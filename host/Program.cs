using System;
using System.IO;

// The start: builds the scene, then runs the commands typed on standard input or read from the file named as argument.
public static class Program
{
    public static int Main(string[] args)
    {
        GameScene.Build();
        var runner = new CommandRunner(Console.Out);
        var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        bool echo = args.Length > 0 || Console.IsInputRedirected;
        string line;
        while (!runner.Quitting && (line = input.ReadLine()) != null)
        {
            if (echo && line.Trim().Length > 0) Console.WriteLine("> " + line);
            try { runner.Run(line); }
            catch (ArgumentException e) { Console.WriteLine("error: " + e.Message); }
            catch (Exception e) { Console.WriteLine("error: " + e); }
        }
        if (!runner.Quitting) runner.Run("quit");
        return 0;
    }
}
