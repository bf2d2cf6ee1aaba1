// Stand-in for the hemoglobin meter at the far end of the cable. It answers the handshake with 8
// bytes and each PC-to-meter frame (0xAA, command, 8 data bytes, checksum) with meter-to-PC frames
// (0xDD, command, 8 data bytes, checksum): 0x0F its serial number, 0x16 the clock it was set to,
// 0x10 one frame per stored record. 0x60 gets no answer. Every frame it takes is kept in Frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace HB201.Stubs
{
    public class Meter
    {
        private static readonly byte[] HandshakeReply = { 0x55, 0x01, 0xBB, 0x11, 0x00, 0x00, 0x0D, 0x0A };

        public readonly List<byte[]> Frames = new List<byte[]>();
        private readonly UsbCable cable;
        private readonly string serialNumber;
        private readonly string[] records;

        /// <param name="serialNumber">Eight characters.</param>
        /// <param name="records">Each as "2019-03-07 14:30,N,14.0,40.2": date and time, control Y/N, HB g/dL, Hct %.</param>
        public Meter(UsbCable cable, string serialNumber, params string[] records)
        {
            this.cable = cable;
            this.serialNumber = serialNumber;
            this.records = records;
        }

        public void Start()
        {
            Thread listen = new Thread(Listen);
            listen.IsBackground = true;
            listen.Start();
        }

        private void Listen()
        {
            byte[] buffer = new byte[64];
            List<byte> frame = new List<byte>();
            int n;
            while ((n = cable.Read(buffer)) > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    if (frame.Count == 0 && buffer[i] != 0x55 && buffer[i] != 0xAA)
                        continue;
                    frame.Add(buffer[i]);
                    if (frame[0] == 0x55 && frame.Count == 6)
                    {
                        cable.Write(HandshakeReply);
                        frame.Clear();
                    }
                    else if (frame.Count == 11)
                    {
                        Answer(frame.ToArray());
                        frame.Clear();
                    }
                }
            }
        }

        private void Answer(byte[] frame)
        {
            if (Checksum(frame) != frame[10])
                return;
            lock (Frames)
                Frames.Add(frame);
            if (frame[1] == 0x0F)
                cable.Write(Frame(0x0F, Encoding.ASCII.GetBytes(serialNumber).Select(b => (int)b).ToArray()));
            else if (frame[1] == 0x16)
                cable.Write(Frame(0x16, frame.Skip(2).Take(8).Select(b => (int)b).ToArray()));
            else if (frame[1] == 0x10)
                foreach (string record in records)
                    cable.Write(Record(record));
        }

        private static byte[] Record(string record)
        {
            string[] field = record.Split(',');
            DateTime time = DateTime.Parse(field[0], CultureInfo.InvariantCulture);
            int control = field[1] == "Y" ? 1 : 0;
            int hb = (int)Math.Round(double.Parse(field[2], CultureInfo.InvariantCulture) * 10);
            int hct = (int)Math.Round(double.Parse(field[3], CultureInfo.InvariantCulture) * 10);
            int year = time.Year - 2000;
            return Frame(0x10, time.Month | control << 4 | (hct & 3) << 6, hct >> 2, hb & 0xFF,
                (hb >> 8 & 3) | time.Minute << 2, time.Hour | (year & 7) << 5, (year >> 3 & 7) | time.Day << 3, 0, 0);
        }

        /// <summary>The low 8 bits of the sum of bytes 1-9, in frames both ways.</summary>
        private static byte Checksum(byte[] frame)
        {
            return (byte)(frame.Skip(1).Take(9).Sum(b => b) & 0xFF);
        }

        private static byte[] Frame(int command, params int[] data)
        {
            byte[] frame = new byte[11];
            frame[0] = 0xDD;
            frame[1] = (byte)command;
            for (int i = 0; i < 8; i++)
                frame[2 + i] = (byte)data[i];
            frame[10] = Checksum(frame);
            return frame;
        }
    }
}
