/*
 * Data contract for resource-file download data, with five optional string members: package type,
 * offset, flag, target device and data. The lowercase internal properties carry the DataMember
 * attributes and forward to the PascalCase auto-properties. Code therefore sets the PascalCase
 * names, while a data contract serializer writes the lowercase names in Order 1 to 5.
 * EmitDefaultValue = false drops null members, and the empty constructor leaves all five null, so
 * only assigned members are written.
 */
using System.Runtime.Serialization;

namespace POSLink2.Manage
{
    /// <summary>
    /// Download Resource  File Request Data implementation.
    /// </summary>
    [DataContract]
    class ResourceFileData
    {
        /// <summary>
        /// PackageType - required field with default value
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        internal string packageType
        {
            get { return PackageType; }
            set { PackageType = value; }
        }
        internal string PackageType { get; set; }
        
        /// <summary>
        /// Offset
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        internal string offset
        {
            get { return Offset; }
            set { Offset = value; }
        }
        internal string Offset { get; set; }

        /// <summary>
        /// Flag
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 3)]
        internal string flag
        {
            get { return Flag; }
            set { Flag = value; }
        }
        internal string Flag { get; set; }
        
        /// <summary>
        /// TargetDevice - with default value
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 4)]
        internal string targetDevice
        {
            get { return TargetDevice; }
            set { TargetDevice = value; }
        }
        internal string TargetDevice { get; set; }

        /// <summary>
        /// Data
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 5)]
        internal string data
        {
            get { return Data; }
            set { Data = value; }
        }
        internal string Data { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal ResourceFileData()
        {
        }
    }
}
