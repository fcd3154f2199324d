// Stand-in for the tax device's clock and reporting-disk functions: 0x12 sets the device clock,
// 0x15 (21) runs a reporting-disk command ("7" registers the disk, "x" reads its identity).
using System;
using System.Text;

namespace KpServer
{
    public partial class DeviceFunctions
    {
        /// <summary>Length of the tax code field in the reporting disk's identity.</summary>
        public const int DiskTaxCodeLength = 20;

        /// <summary>Function 0x12: the clock becomes year % 100, month, day, weekday (1 = Sunday), hour, minute, second.</summary>
        private int Fn12(DeviceCall call, byte[] output)
        {
            int[] p = call.Params.ConvertAll(int.Parse).ToArray();
            _device.SetClock(new DateTime(2000 + p[0], p[1], p[2], p[4], p[5], p[6]));
            return 0;
        }

        /// <summary>
        /// Function 0x15, reporting-disk command Params[0]: "7" registers the disk (TBRegistered);
        /// "x" answers its identity: 0-1 record length, 2-21 compressed tax code (GBK, '\0' padded),
        /// 22-23 machine number.
        /// </summary>
        private int Fn15(DeviceCall call, byte[] output)
        {
            switch (call.Params.Count > 0 ? call.Params[0] : "")
            {
                case "7":
                    _device.TBRegistered = true;
                    return 0;
                case "x":
                    byte[] code = Encoding.GetEncoding("GBK").GetBytes(_device.CompressCode);
                    BitConverter.GetBytes((ushort)(DiskTaxCodeLength + 2)).CopyTo(output, 0);
                    Array.Copy(code, 0, output, 2, Math.Min(code.Length, DiskTaxCodeLength));
                    BitConverter.GetBytes((ushort)_device.Machine).CopyTo(output, 2 + DiskTaxCodeLength);
                    return 0;
                default:
                    return UnknownFunction;
            }
        }
    }
}
