/*
 * Command-line run of NewMath: it loads a JSON settings file, passes the seven numeric arguments
 * to NewFiguresStart, and prints the resulting point and offset to two decimals.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;

namespace LorraLor
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Eight arguments are needed, the settings path and seven numbers; with fewer it
            // prints usage and exits with 1.
            if (args.Length < 8)
            {
                Console.Error.WriteLine("usage: LorraLor.Example <settings.json> <a> <b> <c> <d> <temp> <inch> <subType>");
                return 1;
            }
            NewMath math = new NewMath();
            math.SetSetting(JObject.Parse(File.ReadAllText(args[0])));
            // The temperature is parsed with the invariant culture, so a dot decimal works under
            // any locale.
            math.NewFiguresStart(int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]),
                double.Parse(args[5], CultureInfo.InvariantCulture), int.Parse(args[6]), int.Parse(args[7]));
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "convert_point: ({0:F2}, {1:F2})", math.convert_point.x, math.convert_point.y));
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "convert_offset: ({0:F2}, {1:F2})", math.convert_offset.x, math.convert_offset.y));
            return 0;
        }
    }
}
