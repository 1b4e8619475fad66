/*
 * Parses six command-line arguments, passes them to Thumbnail.MakeThumbnail, prints the outcome
 * and returns exit code 0 on a save or 1 on a wrong argument count or failed save.
 */
using System;
using GPic;

namespace ThumbnailExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.WriteLine("usage: ThumbnailExample <source> <savePath> <level> <width> <height> <isScaled>");
                return 1;
            }
            // Malformed numbers or booleans make int.Parse or bool.Parse throw here, before
            // MakeThumbnail runs.
            bool saved = Thumbnail.MakeThumbnail(args[0], args[1], int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]), bool.Parse(args[5]));
            Console.WriteLine(saved ? "saved the thumbnail to " + args[1] : "could not save the thumbnail to " + args[1]);
            return saved ? 0 : 1;
        }
    }
}
