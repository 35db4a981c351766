using System;
using RaltaRio;

// Does a calling program's part: looks up one entry point of CRaltaRio by name, calls it and prints
// the number it returns.
public class Example
{
    public static void Main(string[] args)
    {
        if (args.Length < 3)
            Console.Error.WriteLine("Example.exe <PrintFile|PrintFile0|PrintFile3|PrintFileAsync> <file> <printer> [server]");
        else
            Console.WriteLine(typeof(CRaltaRio).GetMethod(args[0]).Invoke(null, new object[] { args[1], args[2], args.Length > 3 ? args[3] : null }));
    }
}
