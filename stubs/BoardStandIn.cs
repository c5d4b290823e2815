// Stand-in for the evaluation board, for the tests only: not the board and not its firmware.
// It opens a pseudo-terminal and serves the board's side of the serial protocol on the master side
// from a background thread: negotiation, register read and write over a register map, run and
// stop with data frames computed from its registers and a per-channel input, the command value
// echo and the rate info. SlavePath is the port the program opens (run with ptyserial.so
// preloaded, see .ci/run).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace BELNONIA.Tests
{
    public sealed class BoardStandIn : IDisposable
    {
        const uint AFE_OPCR = 0xA1400;
        static readonly uint[] DSAD_MR = { 0xA1008, 0xA1208 };

        // Set by the test.
        public byte NegotiationHeader = 0xa0;
        public byte[] Negotiation = { 0x46 };     // CH0 DSAD, read and write
        public bool Silent;                       // answers nothing
        public bool EchoWrongAddress;             // register replies carry another address
        public float[] Rates;                     // null: rate info not supported (0xBA)
        public float CommandEchoOffset;           // added to the echoed command value
        public readonly uint[] Input = new uint[12];    // word k of channel n is Input[n] + k
        public int WordsPerFrame = 4;
        public volatile bool BreakNextFrame;      // next frame gets a length that is no multiple of 4

        // Kept by the stand-in.
        public readonly Dictionary<uint, uint> Registers = new Dictionary<uint, uint>();
        public readonly string SlavePath;
        public int StopCount;
        public int FramesSent;

        readonly int master;
        readonly int slave;
        readonly Thread server;
        readonly object writeLock = new object();
        readonly uint[] produced = new uint[12];
        Thread streamer;
        volatile bool running;
        volatile bool disposed;

        public BoardStandIn()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new InvalidOperationException("no pseudo-terminal");
            }
            // Non-blocking, so a frame the program does not read cannot hold the stand-in.
            fcntl(master, F_SETFL, O_NONBLOCK);
            SlavePath = Marshal.PtrToStringAnsi(ptsname(master));
            // Held open so the master side never sees a hang-up between the program's opens.
            slave = open(SlavePath, O_RDWR | O_NOCTTY);
            server = new Thread(Serve) { IsBackground = true };
            server.Start();
        }

        public void Dispose()
        {
            disposed = true;
            running = false;
            server.Join();
            streamer?.Join();
            close(slave);
            close(master);
        }

        void Serve()
        {
            while (!disposed)
            {
                byte[] head = ReadExact(2);
                byte[] payload = head == null ? null : ReadExact(head[1]);
                if (payload == null)
                {
                    return;
                }
                if (Silent)
                {
                    continue;
                }
                switch (head[0])
                {
                    case 0x80:
                        List<byte> reply = new List<byte> { NegotiationHeader, (byte)Negotiation.Length };
                        reply.AddRange(Negotiation);
                        Send(reply.ToArray());
                        break;
                    case 0x81:
                        uint addr = BitConverter.ToUInt32(payload, 0);
                        Send(Register(0xa1, addr, Read(addr)));
                        break;
                    case 0x82:
                        addr = BitConverter.ToUInt32(payload, 0);
                        lock (Registers)
                        {
                            Registers[addr] = BitConverter.ToUInt32(payload, 4);
                        }
                        Send(Register(0xa2, addr, Read(addr)));
                        break;
                    case 0x83:
                        Send(new byte[] { 0xa3, 0x00 });
                        running = true;
                        List<int> channels = EnabledChannels();
                        streamer = new Thread(() => Stream(channels)) { IsBackground = true };
                        streamer.Start();
                        break;
                    case 0x84:
                        StopCount++;
                        if (running)
                        {
                            running = false;
                            streamer.Join();
                            Send(new byte[] { 0xa4, 0x00 });
                        }
                        break;
                    case 0x88:
                        List<byte> echo = new List<byte> { 0xa8, 0x04 };
                        echo.AddRange(BitConverter.GetBytes(BitConverter.ToSingle(payload, 0) + CommandEchoOffset));
                        Send(echo.ToArray());
                        break;
                    case 0x8A:
                        List<byte> info = new List<byte> { (byte)(Rates == null ? 0xBA : 0xAA), (byte)(Rates == null ? 2 : 50), 0x01, 0x00 };
                        foreach (float rate in Rates ?? new float[0])
                        {
                            info.AddRange(BitConverter.GetBytes(rate));
                        }
                        Send(info.ToArray());
                        break;
                }
            }
        }

        uint Read(uint addr)
        {
            lock (Registers)
            {
                Registers.TryGetValue(addr, out uint val);
                return val;
            }
        }

        byte[] Register(byte cmd, uint addr, uint val)
        {
            List<byte> reply = new List<byte> { cmd, 0x08 };
            reply.AddRange(BitConverter.GetBytes(EchoWrongAddress ? addr + 4 : addr));
            reply.AddRange(BitConverter.GetBytes(val));
            return reply.ToArray();
        }

        // A channel streams when its converter is on (afe_opcr bit 4 + converter) and its bit
        // 8 + channel in the converter's MR register is clear.
        List<int> EnabledChannels()
        {
            List<int> channels = new List<int>();
            for (int n = 0; n < 12; n++)
            {
                if ((Read(AFE_OPCR) & (0x10u << (n / 6))) != 0 && (Read(DSAD_MR[n / 6]) & (1u << (8 + n % 6))) == 0)
                {
                    channels.Add(n);
                }
            }
            return channels;
        }

        void Stream(List<int> channels)
        {
            while (running)
            {
                foreach (int n in channels)
                {
                    int len = WordsPerFrame * 4;
                    List<byte> frame = new List<byte>();
                    if (n % 6 == 0)
                    {
                        frame.Add((byte)(n == 0 ? 0xa5 : 0xa6));
                        frame.Add((byte)(BreakNextFrame ? len - 1 : len));
                    }
                    else
                    {
                        frame.Add(0xa9);
                        frame.Add((byte)(BreakNextFrame ? len : len + 1));
                        frame.Add((byte)(n / 6 * 32 + n % 6));
                    }
                    BreakNextFrame = false;
                    for (int k = 0; k < WordsPerFrame; k++)
                    {
                        frame.AddRange(BitConverter.GetBytes(Input[n] + produced[n]++));
                    }
                    if (!running || !Send(frame.ToArray()))
                    {
                        break;
                    }
                    FramesSent++;
                }
                Thread.Sleep(1);
            }
        }

        bool Send(byte[] data)
        {
            lock (writeLock)
            {
                PollFd[] fds = { new PollFd { fd = master, events = POLLOUT } };
                for (int done = 0; done < data.Length;)
                {
                    if (disposed)
                    {
                        return false;
                    }
                    poll(fds, (IntPtr)1, 50);
                    byte[] rest = new byte[data.Length - done];
                    Array.Copy(data, done, rest, 0, rest.Length);
                    done += Math.Max(0, write(master, rest, (IntPtr)rest.Length));
                }
                return true;
            }
        }

        byte[] ReadExact(int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            PollFd[] fds = { new PollFd { fd = master, events = POLLIN } };
            while (done < count)
            {
                if (disposed)
                {
                    return null;
                }
                if (poll(fds, (IntPtr)1, 50) <= 0 || (fds[0].revents & POLLIN) == 0)
                {
                    continue;
                }
                byte[] part = new byte[count - done];
                int n = read(master, part, (IntPtr)part.Length);
                if (n > 0)
                {
                    Array.Copy(part, 0, data, done, n);
                    done += n;
                }
            }
            return data;
        }

        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;
        const short POLLIN = 1;
        const short POLLOUT = 4;
        const int F_SETFL = 4;
        const int O_NONBLOCK = 0x800;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc", SetLastError = true)] static extern int read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, IntPtr nfds, int timeout);
    }
}
