/*
 * Turns a binary colour image into a greyscale saliency image. NextToken and the pixel loop share
 * one byte cursor, pos, so the header must be read token by token in file order before the pixels.
 * The decoded channels go to CSSP_model.compute, with the superpixel count parsed from the third
 * argument.
 */
using System;
using System.IO;
using System.Text;
using CSSP;

// Reads a binary PPM (P6, maxval 255), computes the CSSP saliency map and writes it as a binary
// PGM (P5, maxval 255).
if (args.Length < 3)
{
    Console.Error.WriteLine("usage: Saliency IN.ppm OUT.pgm SUPERPIXELS");
    return 1;
}

byte[] file = File.ReadAllBytes(args[0]);
int pos = 0;
// Skips whitespace and any '#' comment up to its newline, then returns the next run of
// non-whitespace bytes as ASCII and leaves pos on the byte that ended it.
string NextToken()
{
    while (char.IsWhiteSpace((char)file[pos]) || file[pos] == '#')
    {
        if (file[pos] == '#') while (file[pos] != '\n') pos++;
        pos++;
    }
    int start = pos;
    while (!char.IsWhiteSpace((char)file[pos])) pos++;
    return Encoding.ASCII.GetString(file, start, pos - start);
}
if (NextToken() != "P6") throw new InvalidDataException(args[0] + " is not a binary PPM (P6)");
int wid = int.Parse(NextToken()), hei = int.Parse(NextToken());
if (NextToken() != "255") throw new InvalidDataException(args[0] + " does not have maxval 255");
pos++; // the single whitespace byte before the pixels

// The file stores rows top to bottom with three bytes per pixel, so the loops run y, then x, then
// channel; the array itself is indexed channel first.
int[,,] RGB = new int[3, wid, hei];
for (int y = 0; y < hei; ++y)
{
    for (int x = 0; x < wid; ++x)
    {
        for (int c = 0; c < 3; ++c)
        {
            RGB[c, x, y] = file[pos++];
        }
    }
}

CSSP_model.compute(RGB, wid, hei, int.Parse(args[2]), out ImageMap saliency);

using (FileStream output = File.Create(args[1]))
{
    byte[] header = Encoding.ASCII.GetBytes("P5\n" + wid + " " + hei + "\n255\n");
    output.Write(header, 0, header.Length);
    for (int y = 0; y < hei; ++y)
    {
        for (int x = 0; x < wid; ++x)
        {
            // Scales each score to a byte: 1 gives 255, and 0.5 gives 127.5, which Math.Round
            // rounds to the even 128.
            output.WriteByte((byte)Math.Round(saliency[x, y] * 255));
        }
    }
}
return 0;
