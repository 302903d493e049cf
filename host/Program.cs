// The start: does the engine host's part. Builds the scenes and prefabs in code, loads "menu" and runs the
// frame loop on typed commands read from a file (first argument) or standard input, one a line.
using System;
using System.Collections.Generic;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        Commands.Start(null);
        Commands.Frames(3);
        string line;
        while ((line = input.ReadLine()) != null)
            if (!Commands.Execute(line)) break;
        UnityEngine.PlayerPrefs.Save();
        return 0;
    }
}
