namespace AudioDeviceUtil {
    using System;

    /// <summary>
    /// The native IMMNotificationClient that Windows Core Audio calls; no member of it is read here.
    /// </summary>
    internal struct CMMNotificationClient {
    }

    /// <summary>
    /// PROPERTYKEY: a property set and the property's id in it.
    /// </summary>
    internal struct _tagpropertykey {
        public Guid fmtid;
        public uint pid;
    }
}
