// Stand-in for the external Pre-Integrated Volume Renderer (volume.exe), a native Windows program that
// VolumeRendererWrapper (012 Visualization) starts and that is not to be had. Started as the wrapper starts
// the real one: in the renderer's directory, with the arguments "<target>.dat [<target>.table] [more]".
// It reads what the wrapper wrote (the .dat descriptor, the .raw volume it names, the 256-line .table)
// and prints what it would render; it draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

static class VolumeRenderer
{
    static int Main(string[] args)
    {
        try
        {
            if (args.Length == 0)
                throw new ArgumentException("usage: volume <file>.dat [<file>.table] [arguments]");
            Dictionary<string, string> dat = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    dat[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string[] res = dat["Resolution"].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            long count = long.Parse(res[0]) * long.Parse(res[1]) * long.Parse(res[2]);
            int bytes = dat["Format"] == "BYTE" ? 1 : dat["Format"] == "USHORT" ? 2 : 0;
            if (bytes == 0)
                throw new FormatException("Unknown Format " + dat["Format"]);
            byte[] raw = File.ReadAllBytes(dat["ObjectFileName"]);
            if (raw.Length != count * bytes)
                throw new FormatException(dat["ObjectFileName"] + " holds " + raw.Length + " bytes, Resolution and Format ask for " + count * bytes);
            int min = int.MaxValue, max = int.MinValue;
            for (long i = 0; i < count; i++)
            {
                int v = bytes == 1 ? raw[i] : BitConverter.ToUInt16(raw, (int)(i * 2));
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }
            string table = "no colour table";
            if (args.Length > 1 && args[1].EndsWith(".table"))
            {
                string[] rows = File.ReadAllLines(args[1]);
                if (rows.Length != 256)
                    throw new FormatException(args[1] + " has " + rows.Length + " lines, not 256");
                foreach (string row in rows)
                    foreach (string c in row.Split(' '))
                        double.Parse(c, CultureInfo.InvariantCulture);
                table = "colour table " + args[1] + " (256 entries, first " + rows[0] + ", last " + rows[255] + ")";
            }
            Console.WriteLine("volume: {0} {1}x{2}x{3} {4}, values {5}..{6}, slice thickness {7}, {8}",
                dat["ObjectFileName"], res[0], res[1], res[2], dat["Format"], min, max, dat["SliceThickness"], table);
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("volume: " + e.Message);
            return 1;
        }
    }
}
