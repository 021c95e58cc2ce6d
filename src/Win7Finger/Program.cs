/*
 * A command-line tool that acts on Windows devices and services according to args[0]. With "1" it
 * disables and then re-enables a fixed USB device through SetDevice, logging each step. With "3"
 * it starts the WbioSrvc service if that service is installed and not running. SetDevice,
 * FoundHauwei4G and GetDevice follow one pattern: open a device information set covering all
 * classes, walk it by index until ERROR_NO_MORE_ITEMS, read each device's hardware ID through
 * GetStringPropertyForDevice, and destroy the set in finally. CheckError turns a pending Win32
 * error into an ApplicationException.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;

using System.Linq;

namespace Win7Finger
{
    internal static class Program
    {
        #region DllImports
        /// <summary>
        /// Returns false at the end of the set. Callers ignore the return value and instead read
        /// Marshal.GetLastWin32Error right after the call, which works only because SetLastError =
        /// true.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet,
            uint memberIndex, out SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr handle);

        /// <summary>
        /// The size argument must be the byte size of the whole SP_PROPCHANGE_PARAMS struct passed
        /// by ref, not just its header.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet,
            [In]ref SP_DEVINFO_DATA deviceInfoData, [In]ref SP_PROPCHANGE_PARAMS classInstallParams,
            uint ClassInstallParamsSize);

        /// <summary>
        /// Callers pass Guid.Empty with DIGCF_ALLCLASSES, so every installed device class is put
        /// into the returned set.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevsW([In] ref Guid ClassGuid,
            [MarshalAs(UnmanagedType.LPWStr)] String Enumerator, IntPtr parent, uint flags);
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiChangeState(IntPtr deviceInfoSet,
            [In] ref SP_DEVINFO_DATA deviceInfoData);
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiRemoveDevice(IntPtr deviceInfoSet,
            [In] ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// The caller supplies the buffer and its size. RequiredSize comes back holding the byte
        /// count of the property data.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryPropertyW(IntPtr DeviceInfoSet,
            [In] ref SP_DEVINFO_DATA DeviceInfoData, uint Property,
            out uint PropertyRegDataType, IntPtr PropertyBuffer, uint PropertyBufferSize,
            [In][Out] ref uint RequiredSize);

        /// <summary>
        /// Callers compare the result only with CR_SUCCESS as a presence check. The status and
        /// problem values written back are never examined.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern Int32 CM_Get_DevNode_Status(ref Int32 pulStatus, ref Int32 pulProblemNumber,
           uint dnDevInst, Int32 ulFlags);

        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);


        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);

        [DllImport("DataAddress.dll")]
        private static extern UInt32 DataAddress(IntPtr data1);

        /// <summary>
        /// With a null device ID this locates the root of the device tree, which
        /// ScanForHardwareChanges relies on.
        /// </summary>
        [DllImport("cfgmgr32.dll")]
        public static extern UInt32 CM_Locate_DevNode(ref UInt32 DevInst, string pDeviceID, UInt32 Flags);
        [DllImport("cfgmgr32.dll", SetLastError = true)]
        public static extern UInt32 CM_Reenumerate_DevNode(UInt32 DevInst, UInt32 Flags);

        #endregion

        #region 常量



        const UInt32 DIGCF_DEFAULT = 0x00000001;  // only valid with DIGCF_DEVICEINTERFACE
        const UInt32 DIGCF_PRESENT = 0x00000002;
        const UInt32 DIGCF_ALLCLASSES = 0x00000004;
        const UInt32 DIGCF_PROFILE = 0x00000008;
        const UInt32 DIGCF_DEVICEINTERFACE = 0x00000010;

        /// <summary>
        /// Win32 error codes compared against Marshal.GetLastWin32Error in the device scans and the
        /// property reader.
        /// </summary>
        const UInt32 ERROR_INVALID_DATA = 13;
        const UInt32 ERROR_NO_MORE_ITEMS = 259;
        const UInt32 ERROR_ELEMENT_NOT_FOUND = 1168;

        /// <summary>
        /// Placed in SP_CLASSINSTALL_HEADER.InstallFunction so that SetupDiChangeState treats the
        /// parameters as a property change.
        /// </summary>
        private const uint DIF_PROPERTYCHANGE = 0x00000012;

        /// <summary>
        /// Success code that the cfgmgr32 and CM_Get_DevNode_Status results are compared against.
        /// </summary>
        const int CR_SUCCESS = 0;



        const int DeviceFailed = 0;
        const int DeviceDisabled = 1;
        const int DeviceStopping = 2;
        const int DeviceRunning = 3;
        const int DeviceProblem = 4;
        const int DN_HAS_PROBLEM = 0x00000400;
        const int CM_PROB_DISABLED = 0x00000016;
        const int DN_PRIVATE_PROBLEM = 0x00008000;
        const int DN_STARTED = 0x00000008;
        /// <summary>
        /// Also passed as the flags argument of CM_Get_DevNode_Status. Both uses rely on its value
        /// being zero.
        /// </summary>
        const int CM_LOCATE_DEVNODE_NORMAL = 0x00000000;



        #endregion 常量

        #region 辅助类及结构体定义
       

        /// <summary>
        /// Sequential layout of the data block that SendMessage receives by reference. Field order
        /// must stay as declared.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            /// <summary>
            /// 要发送的dwData
            /// </summary>
            public Int32 dwData;		// defined by sender (any value)

            /// <summary>
            /// 要发送的长度(byte)
            /// </summary>
            public Int32 cbData;		// count of bytes in lpData

            /// <summary>
            /// 要发送的byte数组头指针
            /// </summary>
            public UInt32 lpData;			// address of data/pointer to data      
        };

        /// <summary>
        /// RegistryProperty（注册表属性）类型
        /// </summary>
        public enum SPDRP
        {
            SPDRP_DEVICEDESC = (0x00000000),   // DeviceDesc (R/W)
            /// <summary>
            /// The only property the code reads. A hardware ID list is a multi-string, so after
            /// decoding, all IDs sit in one string separated by null characters, and Contains
            /// searches across every one of them.
            /// </summary>
            SPDRP_HARDWAREID = 0x00000001,   // HardwareID (R/W)
            SPDRP_COMPATIBLEIDS = 0x00000002, // CompatibleIDs (R/W)
            SPDRP_UNUSED0 = 0x00000003,   // unused
            SPDRP_SERVICE = 0x00000004,   // Service (R/W)
            SPDRP_UNUSED1 = 0x00000005,   // unused
            SPDRP_UNUSED2 = 0x00000006,   // unused
            SPDRP_CLASS = 0x00000007,   // Class (R--tied to ClassGUID)
            SPDRP_CLASSGUID = 0x00000008,   // ClassGUID (R/W)
            SPDRP_DRIVER = 0x00000009,   // Driver (R/W)
            SPDRP_CONFIGFLAGS = 0x0000000A,   // ConfigFlags (R/W)
            SPDRP_MFG = 0x0000000B,   // Mfg (R/W)
            SPDRP_FRIENDLYNAME = 0x0000000C,   // FriendlyName (R/W)
            SPDRP_LOCATION_INFORMATION = 0x0000000D,   // LocationInformation (R/W)
            SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E,   // PhysicalDeviceObjectName (R)
            SPDRP_CAPABILITIES = 0x0000000F,   // Capabilities (R)
            SPDRP_UI_NUMBER = 0x00000010,   // UiNumber (R)
            SPDRP_UPPERFILTERS = 0x00000011,   // UpperFilters (R/W)
            SPDRP_LOWERFILTERS = 0x00000012,   // LowerFilters (R/W)
            SPDRP_BUSTYPEGUID = 0x00000013,   // BusTypeGUID (R)
            SPDRP_LEGACYBUSTYPE = 0x00000014,   // LegacyBusType (R)
            SPDRP_BUSNUMBER = 0x00000015,   // BusNumber (R)
            SPDRP_ENUMERATOR_NAME = 0x00000016,   // Enumerator Name (R)
            SPDRP_SECURITY = 0x00000017,   // Security (R/W, binary form)
            SPDRP_SECURITY_SDS = 0x00000018,   // Security (W, SDS form)
            SPDRP_DEVTYPE = 0x00000019,   // Device Type (R/W)
            SPDRP_EXCLUSIVE = 0x0000001A,   // Device is exclusive-access (R/W)
            SPDRP_CHARACTERISTICS = 0x0000001B,   // Device Characteristics (R/W)
            SPDRP_ADDRESS = 0x0000001C,   // Device Address (R)
            SPDRP_UI_NUMBER_DESC_FORMAT = 0X0000001D,   // UiNumberDescFormat (R/W)
            SPDRP_DEVICE_POWER_DATA = 0x0000001E,   // Device Power Data (R)
            SPDRP_REMOVAL_POLICY = 0x0000001F,   // Removal Policy (R)
            SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020,   // Hardware Removal Policy (R)
            SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021,   // Removal Policy Override (RW)
            SPDRP_INSTALL_STATE = 0x00000022,   // Device Install State (R)
            SPDRP_LOCATION_PATHS = 0x00000023  // Device Location Paths (R)
        }

        /// <summary>
        /// cbSize holds the size of this header alone, not of the enclosing parameter struct.
        /// </summary>
        private struct SP_CLASSINSTALL_HEADER
        {
            public UInt32 cbSize;
            public UInt32 InstallFunction;
        }

        /// <summary>
        /// cbSize must be set before enumeration. Because the reserved IntPtr changes size with
        /// process bitness, the size is taken from Marshal.SizeOf rather than hard-coded.
        /// </summary>
        private struct SP_DEVINFO_DATA
        {
            public UInt32 cbSize;
            public Guid classGuid;
            public UInt32 devInst;
            public IntPtr reserved;
        }

        /// <summary>
        /// The header comes first so this struct can be handed over as generic class-install
        /// parameters.
        /// </summary>
        private struct SP_PROPCHANGE_PARAMS
        {
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            public UInt32 StateChange;
            public UInt32 Scope;
            public UInt32 HwProfile;
        }

        /// <summary>
        /// SetDevice uses ConfigSpecific together with HwProfile 0, so the change applies to the
        /// current hardware profile.
        /// </summary>
        internal enum Scopes : int
        {
            Global = 0x00000001,
            ConfigSpecific = 0x00000002,
            ConfigGeneral = 0x00000004,
        }

        /// <summary>
        /// Main sends Disable and then Enable through SetDevice. These values fill
        /// SP_PROPCHANGE_PARAMS.StateChange.
        /// </summary>
        internal enum StateChangeAction : int
        {
            Enable = 0x00000001,
            Disable = 0x00000002,
            PropChange = 0x00000003,
            Start = 0x00000004,
            Stop = 0x00000005,
        }


        #endregion 辅助类及结构体定义
        // 设备类Guid 
        private static Guid ComPort = new Guid(@"4d36e978-e325-11ce-bfc1-08002be10318");
        private static Guid USB = new Guid(@"36fc9e60-c465-11cf-8056-444553540000");
        private static Guid Sensor = new Guid(@"5175d334-c371-4806-b3ba-71fd53c9258d");
        /// <summary>
        /// The device scans compare data.classGuid against Net and no other of these class GUIDs.
        /// </summary>
        private static Guid Net = new Guid(@"4D36E972-E325-11CE-BFC1-08002BE10318");
        private static Guid CDROM = new Guid(@"4D36E965-E325-11CE-BFC1-08002BE10318");
        private static Guid DiskDrive = new Guid(@"4D36E967-E325-11CE-BFC1-08002BE10318");
        private static Guid Display = new Guid(@"4D36E968-E325-11CE-BFC1-08002BE10318");
        private static Guid FDC = new Guid(@"4D36E969-E325-11CE-BFC1-08002BE10318");
        private static Guid FloppyDisk = new Guid(@"4D36E980-E325-11CE-BFC1-08002BE10318");
        private static Guid HDC = new Guid(@"4D36E96A-E325-11CE-BFC1-08002BE10318");
        private static Guid HIDClass = new Guid(@"745A17A0-74D3-11D0-B6FE-00A0C90F57DA");
        private static Guid IEEE1394 = new Guid(@"6BDD1FC1-810F-11D0-BEC7-08002BE2092F");
        private static Guid Image = new Guid(@"6BDD1FC6-810F-11D0-BEC7-08002BE2092F");
        private static Guid Keyboard = new Guid(@"4D36E96B-E325-11CE-BFC1-08002BE10318");
        private static Guid Modem = new Guid(@"4D36E96D-E325-11CE-BFC1-08002BE10318");
        private static Guid Mouse = new Guid(@"4D36E96F-E325-11CE-BFC1-08002BE10318");
        private static Guid Media = new Guid(@"4D36E96C-E325-11CE-BFC1-08002BE10318");
        private static Guid Ports = new Guid(@"4D36E978-E325-11CE-BFC1-08002BE10318");
        private static Guid SCSIAdapter = new Guid(@"4D36E97B-E325-11CE-BFC1-08002BE10318");
        private static Guid SystemGuid = new Guid(@"4D36E97D-E325-11CE-BFC1-08002BE10318");

        private static string VID = null, PID = null, Device = null;
     
        /// <summary>
        /// Flipped on every timer tick, so IBTime_Elapsed alternates between its two log entries.
        /// </summary>
        private static bool show = false;
        /// <summary>
        /// WriteEntry needs Source and Log to be set first, which Main does before any entry is
        /// written.
        /// </summary>
        static System.Diagnostics.EventLog eventLog1 = new System.Diagnostics.EventLog();
        static System.Diagnostics.EventLog inlog = new System.Diagnostics.EventLog();

        #region 主入口
        /// <summary>
        /// 主入口:
        /// args[0]:功能选择
        /// </summary>
        /// <param name="args"></param>

        [STAThread]
        static void Main(string[] args)
        {

            // Both calls must run before any window is created in the process.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Once enabled, the timer raises Elapsed on a thread-pool thread every 100 ms.
            // AutoReset keeps it repeating instead of firing once.
            System.Timers.Timer IBTime = new System.Timers.Timer(100);
            IBTime.Elapsed += new ElapsedEventHandler(IBTime_Elapsed);
            IBTime.AutoReset = true;

            // Each log object gets its own source and log name, so the device steps and the timer
            // entries go to separate event logs.
            eventLog1.Source = "PowerBIOSServer_Out";
            eventLog1.Log = "OutLog";
            inlog.Source = "PowerBiosServerSource";
            inlog.Log = "PowerBiosServerLog";

            // Without a function selector the program exits before touching any device or service.
            if (args == null || args.Length == 0)
            {
                return;
            }

            // 1.重置指纹设备。适用于win7 sp1快速启动无法正常启动的机型。
            if (args[0] == "1")
            {
                eventLog1.WriteEntry(@"Fix Finger");
                // SetDevice matches by substring and acts only on the first device whose hardware
                // IDs contain this string. It swallows every exception, so the following log entry
                // is written whether or not the state change succeeded.
                SetDevice(@"USB\VID_1C7A&PID_0603&REV_0200", (UInt32)StateChangeAction.Disable);
                eventLog1.WriteEntry(@"Disable Finger");
                // Leaves a 100 ms gap between the disable and enable state changes of the same
                // device.
                System.Threading.Thread.Sleep(100);
                SetDevice(@"USB\VID_1C7A&PID_0603&REV_0200", (UInt32)StateChangeAction.Enable);
                eventLog1.WriteEntry(@"Enable Finger");
            }
            else if (args[0] == "3")
            {
                // The service list is checked first because reading Status on a controller for a
                // service that does not exist throws InvalidOperationException.
                if (ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "WbioSrvc") != null)
                {
                    ServiceController controller = new ServiceController("WbioSrvc");

                    // If the service is not running, start it up.
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        // Start only requests the start and returns without waiting for the
                        // Running state. A service in any non-running state, including stopping,
                        // gets a start request.
                        controller.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Each tick writes one entry and flips show, so entries alternate ending in 5 and 0: a
        /// first tick writes the 5 form, the next the 0 form.
        /// </summary>
        private static void IBTime_Elapsed(Object source, ElapsedEventArgs e)
        {
            show = !show;
            
            if(show)
            {
                
                string s = "w_arg39^5";
                inlog.WriteEntry(s);
            }
            else
            {
                string s = "w_arg39^0";
                inlog.WriteEntry(s);
            }
 
        }
        #endregion


        #region 取得设备属性

        /// <summary>
        /// Returns true at the first Net-class device whose hardware IDs contain the VID_12D1 text
        /// in either casing and whose devnode status can be read. Returns false after walking the
        /// whole set without such a match.
        /// </summary>
        static private bool FoundHauwei4G()
        {
            Guid guid = Guid.Empty;

            IntPtr info = IntPtr.Zero;
            try
            {

                info = SetupDiGetClassDevsW(ref guid, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                // If creating the set failed, the pending error is thrown from here and finally
                // still runs.
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA data = new SP_DEVINFO_DATA();
                data.cbSize = (uint)Marshal.SizeOf(data);

                for (uint i = 0; ; i++)
                {

                    // The return value is ignored. End of set is detected through the last error
                    // read on the next line.
                    SetupDiEnumDeviceInfo(info, i, out data);
                    var error = Marshal.GetLastWin32Error();

                    if (error == ERROR_NO_MORE_ITEMS) break;
                    // Any other nonzero error aborts the scan with an ApplicationException, which
                    // propagates to the caller after finally destroys the set.
                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (data.classGuid == Net)
                    {
                  
                            string support = null;
                            // Property read failures are swallowed, so a single unreadable device
                            // leaves support null and the scan moves on.
                            try
                            {
                                support = GetStringPropertyForDevice(info, data, (UInt32)SPDRP.SPDRP_HARDWAREID);
                            }
                            catch{}
                            if (support != null)
                            {
                                // Contains is ordinal and case-sensitive, so both spellings are
                                // tested explicitly.
                                if (support.Contains("VID_12D1") ||support.Contains("Vid_12D1"))
                                {
                                    Int32 status = 0, problem_number = 0;
                                    if (CM_Get_DevNode_Status(ref status, ref problem_number, data.devInst, CM_LOCATE_DEVNODE_NORMAL) == CR_SUCCESS)
                                    {
                                        return true;


                                    }
                                }
                            }
                    }
                }

            }
            finally
            {
                // Runs on every exit path, including the early return true, so the device
                // information set is released exactly once.
                if (info != IntPtr.Zero) SetupDiDestroyDeviceInfoList(info);

            }


            return false;
        }


        #endregion 取得设备属性
        // 返回99：未找到可用设备
        // 返回999：已移除设备
        static private int GetDevice()
        {
            // Walks every device. At the first Net-class device whose hardware IDs contain either
            // PCI ID string and whose devnode status can be read, it calls SetupDiRemoveDevice and
            // returns 999. Running off the end of the set is the only way to return 99, and other
            // enumeration errors throw instead.
            Guid guid = Guid.Empty;

            IntPtr info = IntPtr.Zero;
            try
            {

                info = SetupDiGetClassDevsW(ref guid, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA data = new SP_DEVINFO_DATA();
                data.cbSize = (uint)Marshal.SizeOf(data);

                for (uint i = 0; ; i++)
                {

                    SetupDiEnumDeviceInfo(info, i, out data);
                    var error = Marshal.GetLastWin32Error();

                    if (error == ERROR_NO_MORE_ITEMS) return 99;
                    CheckError("SetupDiEnumDeviceInfo", -1);
                    if (data.classGuid == Net)
                    {
                        string support = null;
                        try
                        {
                            support = GetStringPropertyForDevice(info, data, (UInt32)SPDRP.SPDRP_HARDWAREID);
                        }
                        catch { }
                        if (support != null)
                        {
                            if (support.Contains(@"PCI\VEN_8086&DEV_15B7") || support.Contains(@"PCI\VEN_8086&DEV_15B8"))
                            {
                                Int32 status = 0, problem_number = 0;
                                if (CM_Get_DevNode_Status(ref status, ref problem_number, data.devInst, CM_LOCATE_DEVNODE_NORMAL) == CR_SUCCESS)
                                {
                                    // The result of the removal is not checked, so 999 means a
                                    // matching device was found and removal was requested.
                                    SetupDiRemoveDevice(info, ref data);
                                    return 999;                                  
                                }

                            }
                        }
                    }
                }

            }
            finally
            {
                if (info != IntPtr.Zero) SetupDiDestroyDeviceInfoList(info);

            }
        }

        /// <summary>
        /// A lasterror of -1 means "read the thread's last Win32 error now"; any other value is
        /// used as given. An error of 0 returns quietly, and anything else throws. For example,
        /// GetStringPropertyForDevice passes in the error it already captured, so later calls
        /// cannot overwrite it.
        /// </summary>
        private static void CheckError(string message, int lasterror = -1)
        {

            int error = (lasterror == -1) ? Marshal.GetLastWin32Error() : lasterror;

            if (error != 0) throw new ApplicationException(String.Format("Error disabling hardware device (Code {0}): {1}", error, message));
        }



        /// <summary>
        /// Makes a single call with a fixed 512-byte buffer and decodes the reported bytes as
        /// UTF-16. Returns null when the call reports ERROR_INVALID_DATA, throws for any other
        /// nonzero error, and otherwise returns the text, including the null separators of a
        /// multi-string.
        /// </summary>
        static string GetStringPropertyForDevice(IntPtr info, SP_DEVINFO_DATA devdata, uint propId)
        {

            uint regtype;
            IntPtr ptrBuf = IntPtr.Zero;
            try
            {

                // get buffer
                uint blen = 512;
                ptrBuf = Marshal.AllocHGlobal((int)blen);
                uint requiredlength = 0;

                SetupDiGetDeviceRegistryPropertyW(info, ref devdata, propId, out regtype, ptrBuf, blen, ref requiredlength);
                // requiredlength is filled in by the call. For a 20-character ID list with two
                // null terminators it is 44, so exactly 44 bytes are copied and decoded.
                byte[] declen = new byte[requiredlength];

                Marshal.Copy(ptrBuf, declen, 0, (int)requiredlength);
                var error = Marshal.GetLastWin32Error();
                if (error == ERROR_INVALID_DATA) return null;
                CheckError("SetupDiGetDeviceProperty", error);
                return Encoding.Unicode.GetString(declen);


            }
            finally
            {
                // The unmanaged buffer is freed on every path, including when CheckError throws.
                if (ptrBuf != IntPtr.Zero) Marshal.FreeHGlobal(ptrBuf);
            }

        }
        /// 重新扫描
        private static int ScanForHardwareChanges()
        {
            // Locates the root devnode and asks it to re-enumerate its children. Returns -1 if
            // locating fails, -2 if re-enumeration fails, and 0 on success.
            uint devInst = 0;

            if (CM_Locate_DevNode(ref devInst, null, CM_LOCATE_DEVNODE_NORMAL) != CR_SUCCESS)
            {
                return -1;
            }
            if (CM_Reenumerate_DevNode(devInst, 0) != CR_SUCCESS)
            {
                return -2;
            }
            return 0;

        }




        /// <summary>
        /// Finds the first device in any class whose hardware IDs contain HW_ID and applies action
        /// to it as a property change. SetupDiSetClassInstallParams must store the parameters
        /// before SetupDiChangeState runs, because the state change reads them from the set. Unlike
        /// the other scans, the property read here is not wrapped, so a read error on any device
        /// ends the whole search through the catch below.
        /// </summary>
        private static void SetDevice(string HW_ID, UInt32 action)
        {
            Guid guid = Guid.Empty;
            IntPtr info = IntPtr.Zero;
            try
            {
                info = SetupDiGetClassDevsW(ref guid, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);
                SP_DEVINFO_DATA data = new SP_DEVINFO_DATA();
                data.cbSize = (uint)Marshal.SizeOf(data);

                for (uint i = 0; ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out data);
                    var error = Marshal.GetLastWin32Error();

                    if (error == ERROR_NO_MORE_ITEMS) break;
                    string hardwareId = GetStringPropertyForDevice(info, data, (UInt32)SPDRP.SPDRP_HARDWAREID);
                    if (hardwareId != null)
                    {
                        if (hardwareId.Contains(HW_ID))
                        {
                            var header = new SP_CLASSINSTALL_HEADER();
                            // The header alone is two uint fields, 8 bytes. The full struct adds
                            // three more uint fields, making 20 bytes, which is the size passed
                            // when the parameters are set.
                            header.cbSize = (uint)Marshal.SizeOf(header);
                            header.InstallFunction = DIF_PROPERTYCHANGE;
                            SP_PROPCHANGE_PARAMS parameters = new SP_PROPCHANGE_PARAMS();
                            parameters.ClassInstallHeader = header;
                            parameters.StateChange = action;
                            parameters.Scope = (uint)Scopes.ConfigSpecific;
                            parameters.HwProfile = 0;
                            SetupDiSetClassInstallParams(info, ref data, ref parameters, (uint)Marshal.SizeOf(parameters));
                            // A nonzero error after either call throws, which the catch below
                            // turns into a silent return.
                            CheckError("SetupDiSetClassInstallParams", -1);
                            SetupDiChangeState(info, ref data);
                            CheckError("SetupDiChangeState", -1);
                            // Stops after the first match, so later devices with the same ID are
                            // left unchanged.
                            return;
                        }
                    }
                }
            }
            catch
            {
                // Swallows every failure, so the caller cannot tell whether any device was found
                // or changed.
                return;
            }
            finally
            {
                // Runs after the catch's return as well, so the device information set is
                // destroyed on every path.
                if (info != IntPtr.Zero) SetupDiDestroyDeviceInfoList(info);

            }

        }


    }
   
}
