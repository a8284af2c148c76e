/*
 * Lists the system's display devices through Win32. DisplayDeviceHelper.enumerate asks
 * User32.EnumDisplayDevices for the device at one index, and DisplayDevice copies the native
 * struct's character buffers into managed strings. The DisplayDevices singleton calls enumerate
 * for index 0, 1, 2 and so on until it fails, and keeps the results keyed by index.
 */
using sdk;
using System;
using System.Collections.Generic;
using System.Text;

namespace solnevo
{
    /// <summary>
    /// A managed snapshot of one DISPLAY_DEVICE, with implicit conversions in both directions.
    /// </summary>
    public class DisplayDevice
    {
        private uint _state;
        private string _name = "";
        private string _str = "";
        private string _id = "";
        private string _key = "";

        public DisplayDevice() { }
        public DisplayDevice(DISPLAY_DEVICE dd) : this(dd.DeviceName.toString(), dd.DeviceString.toString(), dd.StateFlags, dd.DeviceID.toString(), dd.DeviceKey.toString()) { }
        public DisplayDevice(string name, string str, uint state, string id, string key)
        {
            _name = name;
            _str = str;
            _state = state;
            _id = id;
            _key = key;
        }

        public string Name { get => _name; }
        public string Str { get => _str; }
        public uint State { get => _state; }
        public string ID { get => _id; }
        public string Key { get => _key; }

        /// <summary>
        /// Starts from DISPLAY_DEVICE.create(), so a null object converts to a freshly created
        /// struct. The strings are written into the struct's existing character buffers.
        /// </summary>
        public static implicit operator DISPLAY_DEVICE(DisplayDevice obj)
        {
            DISPLAY_DEVICE ret = DISPLAY_DEVICE.create();
            if (obj is not null)
            {
                ret.DeviceName = obj.Name.toCharArray(ret.DeviceName);
                ret.DeviceString = obj.Str.toCharArray(ret.DeviceString);
                ret.StateFlags = obj.State;
                ret.DeviceID = obj.ID.toCharArray(ret.DeviceID);
                ret.DeviceKey = obj.Key.toCharArray(ret.DeviceKey);
            }
            return ret;
        }
        public static implicit operator DisplayDevice(DISPLAY_DEVICE p) { return new DisplayDevice(p); }
        public override string ToString() { return new StringBuilder().AppendFormat("DisplayDevice - Name:{0}, String:{1}, State:{2}, ID:{3}, Key:{4}", Name, Str, State, ID, Key).ToString(); }
    }

    public class DisplayDevices : Singleton<DisplayDevices>
    {
        private Dictionary<int, DisplayDevice> _devices;
        public DisplayDevices() : this(true) { }
        public DisplayDevices(bool build) { _devices = new Dictionary<int, DisplayDevice>(); if (build) update(); }
        
        /// <summary>
        /// The old entries are cleared first. With three adapters, the keys are 0, 1 and 2, and the
        /// loop stops at index 3, the first index that enumerate rejects. Returns false when not
        /// even index 0 succeeds.
        /// </summary>
        public bool update()
        {
            _devices.clear();

            int devNum = 0;
            for (; ; )
            {
                DisplayDevice disp = null;
                if (!DisplayDeviceHelper.enumerate(null, devNum, out disp))  break;
                _devices.setAt(devNum, disp);
                devNum++;
            }
            return !_devices.empty();
        }

        public Dictionary<int, DisplayDevice> Container { get => _devices; }
    }

    public class DisplayDeviceHelper
    {
        /// <summary>
        /// On failure, disp is an empty DisplayDevice rather than null, and false is returned.
        /// </summary>
        public static bool enumerate(string dev, int devNum, out DisplayDevice disp)
        {
            DISPLAY_DEVICE dd = DISPLAY_DEVICE.create();
            bool ret = User32.EnumDisplayDevices(null, devNum, ref dd, 1u);
            disp = ret ? new DisplayDevice(dd) : new DisplayDevice();
            return ret;
        }
    }
}
