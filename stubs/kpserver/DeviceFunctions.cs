// Stand-in for the tax device's command set, reached through the invoicing server's ClientBus
// transaction C012: the client's parameter buffer (TaxCard.GetParaBuffer) comes in as DataBuf, the
// device runs the function on its state and answers its output buffer and its fresh state.
// Each device function is a method FnXX (XX = the function number in hex) of this partial class,
// in a file of its own: int FnXX(DeviceCall call, byte[] output) returns the device's code (0 = done).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace KpServer
{
    /// <summary>
    /// A decoded parameter buffer: 0-1 function, 2-3 sub-function, 4 parameter count, from 5 each
    /// parameter as GBK text ended by '\0', 1000-1015 extra data written by the caller.
    /// </summary>
    public class DeviceCall
    {
        public int Function;
        public int Sub;
        public List<string> Params = new List<string>();
        public byte[] Raw;

        public static DeviceCall Parse(byte[] buffer)
        {
            DeviceCall call = new DeviceCall { Raw = buffer };
            call.Function = BitConverter.ToUInt16(buffer, 0);
            call.Sub = BitConverter.ToUInt16(buffer, 2);
            int offset = 5;
            for (int i = 0; i < buffer[4]; i++)
            {
                int end = Array.IndexOf(buffer, (byte)0, offset);
                call.Params.Add(Encoding.GetEncoding("GBK").GetString(buffer, offset, end - offset));
                offset = end + 1;
            }
            return call;
        }
    }

    public partial class DeviceFunctions
    {
        /// <summary>The device's answer to a function it does not have.</summary>
        public const int UnknownFunction = 1;
        /// <summary>The size of the client's output buffer (TaxCard._outParaSize).</summary>
        public const int OutputSize = 71680;

        private readonly Device _device;

        public DeviceFunctions(Device device)
        {
            _device = device;
        }

        /// <summary>Runs the call; returns the device code and fills output (trimmed of its trailing zeros).</summary>
        public int Run(DeviceCall call, out byte[] output)
        {
            byte[] buffer = new byte[OutputSize];
            output = new byte[0];
            MethodInfo function = GetType().GetMethod("Fn" + call.Function.ToString("X2"), BindingFlags.Instance | BindingFlags.NonPublic);
            if (function == null)
            {
                return UnknownFunction;
            }
            int code = (int)function.Invoke(this, new object[] { call, buffer });
            int length = buffer.Length;
            while (length > 0 && buffer[length - 1] == 0)
            {
                length--;
            }
            output = new byte[length];
            Array.Copy(buffer, output, length);
            return code;
        }
    }
}
