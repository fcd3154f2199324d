/*
 * Exposes a COM class whose two methods each create a separate COM scanner object from a fixed
 * CLSID, set its connection property to the caller's string, call its view method and return its
 * result property. Nothing is kept between calls, so each call starts a fresh scanner object.
 */
using System;
using System.Runtime.InteropServices;

namespace Com_Alritec_JdcScanner
{
    [Guid("A563D7FC-A8E2-47D6-AEB0-A3B81DAD8601")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(JdcScannerEvents))] 
    public class JdcScanner:JdcScannerInterface
    {
        /// <summary>
        /// 调用进口机动车扫描
        /// </summary>
        public string jinkou(string str_com)
        {
              // GetTypeFromCLSID returns a type even for an unregistered CLSID; that failure shows
              // up as an exception at CreateInstance.
              Type typeObj = Type.GetTypeFromCLSID(new Guid("C637D003-9E2D-4E63-8A5D-C19B99297181"));//选择VCertificate类对象
              VehCertI.VCertificateI scanner = (VehCertI.VCertificateI)Activator.CreateInstance(typeObj);
              
              scanner.Connect = str_com;
              scanner.ViewBarcodeInfoByWindow();
              return scanner.BarcodeInfo;
        }

        /// <summary>
        /// 调用国产机动车扫描
        /// </summary>
        public string guochan(string str_com)
        {
            Type typeObj = Type.GetTypeFromCLSID(new Guid("77910FEF-6F36-48DA-B5EC-787B0D07BB56"));//选择VCertificate类对象
            VCertificate.VehCert scanner = (VCertificate.VehCert)Activator.CreateInstance(typeObj);
            scanner.Veh_Connect = str_com; 
            scanner.ViewBarcodeInfo("XXXX-XXXX-XXXX-XXXX");
            return scanner.Veh_Tmxx;
        }

    }
}
