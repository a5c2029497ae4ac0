using System;
using System.IO;

public static class Program
{
    /// <summary>
    /// Usage: [DATA_FOLDER]; commands are read from standard input, one a line.
    /// </summary>
    public static int Main(string[] args)
    {
        string dataPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SquatsScales");
        Host host = new Host(dataPath, Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null && host.Run(line))
        {
        }
        return 0;
    }
}
