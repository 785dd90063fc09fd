// Stand-in for the image output of SignaturePad.Forms: small PNG (RGBA, zlib) and baseline JPEG (YCbCr 4:4:4) encoders.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SignaturePad.Forms
{
    internal static class ImageEncoders
    {
        // ---------- PNG ----------

        static readonly uint[] CrcTable = BuildCrcTable();

        static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        public static byte[] EncodePng(RgbaCanvas canvas)
        {
            var output = new MemoryStream();
            output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)canvas.Width);
            WriteBigEndian(header, 4, (uint)canvas.Height);
            header[8] = 8;  // bit depth
            header[9] = 6;  // colour type RGBA
            WriteChunk(output, "IHDR", header);

            // Scanlines, each led by filter type 0, in a zlib stream.
            int rowBytes = canvas.Width * 4;
            var raw = new byte[(rowBytes + 1) * canvas.Height];
            for (int y = 0; y < canvas.Height; y++)
                Buffer.BlockCopy(canvas.Pixels, y * rowBytes, raw, y * (rowBytes + 1) + 1, rowBytes);
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
                deflate.Write(raw, 0, raw.Length);
            var adler = new byte[4];
            WriteBigEndian(adler, 0, Adler32(raw));
            zlib.Write(adler, 0, 4);
            WriteChunk(output, "IDAT", zlib.ToArray());
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        static void WriteChunk(Stream output, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            output.Write(length, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            output.Write(typeBytes, 0, 4);
            output.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in typeBytes) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            output.Write(crcBytes, 0, 4);
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        // ---------- JPEG (baseline, 3 components, no subsampling) ----------
        // Huffman tables are valid canonical tables with fixed-length codes: DC categories 0-11 take
        // 4-bit codes, the 162 AC symbols (EOB, ZRL, run/size 0-15/1-10) take 8-bit codes.

        const int Quant = 4;
        static readonly int[] ZigZag = BuildZigZag();
        static readonly byte[] AcSymbols = BuildAcSymbols();
        static readonly int[] AcCode = BuildAcCodes();
        static readonly double[,] Cos = BuildCos();

        static int[] BuildZigZag()
        {
            var order = new int[64];
            int i = 0;
            for (int s = 0; s < 15; s++)
            {
                if (s % 2 == 0)
                    for (int y = Math.Min(s, 7); y >= Math.Max(0, s - 7); y--) order[i++] = y * 8 + (s - y);
                else
                    for (int y = Math.Max(0, s - 7); y <= Math.Min(s, 7); y++) order[i++] = y * 8 + (s - y);
            }
            return order;
        }

        static byte[] BuildAcSymbols()
        {
            var symbols = new byte[162];
            int i = 0;
            symbols[i++] = 0x00;
            symbols[i++] = 0xF0;
            for (int run = 0; run < 16; run++)
                for (int size = 1; size <= 10; size++)
                    symbols[i++] = (byte)((run << 4) | size);
            return symbols;
        }

        static int[] BuildAcCodes()
        {
            var codes = new int[256];
            for (int i = 0; i < codes.Length; i++) codes[i] = -1;
            for (int i = 0; i < AcSymbols.Length; i++) codes[AcSymbols[i]] = i;
            return codes;
        }

        static double[,] BuildCos()
        {
            var table = new double[8, 8];
            for (int x = 0; x < 8; x++)
                for (int u = 0; u < 8; u++)
                    table[x, u] = Math.Cos((2 * x + 1) * u * Math.PI / 16);
            return table;
        }

        public static byte[] EncodeJpeg(RgbaCanvas canvas)
        {
            var output = new MemoryStream();
            void Marker(int code) { output.WriteByte(0xFF); output.WriteByte((byte)code); }
            void Word(int value) { output.WriteByte((byte)(value >> 8)); output.WriteByte((byte)value); }

            Marker(0xD8);
            Marker(0xE0); Word(16); output.Write(Encoding.ASCII.GetBytes("JFIF\0"), 0, 5);
            output.Write(new byte[] { 1, 1, 0, 0, 1, 0, 1, 0, 0 }, 0, 9);
            Marker(0xDB); Word(67); output.WriteByte(0);
            for (int i = 0; i < 64; i++) output.WriteByte(Quant);
            Marker(0xC0); Word(17); output.WriteByte(8); Word(canvas.Height); Word(canvas.Width); output.WriteByte(3);
            for (int c = 1; c <= 3; c++) { output.WriteByte((byte)c); output.WriteByte(0x11); output.WriteByte(0); }
            Marker(0xC4); Word(3 + 16 + 12); output.WriteByte(0x00);
            for (int len = 1; len <= 16; len++) output.WriteByte((byte)(len == 4 ? 12 : 0));
            for (int s = 0; s < 12; s++) output.WriteByte((byte)s);
            Marker(0xC4); Word(3 + 16 + 162); output.WriteByte(0x10);
            for (int len = 1; len <= 16; len++) output.WriteByte((byte)(len == 8 ? 162 : 0));
            output.Write(AcSymbols, 0, AcSymbols.Length);
            Marker(0xDA); Word(12); output.WriteByte(3);
            for (int c = 1; c <= 3; c++) { output.WriteByte((byte)c); output.WriteByte(0x00); }
            output.WriteByte(0); output.WriteByte(63); output.WriteByte(0);

            var bits = new BitWriter(output);
            var previousDc = new int[3];
            var block = new double[64];
            for (int by = 0; by < canvas.Height; by += 8)
                for (int bx = 0; bx < canvas.Width; bx += 8)
                    for (int component = 0; component < 3; component++)
                    {
                        for (int y = 0; y < 8; y++)
                            for (int x = 0; x < 8; x++)
                            {
                                int px = Math.Min(bx + x, canvas.Width - 1), py = Math.Min(by + y, canvas.Height - 1);
                                int i = (py * canvas.Width + px) * 4;
                                double r = canvas.Pixels[i], g = canvas.Pixels[i + 1], b = canvas.Pixels[i + 2];
                                double value = component == 0 ? 0.299 * r + 0.587 * g + 0.114 * b
                                    : component == 1 ? -0.168736 * r - 0.331264 * g + 0.5 * b + 128
                                    : 0.5 * r - 0.418688 * g - 0.081312 * b + 128;
                                block[y * 8 + x] = value - 128;
                            }
                        EncodeBlock(bits, block, ref previousDc[component]);
                    }
            bits.Flush();
            Marker(0xD9);
            return output.ToArray();
        }

        static void EncodeBlock(BitWriter bits, double[] block, ref int previousDc)
        {
            var coefficients = new int[64];
            for (int v = 0; v < 8; v++)
                for (int u = 0; u < 8; u++)
                {
                    double sum = 0;
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                            sum += block[y * 8 + x] * Cos[x, u] * Cos[y, v];
                    double cu = u == 0 ? 1 / Math.Sqrt(2) : 1, cv = v == 0 ? 1 / Math.Sqrt(2) : 1;
                    coefficients[v * 8 + u] = (int)Math.Round(0.25 * cu * cv * sum / Quant);
                }

            int dc = coefficients[0];
            int diff = dc - previousDc;
            previousDc = dc;
            int dcSize = BitSize(diff);
            bits.Write(dcSize, 4);
            if (dcSize > 0) bits.Write(Magnitude(diff, dcSize), dcSize);

            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                int value = coefficients[ZigZag[k]];
                if (value == 0) { run++; continue; }
                while (run > 15) { bits.Write(AcCode[0xF0], 8); run -= 16; }
                int size = BitSize(value);
                bits.Write(AcCode[(run << 4) | size], 8);
                bits.Write(Magnitude(value, size), size);
                run = 0;
            }
            if (run > 0) bits.Write(AcCode[0x00], 8);
        }

        static int BitSize(int value)
        {
            int magnitude = Math.Abs(value), size = 0;
            while (magnitude > 0) { size++; magnitude >>= 1; }
            return size;
        }

        static int Magnitude(int value, int size) => value >= 0 ? value : value + (1 << size) - 1;

        sealed class BitWriter
        {
            readonly Stream _output;
            int _buffer, _count;

            public BitWriter(Stream output) { _output = output; }

            public void Write(int value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    _buffer = (_buffer << 1) | ((value >> i) & 1);
                    if (++_count == 8) Emit();
                }
            }

            public void Flush()
            {
                while (_count != 0) Write(1, 1);
            }

            void Emit()
            {
                _output.WriteByte((byte)_buffer);
                if (_buffer == 0xFF) _output.WriteByte(0);
                _buffer = 0;
                _count = 0;
            }
        }
    }
}
